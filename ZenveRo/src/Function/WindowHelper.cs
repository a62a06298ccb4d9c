/*
 * Adapts the shared window helper base for this add-in by passing the Office window handle to the
 * base constructor and supplying a help page address and three progress key names.
 */
using ZenveRo.TaskPane;
using Microsoft.Office.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenveRo.Function
{
    public class WindowHelper : CytaNo.Function.WindowHelperBase
    {
        public readonly string ProgressLoadMail = "ProgressLoadMail";
        public readonly string ProgressUploadMail = "ProgressUploadMail";
        public readonly string ProgressSelectMail = "ProgressSelectMail";
        public override string MainAppHelpURL { get { return "https://www.zallarix.example/product/jalbetor-for-outlook.html"; } }

        public WindowHelper(IntPtr aOfficeHwnd) : base(aOfficeHwnd)
        {

        }

    }
}
