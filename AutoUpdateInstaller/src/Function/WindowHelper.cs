/*
 * Passes the Office window handle to the window helper base. It also supplies the help URL and the
 * progress-update text key.
 */
using AutoUpdateInstaller.ViewModels;
using CytaNo.Function;
using System;

namespace AutoUpdateInstaller.Function
{
    public class WindowHelper : WindowHelperBase
    {

        public readonly string ProgressUpdate = "ProgressUpdate";

        public override string MainAppHelpURL { get { return "https://www.zallarix.com"; } }


        public WindowHelper(nint aOfficeHwnd) : base(aOfficeHwnd) { }
    }
}
