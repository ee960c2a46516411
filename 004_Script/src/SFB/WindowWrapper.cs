/*
 * Wraps a raw window handle in the Windows Forms IWin32Window interface and returns it unchanged.
 */
using System;
using System.Windows.Forms;
using UnityEngine;

namespace SFB
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle) { _hwnd = handle; }

        public IntPtr Handle {
            get { return _hwnd; }
        }

        private IntPtr _hwnd;
    }
}
