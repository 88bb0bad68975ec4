// Stand-in for the CefSharp namespace of CefSharp.Common (the embedded Chromium browser), which the
// registry does not serve: settings, script binding, the cookie manager and the handler interfaces
// with the types they name. No page runs, so no script is executed and no cookie is set.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
        public static bool WcfEnabled { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>
        /// No page script runs here, so the object is bound to nothing.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
        }
    }

    /// <summary>
    /// A cookie as the browser's cookie store hands it out.
    /// </summary>
    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Path { get; set; }
        public string Domain { get; set; }
    }

    /// <summary>
    /// The browser's cookie store. Only page loads set cookies, and no page loads here.
    /// </summary>
    public class CookieManager
    {
        /// <summary>
        /// This stub always completes at once with an empty list, while CefSharp returns whatever
        /// cookies the browser's store holds.
        /// </summary>
        public Task<List<Cookie>> VisitAllCookiesAsync()
        {
            return Task.FromResult(new List<Cookie>());
        }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// No renderer runs here, so the script is not executed.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
        }

        /// <summary>
        /// Touches no property of the control, so it may be called from any thread.
        /// </summary>
        public static CookieManager GetCookieManager(this IWebBrowser browser)
        {
            // Each call here gives a new manager that is empty, and the browser argument is
            // ignored; in CefSharp the manager belongs to the browser's request context, so
            // repeated calls reach the same store.
            return new CookieManager();
        }
    }

    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IFrame { }
    public interface IResponse { }
    public interface IResponseFilter { }
    public interface IResourceRequestHandler { }
    public interface ISslInfo { }
    public interface IAuthCallback { }
    public interface ISelectClientCertificateCallback { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IRequestCallback
    {
        void Continue(bool allow);
    }

    public interface IMenuModel
    {
        void Clear();
    }

    /// <summary>
    /// CefSharp also has Cancel and ContinueAsync, so a handler here can only return Continue.
    /// </summary>
    public enum CefReturnValue { Continue }
    public enum CefErrorCode { }
    public enum WindowOpenDisposition { }
    public enum CefTerminationStatus { }
    public enum UrlRequestStatus { }
    public enum CefMenuCommand { }
    public enum CefEventFlags { }

    public class FrameLoadStartEventArgs { }
    public class FrameLoadEndEventArgs { }
    public class LoadErrorEventArgs { }
    public class LoadingStateChangedEventArgs { }

    public interface ILoadHandler
    {
        void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);
        void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);
        void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);
        void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IRequestHandler
    {
        bool CanGetCookies(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
        bool CanSetCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cookie);
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
        IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
        bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
        void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
        void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath);
        bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, string url);
        bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
        void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status);
        void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
        void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);
        bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
    }
}
