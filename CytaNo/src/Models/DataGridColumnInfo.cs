/*
 * Holds the settings for one data grid column as plain settable properties. These cover the column
 * kind and header text, binding paths for the value, tooltip, accent font, items source and label,
 * and the width and margin numbers. The class raises no change notifications.
 */
using System;
using System.Windows.Controls;

namespace CytaNo.Models
{
    public class DataGridColumnInfo
    {
        public ColumnType Type { get; set; }
        public string BindingPath { get; set; }
        public int Width { get; set; } = default;
        public string Header { get; set; }
        public string ToolTip { get; set; }
        public bool Hide { get; set; } = default;
        public string ShowToolTipBindingPath { get; set; }
        public string AccentFontBindingPath { get; set; }
        public string ItemsSourceBindingPath { get; set; }
        public int MarginRight { get; set; } = default;
        public string LabelContentBindingPath { get; set; }
        public double LabelWidth { get; set; } = default;
    }
}
