/*
 * Exposes a raw native window handle as an IWin32Window, e.g. for dialog owners.
 */
using System;
using System.Windows.Forms;

namespace ObveTia
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle => _hwnd;

        private IntPtr _hwnd;
    }
}
