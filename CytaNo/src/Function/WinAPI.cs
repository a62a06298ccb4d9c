/*
 * Declares user32 functions together with message, key and mouse constants for hooks, window
 * lookup, focus, DPI awareness and synthetic input. A few static wrappers fill in common argument
 * patterns and add no error handling of their own.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CytaNo.Function
{

    public class WinAPI
    {
        /// <summary>
        /// The delegate instance passed to SetWindowsHookEx must stay referenced for as long as the
        /// hook is installed; if it is garbage collected, native code calls into freed memory.
        /// </summary>
        public delegate IntPtr HookDelegate(int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Values passed to SetThreadDpiAwarenessContext, which returns the previous context so the
        /// caller can restore it afterwards.
        /// </summary>
        public static readonly IntPtr DPI_AWARE_V1 = new IntPtr(-3);
        public static readonly IntPtr DPI_AWARE_V2 = new IntPtr(-4);
        public static readonly IntPtr DPI_UNAWARE_GDISCALED = new IntPtr(-5);

        /// <summary>
        /// Passing this as dwFlags to keybd_event sends a key release; without it the call sends a
        /// press.
        /// </summary>
        public static readonly byte KEYEVENTF_KEYUP = 0x2;
        public static readonly byte VK_ESCAPE = 0x1B;

        public const uint WM_CLOSE = 0x0010;
        public const uint WM_DESTROY = 0x0002;
        public const uint WM_SHOWWINDOW = 0x0018;
        /// <summary>
        /// Shares its value with WM_SHOWWINDOW, so a handler can tell the two apart only by wParam;
        /// the same holds for WM_DISABLE and WM_ENABLE.
        /// </summary>
        public const uint WM_HIDEWINDOW = 0x0018; //WM_SHOWWINDOW, wParam = 0
        public const uint WM_ACTIVATE = 0x0006;
        public const uint WM_SIZE = 0x0005;
        public const uint WM_MOVE = 0x0003;
        public const uint WM_SETFOCUS = 0x0007;
        public const uint WM_KILLFOCUS = 0x0008;
        public const uint WM_ENABLE = 0x0000A;
        public const uint WM_DISABLE = 0x0000A; //WM_ENABLE, wParam = 0
        public const uint WM_SYSCOMMAND = 0x0112;
        public const uint WM_LBUTTONDOWN = 0x0201;
        /// <summary>
        /// Flags for mouse_event; a complete click needs a down followed by an up.
        /// </summary>
        public static readonly int MOUSEEVENTF_LEFTDOWN = 0x02;
        public static readonly int MOUSEEVENTF_LEFTUP = 0x04;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, WinAPI.HookDelegate lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// A hook procedure should pass each event on through CallNextHookEx so later hooks still
        /// receive it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        public static uint GetWindowThreadId(IntPtr hWnd)
        {
            // Discards the process id; the returned thread id, 0 for an invalid window, can be
            // passed as dwThreadId to hook only that window's thread.
            return WinAPI.GetWindowThreadProcessId(hWnd, out _);
        }
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter,
            string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int LockWindowUpdate(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        public static void LeftMouseClick()
        {
            // No move or absolute flag is set and the offsets are 0, so the click lands wherever
            // the cursor currently is.
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }

        // 获取窗口的类名
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        // 方法获取窗口类名
        public static string GetWindowClassName(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(256);
            // GetClassName returns the number of characters copied, or 0 on failure; the
            // 256-character buffer covers the longest class name Windows allows.
            int result = GetClassName(hWnd, className, className.Capacity);
            if (result != 0)
            {
                return className.ToString();
            }
            return "";
        }

        /// <summary>
        /// Releases a native icon handle; each handle must be destroyed exactly once and is invalid
        /// afterwards.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool DestroyIcon(IntPtr handle);

    }

}
