// Stand-in for Windows' window calls (with user32.c): carries out GetParent, GetAncestor,
// SendMessageW and PostMessageW on this process's WinForms windows. The example and the tests
// call Register once before they create controls.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LyncPlus.Stubs
{
    public static class WindowCalls
    {
        delegate IntPtr WindowCall(int call, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        // Kept here so the collector never frees the function that C holds.
        static readonly WindowCall s_pCall = Call;

        [DllImport("user32.dll")]
        static extern void SetWindowCalls(WindowCall call);

        public static void Register()
        {
            SetWindowCalls(s_pCall);
        }

        static IntPtr Call(int call, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return IntPtr.Zero;
            switch (call)
            {
                case 0:
                    return control.Parent == null ? IntPtr.Zero : control.Parent.Handle;
                case 1:
                    while (control.Parent != null)
                        control = control.Parent;
                    return control.Handle;
                case 2:
                    return Deliver(control, msg, wParam, lParam);
                default:
                    control.BeginInvoke((MethodInvoker)delegate { Deliver(control, msg, wParam, lParam); });
                    return (IntPtr)1;
            }
        }

        static IntPtr Deliver(Control control, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Message m = Message.Create(control.Handle, (int)msg, wParam, lParam);
            control.WindowTarget.OnMessage(ref m);
            return m.Result;
        }
    }
}
