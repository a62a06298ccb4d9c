/*
 * Code-behind for the AI chat view shown in an Office custom task pane. The constructor creates
 * the view model, routes its events to UI handlers, and hands it CalculateSpaceNeeded. On load,
 * the view finds its pane by Feature, subscribes to the pane's visibility and dock events, and
 * syncs its state once; Release unsubscribes. ToggleTaskPane collapses the pane to a narrow strip
 * and expands it again, with LastTaskPaneWidth carrying the width across. The question box sends
 * on Enter and keeps its caret out of a reserved run of leading spaces.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using CytaNo.Controls;
using CytaNo.Function;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;
using Microsoft.Office.Core;

namespace ZenveRo.Controls {
    internal partial class AIChatActionView : CytaNo.Controls.BaseControl {
        /// <summary>
        /// Set on load; it stays null when no pane exists for Feature, and the pane methods then
        /// return early.
        /// </summary>
        private CustomTaskPane AIChatActionTaskPane;
        public AIChatActionViewModel DataContextViewModel;
        /// <summary>
        /// Width saved at collapse, or -1 for none. Collapsing a 400-wide pane stores 400; the next
        /// expand restores 400 and resets this to -1. Any value at or below the collapsed width
        /// falls back to the expanded default.
        /// </summary>
        public int LastTaskPaneWidth = -1;
        /// <summary>
        /// Raised while Question_TextChanged assigns the text itself, so the nested TextChanged
        /// that this triggers returns at once.
        /// </summary>
        private bool IgnoreTextChangedEvent = false;

        /// <summary>
        /// All setup shares one try, so a failure leaves the remaining steps unwired without
        /// throwing.
        /// </summary>
        public AIChatActionView() {
            InitializeComponent();
            try {
                Feature = RibbonHelper.RibbonFeature.tbtnAIChatAction.ToString();
                this.DataContextViewModel = new AIChatActionViewModel();
                ConfigControlSkipList.Add(Question);
                this.DataContext = this.DataContextViewModel;
                this.Loaded += AIChatAction_Loaded;
                DataContextViewModel.ActivateAnimation += ViewModel_ActivateAnimation;
                DataContextViewModel.MessageBorderBrush += ViewModel_MessageBorderBrush;
                DataContextViewModel.FocusHistoryMessageList += ViewModel_FocusHistoryMessageList;
                DataContextViewModel.GetSpaceCount = this.CalculateSpaceNeeded;
            }
            catch {
            }
        }

        /// <summary>
        /// Detaches the pane handlers before the base releases the view, so the pane stops calling
        /// into it.
        /// </summary>
        public override void Release() {
            UnbindEvent();
            base.Release();
        }

        public void UpdateControlText() {
            try {
                GlobalHelper.CurrentWindow.UpdateControlText(Feature, ContentControlList, AutoExtractList);
            }
            catch {
            }
        }

        public void LoadCurrentTheme() {
            try {
                GlobalHelper.CurrentTheme.LoadCurrentTheme(this);
            }
            catch {
            }
        }

        public void SetNavigatorEnable(Boolean aEnable) {
        }

        private void SetTabItemProperties(MahApps.Metro.Controls.MetroTabControl tabControl) {
        }

        /// <summary>
        /// The pane events only report later changes, so both handlers run once here to match the
        /// pane's current state.
        /// </summary>
        private void AIChatAction_Loaded(object sender, RoutedEventArgs e) {
            try {
                AIChatActionTaskPane = GlobalHelper.CurrentOutlook.GetTaskPane(Feature, null);
                if (AIChatActionTaskPane != null) {
                    BindEvent();
                    FeatureTaskPane_VisibleStateChange(AIChatActionTaskPane);
                    FeatureTaskPane_DockPositionStateChange(AIChatActionTaskPane);
                }

                GlobalHelper.CurrentWindow.AddToolTip(BtnSetting, RibbonHelper.RibbonFeature.BtnAIConfiguration.ToString());

                // Called with null arguments to pad the initial question text; the handler does
                // not read them.
                Question_TextChanged(Question, null);
            }
            catch {
            }
        }

        public int GetExpandedTaskPaneWidth() {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
        }

        public int GetExpandedTaskPaneHeight() {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneHeight(this);
        }

        /// <summary>
        /// Called only after the pane was found; each call adds the handlers again.
        /// </summary>
        private void BindEvent() {
            AIChatActionTaskPane.VisibleStateChange += FeatureTaskPane_VisibleStateChange;
            AIChatActionTaskPane.DockPositionStateChange += FeatureTaskPane_DockPositionStateChange;
        }

        private void UnbindEvent() {
            if (AIChatActionTaskPane != null) {
                AIChatActionTaskPane.VisibleStateChange -= FeatureTaskPane_VisibleStateChange;
                AIChatActionTaskPane.DockPositionStateChange -= FeatureTaskPane_DockPositionStateChange;
            }
        }

        /// <summary>
        /// Any show or hide of the pane asks the ribbon to refresh.
        /// </summary>
        private void FeatureTaskPane_VisibleStateChange(CustomTaskPane CustomTaskPaneInst) => GlobalHelper.CurrentRibbon.UpdateRibbonUI();

        /// <summary>
        /// The arrow follows dock side and state. Docked left, it shows LeftArrow while expanded
        /// and RightArrow while collapsed; docked right, the two are swapped. Floating hides the
        /// expander; other positions change nothing.
        /// </summary>
        private void FeatureTaskPane_DockPositionStateChange(CustomTaskPane CustomTaskPaneInst) {
            switch (CustomTaskPaneInst.DockPosition) {
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "LeftArrow" : "RightArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "RightArrow" : "LeftArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    DataContextViewModel.ExpanderVisibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tracks manual resizing. If the collapsed width is 40, dragging an expanded pane with a
        /// visible expander to 35 collapses it and sends Escape. Dragging a collapsed pane wider
        /// than 40 expands it but passes false, so the width the user chose stays.
        /// </summary>
        public void FeatureTaskPaneSizeChanged(object sender, EventArgs e) {
            try {
                if (AIChatActionTaskPane == null) return;
                if (AIChatActionTaskPane.Width <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this)) {
                    if (DataContextViewModel.IsExpanded && DataContextViewModel.IsExpanderVisibility) {
                        ToggleTaskPane(false);
                        GlobalHelper.CurrentWindow.SendEscapeKey();
                    }
                }
                else {
                    if (!DataContextViewModel.IsExpanded) {
                        ToggleTaskPane(true, false);
                    }
                }
            }
            catch {
            }
        }

        public void BtnHelp_Click(object sender, RoutedEventArgs e) {
            GlobalHelper.CurrentWindow.OpenTextFile(GlobalHelper.CurrentOutlook.ApplicationDataPath + "\\log.txt");
        }

        // Helper method to get a control's screen position
        private Point GetControlScreenPosition(UIElement aControl) {
            // Returns (0, 0) when either step fails, for example when the control has no
            // presentation source; callers cannot tell this from a control at the screen origin.
            try {
                Point screenPosition = aControl.TranslatePoint(new Point(0, 0), null);  // Get position relative to the top-level window
                return PresentationSource.FromVisual(aControl).RootVisual.PointToScreen(screenPosition); // Convert to screen coordinates
            }
            catch {
            }

            return new Point(0, 0);
        }

        private async void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
        }

        private void MetroTabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// The accent border marks focus only while no chat is running; losing focus always
        /// restores gray.
        /// </summary>
        private void Question_GotFocus(object sender, RoutedEventArgs e) {
            if (sender is TextBox textBox)
                if (!DataContextViewModel.RunChat)
                    textBox.BorderBrush = GlobalHelper.CurrentTheme.ThemeAccent;
        }

        private void Question_LostFocus(object sender, RoutedEventArgs e) {
            if (sender is TextBox textBox)
                textBox.BorderBrush = GlobalHelper.CurrentTheme.Gray;
        }

        /// <summary>
        /// Width of one space in the control's font. WidthIncludingTrailingWhitespace is needed
        /// because Width leaves out trailing whitespace and would measure a lone space as 0.
        /// </summary>
        public double MeasureSpaceWidth(Control aControl) {
            // Create a FormattedText object with style details from the TextBox
            var typeface = new Typeface(aControl.FontFamily, aControl.FontStyle, aControl.FontWeight, aControl.FontStretch);
            var formattedText = new FormattedText(
                " ",
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                aControl.FontSize,
                (Brush)aControl.GetValue(TextBox.ForegroundProperty));
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Number of leading spaces reserved in the question box. It returns 0, so the padding in
        /// Question_TextChanged adds nothing and the caret limits below stop at index 0.
        /// </summary>
        public int CalculateSpaceNeeded() {
            return 0;
        }

        /// <summary>
        /// Enter without Shift is swallowed, so no line break is typed, and it sends the chat when
        /// ChatEnabled is set; Shift+Enter is left to the TextBox.
        /// </summary>
        private void Question_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (sender is TextBox textBox) {
                // Check if Enter key was pressed to handle line breaks
                if (e.Key == Key.Return) {
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != (ModifierKeys.Shift)) {
                        e.Handled = true; // Handle the Enter key
                        if (DataContextViewModel.ChatEnabled)
                            DataContextViewModel.ChatCommandExecute();
                        return;
                    }
                }
                // Keeps the caret out of the reserved spaces. With 3 reserved, Home puts the caret
                // at 3 whatever the modifiers. Left at index 3 or less is swallowed and, without
                // Shift, snaps the caret to 3. Back at 3 or less is swallowed unless text is
                // selected.
                if (e.Key == Key.Home || e.Key == Key.Left || e.Key == Key.Back) {
                    int fakeSpaceCount = CalculateSpaceNeeded();
                    int currentCaretPos = textBox.CaretIndex;
                    int selectionLength = textBox.SelectionLength;

                    if (e.Key == Key.Home) {
                        e.Handled = true;
                        textBox.CaretIndex = fakeSpaceCount;
                        return;
                    }

                    if (e.Key == Key.Left) {
                        if (currentCaretPos <= fakeSpaceCount) {
                            e.Handled = true;
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) != (ModifierKeys.Shift)) {
                                textBox.CaretIndex = fakeSpaceCount;
                            }
                            return;
                        }
                    }
                    else if (e.Key == Key.Back) {
                        if (currentCaretPos <= fakeSpaceCount && selectionLength == 0) {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pads the text back to the reserved count. With 3 reserved and " hi" typed, one space
        /// leads, so two are prepended to make "   hi" and the caret moves to the end.
        /// </summary>
        private void Question_TextChanged(object sender, TextChangedEventArgs e) {
            if (IgnoreTextChangedEvent) {
                return;
            }
            try {
                var textBox = sender as TextBox;
                if (textBox == null) return;

                int requiredSpaces = CalculateSpaceNeeded();
                string currentText = textBox.Text;

                int leadingSpaces = currentText.TakeWhile(c => c == ' ').Count();

                if (leadingSpaces < requiredSpaces) {
                    // Set before the assignment, which raises TextChanged again right away.
                    IgnoreTextChangedEvent = true;
                    string spacesToAdd = new string(' ', requiredSpaces - leadingSpaces);
                    textBox.Text = spacesToAdd + currentText;

                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
            catch {
            }
            // Cleared outside the try, so a failed update cannot leave later changes ignored.
            IgnoreTextChangedEvent = false;
        }

        /// <summary>
        /// Only absolute http, https and mailto addresses reach Process.Start; anything else is
        /// dropped silently.
        /// </summary>
        private void OpenHyperlink(object sender, ExecutedRoutedEventArgs e) {
            Uri uri;
            if (!Uri.TryCreate(e.Parameter.ToString(), UriKind.Absolute, out uri))
                return;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto)
                return;
            Process.Start(uri.AbsoluteUri);
        }

        private void ClickOnImage(object sender, ExecutedRoutedEventArgs e) {
            MessageBox.Show($"URL: {e.Parameter}");
        }

        /// <summary>
        /// Ignores senders that are not a HistoryMessage. The flag is set through the dispatcher at
        /// Background priority, so it runs on the UI thread after pending layout and rendering.
        /// </summary>
        void ViewModel_ActivateAnimation(object sender, EventArgs e) {
            var answerMessage = sender as HistoryMessage;
            if (answerMessage != null) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    answerMessage.AnimationActive = true;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The sender carries the Brush. Only the last list item is recolored, through the first
        /// Border in its container; if that container is not generated yet, nothing changes.
        /// </summary>
        void ViewModel_MessageBorderBrush(object sender, EventArgs e) {
            try {
                var itemsCount = HistoryMessageList.Items.Count;
                if (itemsCount > 0) {
                    var lastItem = HistoryMessageList.Items[itemsCount - 1];
                    var lastItemContainer = HistoryMessageList.ItemContainerGenerator.ContainerFromIndex(itemsCount - 1) as ListViewItem;
                    if (lastItemContainer != null) {
                        var itemBorder = FindBorderInChildren(lastItemContainer);
                        if (itemBorder != null)
                            itemBorder.BorderBrush = (Brush)sender;
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Searches depth-first in child order, testing each child before its own children, so the
        /// first Border in that order wins. The parent itself is never tested; a null parent or no
        /// Border gives null.
        /// </summary>
        public Border FindBorderInChildren(DependencyObject parent) {
            if (parent == null) return null;
            Border border = null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is Border) {
                    border = child as Border;
                    break;
                }
                border = FindBorderInChildren(child);
                if (border != null)
                    break;
            }
            return border;
        }

        void ViewModel_FocusHistoryMessageList(object sender, EventArgs e) {
            HistoryMessageList.Focus();
        }

        /// <summary>
        /// Collapses the pane when it is expanded; otherwise expands it to the saved or default
        /// width.
        /// </summary>
        private async void BtnExpander_Click(object sender, RoutedEventArgs e) {
            try {
                if (DataContextViewModel.IsExpanded)
                    ToggleTaskPane(false);
                else
                    ToggleTaskPane(true);
            }
            catch {
            }
        }

        /// <summary>
        /// Expanding shows the controls and, when aExpandedSize is true, restores the saved width
        /// or the expanded default; with false, only the arrow and visibility change. Collapsing
        /// saves the current width first, then shrinks the pane to MinTaskPaneWidth.
        /// </summary>
        public void ToggleTaskPane(Boolean aExpanded, Boolean aExpandedSize = true) {
            try {
                if (AIChatActionTaskPane == null)
                    return;

                if (aExpanded) {
                    DataContextViewModel.ArrowImageName = AIChatActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "LeftArrow" : "RightArrow";
                    DataContextViewModel.ControlVisibility = Visibility.Visible;
                    if (aExpandedSize) {
                        if (LastTaskPaneWidth <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this))
                            LastTaskPaneWidth = GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
                        AIChatActionTaskPane.Width = LastTaskPaneWidth;
                        LastTaskPaneWidth = -1;
                    }
                }
                else {
                    DataContextViewModel.ArrowImageName = AIChatActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "RightArrow" : "LeftArrow";
                    DataContextViewModel.ControlVisibility = Visibility.Collapsed;
                    LastTaskPaneWidth = AIChatActionTaskPane.Width;
                    AIChatActionTaskPane.Width = GlobalHelper.CurrentOutlook.MinTaskPaneWidth;
                }
            }
            catch {
            }
        }
    }
}
