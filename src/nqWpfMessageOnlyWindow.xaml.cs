/*
 * Turns this window into a hidden Win32 message-only window that listens for two user messages.
 * One asks for the main window to be reactivated; the other closes the main window and shuts the
 * application down. Both are forwarded through the ReactiveMainWindow and ShutDownMainWindow
 * delegates set by the application at start-up.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Interaktionslogik für nqWpfMessageOnlyWindow.xaml
    /// </summary>
    public partial class nqWpfMessageOnlyWindow : Window
    {
        protected internal Action ReactiveMainWindow;
        protected internal Action ShutDownMainWindow;

        private const int HWND_MESSAGE = -3;
        private IntPtr hwnd;
        private IntPtr oldParent;
        private HwndSource hwndSource;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hwnd, IntPtr hwndNewParent);

        public nqWpfMessageOnlyWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Change Window owner to Message-only window.
            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                hwnd = source.Handle;
                // Reparenting to HWND_MESSAGE makes the window message-only: it can still receive
                // posted messages but never appears on screen.
                oldParent = SetParent(hwnd, (IntPtr)HWND_MESSAGE);

                this.Visibility = Visibility.Hidden;
                this.ShowActivated = false;
            }

            // Add hook for listening.
            var handle = new WindowInteropHelper(this).Handle;
            var hwndSource = HwndSource.FromHwnd(handle);
            // The hook is installed only once the handle exists, which is why this happens in
            // OnSourceInitialized.
            hwndSource.AddHook(WndProc);
        }

        private const uint WM_USER = 0x400;  // WM_USER

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((uint)msg)
            {
                // WM_USER|0x100 is 0x500 and requests reactivation; WM_USER|0x101 is 0x501 and
                // requests shutdown.
                case WM_USER|0x100:
                    var value = wParam.ToInt32();
                    NotifyMainWindowPopup(hwnd);
                    break;
                case WM_USER|0x101:
                    NotifyApplicationShutDown(hwnd);
                    break;
            }

            // handled is left false, so every message still reaches default processing.
            return IntPtr.Zero;
        }

        private static void NotifyMainWindowPopup(IntPtr hwnd)
        {
            // WndProc is static, so the instance is recovered from the handle's root visual. If
            // that is not this window type, nothing is invoked.
            var window = HwndSource.FromHwnd(hwnd).RootVisual as nqWpfMessageOnlyWindow;
            window?.ReactiveMainWindow?.Invoke();
        }

        private static void NotifyApplicationShutDown(IntPtr hwnd)
        {
            var window = HwndSource.FromHwnd(hwnd).RootVisual as nqWpfMessageOnlyWindow;
            window?.ShutDownMainWindow?.Invoke();
            // The main window's close delegate runs first, then the whole application shuts down.
            Application.Current.Shutdown();
        }
    }
}
