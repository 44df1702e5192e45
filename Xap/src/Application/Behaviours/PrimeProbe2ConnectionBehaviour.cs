using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Valmebex.MVVM;
using System.Windows.Media.TextFormatting;
using System.Windows.Interop;
using Xap.Application.Pages;
using Xap.Properties;
using Valmebex.MVVM.Messaging;

namespace Xap.Application.Behaviours
{
    /// <summary>
    /// Behaviour for app to detect device connection via USB
    /// </summary>
    class PrimeProbe2ConnectionBehaviour : System.Windows.Interactivity.Behavior<Window>
    {       
        /// <summary>
        /// Win32 message ID that Windows sends to top-level windows when a device is added or
        /// removed.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;

        HwndSourceHook _hook;

        /// <summary>
        /// Override of WPF OnAttached() method called when the behavior is attached to the UI element
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Can only get the window handle once the window is loaded,
            // so we must wire the WndProc when the window is loaded.
            AssociatedObject.Loaded += (s, e) => WireUpWndProc();
        }

        /// <summary>
        /// Override of WPF OnDetaching() method called when the behavior is detached from the UI element
        /// </summary>
        protected override void OnDetaching()
        {
            // unwire the WndProc when the user control is destroyed
            RemoveWndProc();
            base.OnDetaching();
        }

        /// <summary>
        /// Wire up the WndProc through a hook with HwndSource
        /// </summary>
        void WireUpWndProc()
        {
            // The handle is zero until the window has been shown, which is why this runs from
            // Loaded rather than OnAttached.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(AssociatedObject).Handle;
            // FromHwnd returns null when no HwndSource exists for the handle. In that case device
            // registration still happens, but no hook is added.
            HwndSource source = HwndSource.FromHwnd(handle);
            Device.Manager.RegisterForDeviceChange(handle);

            if (source != null)
            {
                // Kept in a field so the same delegate instance can be passed to RemoveHook later.
                this._hook = new HwndSourceHook(WndProc);
                source.AddHook(_hook);
            }
        }

        void RemoveWndProc()
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(AssociatedObject).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            // Handlers are cleared before the hook is removed. Messages still arriving in between
            // then reach a manager with no handlers.
            Device.Manager.ClearDeviceHandlers();
            
            if (source != null)
            {
                source.RemoveHook(_hook);
            }
        }

        /// <summary>
        /// Standard WndProc function called when Windows messages are sent by host.
        /// Filter on USB insert/remove messages and send on to device manager.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Every message is forwarded, and the manager does the filtering. Returning zero and
            // leaving handled false lets WPF process each message normally.
            Device.Manager.RegisterWindowsMessagesHandler(hwnd, msg, wParam, lParam);
            return IntPtr.Zero;
        }
    } // class PrimeProbe2ConnectionBehaviour : Behavior<Window>
} // namespace Xap.Application.Behaviours
