/*
 * A combo box whose items are check boxes; its text is the selected item contents joined by
 * semicolons. The static helpers convert both ways: GetSelectedItemText joins the selected items,
 * GetSelectedItemList parses such text, and UpdateItemSelections applies parsed text back to the
 * items while the shared SkipPropertyChanged flag is raised.
 */
using CytaNo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace CytaNo.Controls
{
    /// <summary>
    /// 多选下拉框：每项一个复选框，文本为所选项以分号连接
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        public static readonly string Separator = ";";

        //批量更新选择时跳过项目的属性变更处理
        public static bool SkipPropertyChanged;

        public class MultiItem : SelectedModel
        {
            private string _Content = string.Empty;
            public string Content
            {
                get => _Content;
                set => Set(ref _Content, value);
            }
        }

        public MultiSelectComboBox()
        {
            // Editable yet read-only, so the joined text shows in the box but cannot be typed.
            IsEditable = true;
            IsReadOnly = true;
            TextSearch.SetTextPath(this, nameof(MultiItem.Content));

            FrameworkElementFactory lCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            lCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(MultiItem.Selected)) { Mode = BindingMode.TwoWay });
            lCheckBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(MultiItem.Content)));
            ItemTemplate = new DataTemplate { VisualTree = lCheckBox };
        }

        /// <summary>
        /// Splits on the separator, trims, and drops blanks: "A; B;; ;C" gives A, B, C.
        /// </summary>
        public static IEnumerable<string> GetSelectedItemList(string aText)
        {
            return (aText ?? string.Empty).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim()).Where(item => item != string.Empty);
        }

        /// <summary>
        /// Joins with "; ", which GetSelectedItemList reads back because it trims the space.
        /// </summary>
        public static string GetSelectedItemText(ObservableCollection<MultiItem> aItemList)
        {
            return string.Join(Separator + " ", aItemList.Where(item => item.Selected).Select(item => item.Content));
        }

        /// <summary>
        /// Matching is exact and case-sensitive on Content. The flag is static, so it stays raised
        /// for every instance while the loop runs.
        /// </summary>
        public static void UpdateItemSelections(string aText, ObservableCollection<MultiItem> aItemList)
        {
            var lSelectedList = GetSelectedItemList(aText).ToList();
            SkipPropertyChanged = true;
            foreach (var item in aItemList)
            {
                item.Selected = lSelectedList.Contains(item.Content);
            }
            SkipPropertyChanged = false;
        }
    }
}
