// Stand-in for CefSharp.Wpf's ChromiumWebBrowser: the embedded Chromium browser is a renderer and is
// not rebuilt. This control renders no page and runs no script; it keeps the address, asks the
// request handler before each navigation and reports the load to the load handler, as the browser does.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).AddressChanged?.Invoke(d, e)));

        public event DependencyPropertyChangedEventHandler AddressChanged;

        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        /// <summary>
        /// Setting the address navigates: the request handler may cancel the navigation by
        /// answering true; otherwise the address changes and the load is reported.
        /// </summary>
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set
            {
                if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, null, null, new Request(value), false, false))
                {
                    return;
                }
                SetValue(AddressProperty, value);
                LoadHandler?.OnLoadingStateChange(this, new LoadingStateChangedEventArgs());
            }
        }

        public void Reload()
        {
            LoadHandler?.OnLoadingStateChange(this, new LoadingStateChangedEventArgs());
        }

        private class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; }
        }
    }
}
