/*
 * Extends the WinForms WebBrowser with a NavigateError event. When the control creates its event
 * sink, a second COM connection point is attached for DWebBrowserEvents2. EventsThunk forwards
 * that interface's NavigateError callback as WebBrowserNavigateErrorEventArgs. Detaching the sink
 * disconnects this connection before the base sink is detached.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SonicWebBrowserExtension
{
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
            Cancel = cancel;
        }

        public string Url { get; private set; }
        public string Frame { get; private set; }
        public int StatusCode { get; private set; }
        /// <summary>
        /// Cancel is copied from the COM argument, so handlers can read it but cannot change
        /// whether navigation is cancelled.
        /// </summary>
        public bool Cancel { get; private set; }
    }

    public class WebBrowser2 : WebBrowser
    {
        AxHost.ConnectionPointCookie _connectionPointCookie;

        public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);
        public event WebBrowserNavigateErrorEventHandler NavigateError;

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink()
        {
            base.CreateSink();
            // The cookie keeps the connection alive and is needed to disconnect it later.
            _connectionPointCookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventsThunk(this), typeof(DWebBrowserEvents2));
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void DetachSink()
        {
            // Disconnect runs before base.DetachSink, and clearing the field turns a repeated
            // detach into a no-op.
            if (null != _connectionPointCookie)
            {
                _connectionPointCookie.Disconnect();
                _connectionPointCookie = null;
            }
            base.DetachSink();
        }

        class EventsThunk : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private WebBrowser2 _browser;

            public EventsThunk(WebBrowser2 browser)
            {
                _browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // The COM arguments arrive as objects and are cast directly, so the URL and frame
                // must be strings and the status code a boxed int.
                _browser.NavigateError?.Invoke(_browser, new WebBrowserNavigateErrorEventArgs((string)url, (string)frame, (int)statusCode, cancel));
            }
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        interface DWebBrowserEvents2
        {
            /// <summary>
            /// The dispatch id, GUID and signature must match the browser's COM event interface, or
            /// the callback is never routed to this method.
            /// </summary>
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
        }
    }
}
