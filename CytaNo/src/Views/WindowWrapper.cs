/*
 * Presents a raw window handle as a Windows Forms IWin32Window, for APIs that take an owner.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace CytaNo.Views;

public class WindowWrapper : IWin32Window
{
    private readonly IntPtr handle;

    public WindowWrapper(IntPtr handle)
    {
        this.handle = handle;
    }

    public IntPtr Handle => handle;
}
