/*
 * Extends DataGrid with helpers that build its columns in code from a list of column descriptions,
 * bind the selected index to a view model, translate headers and enable drag and drop. A caller
 * creates columns with InitializationColumns, binds the selection with InitializationOptions and
 * may turn on drag and drop with OpenDrop, keeping the handler it returns. Column and header texts
 * come from the current language, and styles and icons from the current theme.
 */
using CytaNo.Function;
using CytaNo.Models;
using CytaNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace CytaNo.Controls
{
    /// <summary>
    /// custom grid
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        static CustomDataGrid()
        {
            // Points the default style key at this type, so the theme's style for CustomDataGrid
            // rather than the plain DataGrid style is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGrid), new FrameworkPropertyMetadata(typeof(CustomDataGrid)));
        }

        /// <summary>
        /// 初始化选项
        /// </summary>
        /// <param name="aDataContextPropertyPath">数据上下文属性路径</param>
        public void InitializationOptions(string aDataContextPropertyPath)
        {
            try
            {
                
                // E.g. a path of "Result" binds SelectedIndex to Result followed by the
                // DataGridSelectedIndex name; an error leaves the grid unbound.
                SetBinding(Selector.SelectedIndexProperty, new Binding(aDataContextPropertyPath + "." + AppStyleBase.DataGridSelectedIndex));

            }
            catch
            {
            }
        }

        public void InitializationColumns(List<DataGridColumnInfo> aColumnInfos, string aBindingSource = "")
        {
            int index = 0;
            // Each description adds at most one column, in list order; the try inside the loop
            // lets a failing description be skipped while the rest are still added.
            foreach (var columnInfo in aColumnInfos)
            {
                try
                {
                    switch (columnInfo.Type)
                    {
                        case ColumnType.CheckBox:
                            // PropertyChanged with TwoWay pushes each tick to the row item at once
                            // instead of waiting for the cell edit to end.
                            DataGridCheckBoxColumn binaryColumn = new DataGridCheckBoxColumn
                            {
                                Binding = new Binding(columnInfo.BindingPath) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay },
                                Width = 50,
                                ElementStyle = GlobalHelperBase.CurrentTheme.GetGenericStyle("DataGridCheckBoxStyle"),
                                EditingElementStyle = GlobalHelperBase.CurrentTheme.GetGenericStyle("DataGridCheckBoxStyle"),
                                CanUserResize = false
                            };

                            FrameworkElementFactory checkBoxHeaderElement = new FrameworkElementFactory(typeof(CheckBox));
                            // The header is a checkbox bound through the grid's DataContext, e.g.
                            // aBindingSource "Items" gives DataContext.Items followed by the
                            // DataGridHeaderSelected name; the same source also drives its
                            // visibility.
                            checkBoxHeaderElement.SetBinding(
                                ToggleButton.IsCheckedProperty,
                                GlobalHelperBase.CurrentWindow.CreateBinding(("DataContext." + aBindingSource + "." + AppStyleBase.DataGridHeaderSelected), typeof(DataGrid), BindingMode.TwoWay));

                            checkBoxHeaderElement.SetBinding(
                                                UIElement.VisibilityProperty,
                                                GlobalHelperBase.CurrentWindow.CreateBinding(("DataContext." + aBindingSource + "." + AppStyleBase.DataGridHeaderVisibility), typeof(DataGrid)));

                            checkBoxHeaderElement.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
                            checkBoxHeaderElement.SetValue(System.Windows.FrameworkElement.MarginProperty, new Thickness(3, 0, 0, 0));

                            // The column gets no Header text; only this template's checkbox shows
                            // in the header.
                            binaryColumn.HeaderTemplate = new DataTemplate
                            {
                                VisualTree = checkBoxHeaderElement
                            };
                            this.Columns.Add(binaryColumn);
                            break;
                        case ColumnType.ComboBox:
                            // The generic combobox style is used as BasedOn, so the per-column
                            // right margin is added without changing the shared style.
                            Style comboBoxStyle = new Style(typeof(ComboBox), GlobalHelperBase.CurrentTheme.GetGenericStyle("DataGridComboBoxStyle"));
                            comboBoxStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, columnInfo.MarginRight, 0)));

                            // DockPanel keeps the optional label at a fixed width on the left and
                            // lets its last child, the combobox, fill the rest.
                            FrameworkElementFactory stElement = new FrameworkElementFactory(typeof(DockPanel));


                            if (!string.IsNullOrEmpty(columnInfo.LabelContentBindingPath))
                            {
                                FrameworkElementFactory labelElement = new FrameworkElementFactory(typeof(Label));
                                labelElement.SetBinding(
                                    ContentControl.ContentProperty,
                                    new Binding(columnInfo.LabelContentBindingPath));
                                labelElement.SetValue(FrameworkElement.WidthProperty, columnInfo.LabelWidth);
                                labelElement.SetValue(DockPanel.DockProperty, Dock.Left);
                                stElement.AppendChild(labelElement);
                            }


                            FrameworkElementFactory comboBoxElement = new FrameworkElementFactory(typeof(ComboBox));
                            // When the path contains DataContext, ElementName points the binding
                            // at this grid by its Name, so the items come from the grid's own data
                            // context; otherwise the path is read on the row item.
                            comboBoxElement.SetBinding(
                                ItemsControl.ItemsSourceProperty,
                                new Binding(columnInfo.ItemsSourceBindingPath) { ElementName = columnInfo.ItemsSourceBindingPath.Contains("DataContext") ? this.Name : null, Mode = BindingMode.TwoWay });
                            // The row property holds the chosen position in the list, not the
                            // chosen item.
                            comboBoxElement.SetBinding(
                                Selector.SelectedIndexProperty,
                                new Binding(columnInfo.BindingPath) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
                            comboBoxElement.SetValue(FrameworkElement.StyleProperty, comboBoxStyle);
                            stElement.AppendChild(comboBoxElement);


                            DataTemplate comboBoxTemplate = new DataTemplate
                            {
                                VisualTree = stElement
                            };

                            // A Width of -1 means one star share of the leftover space; any other
                            // value is a fixed width, e.g. 120 gives 120 pixels.
                            DataGridTemplateColumn comboBoxColumn = new DataGridTemplateColumn
                            {
                                CellTemplate = comboBoxTemplate,
                                Width = columnInfo.Width == -1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(columnInfo.Width),
                                Header = GlobalHelperBase.CurrentLang.GetXMLText(columnInfo.Header)
                            };
                            index++;
                            this.Columns.Add(comboBoxColumn);
                            break;
                        default:
                            // Every column type other than CheckBox and ComboBox becomes this
                            // read-only text column.
                            DataGridTextColumn textColumn = new DataGridTextColumn
                            {
                                Binding = new Binding(columnInfo.BindingPath),
                                Width = columnInfo.Width == -1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(columnInfo.Width),
                                Header = GlobalHelperBase.CurrentLang.GetXMLText(columnInfo.Header),
                                IsReadOnly = true,
                            };
                            if (columnInfo.Hide)
                            {
                                textColumn.Visibility = Visibility.Collapsed;
                            }

                            // The foreground binding is resolved on each row item, so rows can
                            // carry their own colour; basing the style on the theme's cell style
                            // keeps its other setters.
                            if (!string.IsNullOrEmpty(columnInfo.AccentFontBindingPath))
                            {
                                Style style = new Style(typeof(DataGridCell));
                                style.BasedOn = GlobalHelperBase.CurrentTheme.GetGenericStyle(AppStyleBase.DataGridCellBaseStyle);
                                Setter oSetter = new Setter(Control.ForegroundProperty, new Binding(columnInfo.AccentFontBindingPath));
                                style.Setters.Add(oSetter);
                                textColumn.CellStyle = style;
                            }

                            // The header is rebuilt as a horizontal panel so an information button
                            // can sit next to the title.
                            FrameworkElementFactory headerPanel = new FrameworkElementFactory(typeof(StackPanel));
                            headerPanel.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

                            FrameworkElementFactory titleElement = new FrameworkElementFactory(typeof(TextBlock));
                            // The already translated Header is copied once; later changes to
                            // Header do not reach this TextBlock.
                            titleElement.SetValue(TextBlock.TextProperty, textColumn.Header);
                            titleElement.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center); // 直接设置垂直对齐
                            headerPanel.AppendChild(titleElement);


                            if (!string.IsNullOrEmpty(columnInfo.ToolTip))
                            {
                                FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
                                button.SetValue(Button.StyleProperty, GlobalHelperBase.CurrentTheme.GetGenericStyle("IconButtonStyle"));
                                button.SetValue(ContentPresenter.ContentTemplateProperty, GlobalHelperBase.CurrentTheme.GetImageTemplate("Information"));
                                button.SetValue(Button.ToolTipProperty, GlobalHelperBase.CurrentLang.GetXMLText(columnInfo.ToolTip));
                                button.SetValue(Button.MarginProperty, new Thickness(0, 1, 0, 0));

                                // Without ShowToolTipBindingPath the button stays visible whenever
                                // a tooltip key is given.
                                if (!string.IsNullOrEmpty(columnInfo.ShowToolTipBindingPath))
                                {
                                    button.SetBinding(
                                    UIElement.VisibilityProperty,
                                    GlobalHelperBase.CurrentWindow.CreateBinding(columnInfo.ShowToolTipBindingPath, typeof(DataGrid)));
                                }
                                // The handler captures this iteration's columnInfo and textColumn,
                                // so each button shows its own column's tooltip key, titled with
                                // that column's header.
                                button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
                                {
                                    GlobalHelperBase.CurrentDialog.ShowMessage(columnInfo.ToolTip, null, textColumn.Header.ToString());
                                }));

                                headerPanel.AppendChild(button);
                            }
                            textColumn.HeaderTemplate = new DataTemplate
                            {
                                VisualTree = headerPanel
                            };
                            index++;
                            this.Columns.Add(textColumn);
                            break;
                    }
                }
                catch
                {
                }

            }
        }

        public void InitializationColumnsHeader(string aFeature)
        {
            // Headers are reset by position, e.g. feature "Search", grid Name "ResultGrid" and the
            // third column give the key "SearchResultGridHeader2".
            int j = 0;
            foreach (DataGridColumn column in this.Columns)
            {
                column.Header = GlobalHelperBase.CurrentLang.GetXMLText(aFeature.ToString() + this.Name + "Header" + j.ToString());
                j++;
            }
        }

        public DataGridHandler<T> OpenDrop<T>()
          where T : class
        {
            // Each call makes a new handler that replaces any set before, and returns it so the
            // caller can reach it.
            DataGridHandler<T> dataGridDropHandler = new DataGridHandler<T>();
            // The grid is both drag source and drop target, so items can be dragged from and
            // dropped onto it.
            DragDrop.SetIsDragSource(this, true);
            DragDrop.SetIsDropTarget(this, true);
            DragDrop.SetDropTargetAdornerBrush(this, GlobalHelperBase.CurrentTheme.ThemeAccent);
            DragDrop.SetDropHandler(this, dataGridDropHandler);

            return dataGridDropHandler;
        }

        public void RefreshScrollingBySelect()
        {
            object selectedItem = this.SelectedItem;
            // With no selection nothing scrolls.
            if (selectedItem != null)
                this.ScrollIntoView(selectedItem);
        }
    }
}
