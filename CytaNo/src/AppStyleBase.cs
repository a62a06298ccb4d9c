using System.Windows;

namespace CytaNo
{
    /// <summary>
    /// 默认的界面样式类
    /// </summary>
    public class AppStyleBase
    {
        /// <summary>
        /// Button key of Expand icon style
        /// </summary>
        public static readonly string IconButtonStyle = "IconButtonStyle";

        /// <summary>
        /// Button key of Expand icon style
        /// </summary>
        public static readonly string IconFlatButtonStyle = "IconFlatButtonStyle";

        /// <summary>
        /// Default font
        /// </summary>
        public static readonly string DefaultFont = "Microsoft YaHei";

        /// <summary>
        /// Default font for WPF
        /// </summary>
        public static readonly System.Windows.Media.FontFamily DefaultFontFamily = new System.Windows.Media.FontFamily(DefaultFont);

        /// <summary>
        /// Checkbox key of Expand DataGrid style
        /// </summary>
        public static readonly string DataGridCheckBoxStyle = "DataGridCheckBoxStyle";

        /// <summary>
        /// DataGridCell key of Expand DataGrid style
        /// </summary>
        public static readonly string AccentDataGridCellStyle = "AccentDataGridCellStyle";

        /// <summary>
        /// DataGridRow key of Expand DataGrid style
        /// </summary>
        public static readonly string DataGridRowNoInteraction = "DataGridRowNoInteraction";

        /// <summary>
        /// ComboBoxCol key of Expand DataGrid style
        /// </summary>
        public static readonly string DataGridComboBoxStyle = "DataGridComboBoxStyle";

        /// <summary>
        /// Selected header Data of Expand DataGridColumnHeader style
        /// </summary>
        public static readonly string DataGridHeaderSelected = "HeaderSelected";

        /// <summary>
        /// Hide DataGridColumnHeader checkbox
        /// </summary>
        public static readonly string DataGridHeaderVisibility = "HeaderVisibility";

        /// <summary>
        /// The index of the selection
        /// </summary>
        public static readonly string DataGridSelectedIndex = "SelectedIndex";

        public static readonly string DataGridCellBaseStyle = "MahApps.Styles.DataGridCell";

        //图片样式
        public static readonly string Add = "Add";

        public static readonly string Cancel = "Cancel";

        public static readonly string Folder = "Folder";

        public static readonly string LeftArrow = "LeftArrow";

        public static readonly string RightArrow = "RightArrow";

        public static readonly string Question = "Question";

        public static readonly string Information = "Information";

        public static readonly string Warn32 = "Warn32";

        public static readonly string Cloud = "Cloud";

        public static readonly string Start = "Start";

        public static readonly string Stop = "Stop";

        public static readonly string Speech = "Speech";

        public static readonly string Reply = "Reply";

        public static readonly string ReplyWithMail = "ReplyWithMail";

        public static readonly string Pen = "Pen";

        public static readonly string Note = "Note";

        public static readonly string Translate = "Translate";

        public static readonly string ReplyWithMail32 = "ReplyWithMail32";

        public static readonly string Pen32 = "Pen32";

        public static readonly string Note32 = "Note32";

        public static readonly string Translate32 = "Translate32";

        public static readonly string Clipboard = "Clipboard";

        public static readonly string ClipboardBlack = "ClipboardBlack";

        public static readonly string OkLine = "OkLine";

        public static readonly string OkLineBlack = "OkLineBlack";

        public static readonly string Recommend32 = "Recommend32";

        public static readonly string Expand = "Expand";

        public static readonly string Collapse = "Collapse";

        public static readonly string Slides32 = "Slides32";

    }
}
