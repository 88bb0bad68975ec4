/*
 * Hosts an embedded CefSharp browser for sign-in and runs a native Google OAuth flow alongside it.
 * Once the control is loaded, app settings supply the login page, the Google client id and a value
 * for a server redirect template. A nested request handler cancels any in-browser navigation to
 * Google accounts and calls StartGoogleAuth. That opens the system browser with a PKCE request and
 * waits on a loopback HttpListener for the code. The code, verifier and redirect URI are then put
 * into the template, and the embedded browser is sent there. The page ends the dialog by calling
 * WebLogin on the registered JS object, which stores LoginData and closes the window.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Web;
using System.Threading.Tasks;
using CefSharp;
using System.Windows.Threading;
using Newtonsoft.Json;
using static TalreMex.Utils.Common;

namespace TalreMex
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog : Window
    {

        private string google_client_id = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
        private string authorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
        private string tokenEndpoint = "https://www.googleapis.com/oauth2/v4/token";
        private string userInfoEndpoint = "https://www.googleapis.com/oauth2/v3/userinfo";
        /// <summary>
        /// Server URL template with #CODE#, #CODEVERIFIER# and #REDIRECTURI# placeholders; it stays
        /// empty until browser_loaded has read the settings.
        /// </summary>
        private string google_redirect_url = "";

        /// <summary>
        /// Client id from the settings, sent as client_id in the authorization request.
        /// </summary>
        public string clientID = "";
        /// <summary>
        /// Settings value placed unencoded after vanclientid= in the redirect template.
        /// </summary>
        public string SigninGoogleValdevikId = "";

        private RequestHandler MyRequestHandler;
        /// <summary>
        /// Loopback listener of the latest sign-in attempt, kept so that a new attempt or closing
        /// the dialog can stop it.
        /// </summary>
        private HttpListener googleListener;

        /// <summary>
        /// Set only when the page reports a non-null login; stays null if the window is closed any
        /// other way.
        /// </summary>
        public LoginData LoginData { get; private set; }


        public LoginDialog()
        {
            InitializeComponent();
            try
            {
                // The handler keeps a reference to this dialog so it can start the Google flow and
                // switch the dialog's controls.
                MyRequestHandler = new RequestHandler(this);

                var wpfJsInterface = new WpfJsInterface();

                //Activate legacy binding, which will allow us to use pre-binded JS objects.
                CefSharpSettings.WcfEnabled = true;
                Browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                //Register the javascript object onto the JS context of the browser within the global window object
                Browser.JavascriptObjectRepository.Register("wpfJsInterface", wpfJsInterface, false, BindingOptions.DefaultBinder);


                // WebLogin raises this on the UI thread after deserializing the page's JSON, so
                // the handler can close the window directly.
                wpfJsInterface.doAppLogin += browser_doAppLogin;

                Browser.RequestHandler = MyRequestHandler;
                // A sign-in that never returns to the loopback listener is released with the dialog.
                Closed += (s, e) => googleListener?.Stop();

                // Settings are fetched only once the browser control is loaded; until then the
                // browser has no address and the redirect template is empty.
                Browser.Loaded += async (s, e) => await browser_loaded();
            }

            catch (Exception e)
            {
                // Any failure here is only logged, so the dialog can still open with the remaining
                // setup steps not done.
                Utils.VanLog.Log("Error during constructor on LoginDialog, error:  " + e.Message, "P");
            }
        }

        private async Task browser_loaded()
        {
            try
            {
                // Loaded is raised on the UI thread, so this await resumes there, which lets
                // Browser.Address be set without the dispatcher.
                var settings = await ((App)Application.Current).GetAppSettingsAsync();
                Browser.Address = settings.LoginUrl;

                clientID = settings.SigninGoogleclientid;
                SigninGoogleValdevikId = settings.SigninGooglevanaiaid;
                // For a vanclientid of 42 the template reads
                // ...?code=#CODE#&vanclientid=42&codeverifier=#CODEVERIFIER#&redirectUri=#REDIRECTURI#;
                // GoogleAuthResult fills the three placeholders.
                google_redirect_url = "https://ws.faxservice.example/authv1/GoogleAuth/VanClientLogin?code=#CODE#&vanclientid=" + SigninGoogleValdevikId + 
                    "&codeverifier=#CODEVERIFIER#&redirectUri=#REDIRECTURI#";
            }

            catch (Exception e)
            {
                Utils.VanLog.Log("Error during browser loaded event on LoginDialog, error:  " + e.Message, "P");
            }
        }
        /// <summary>
        /// A null payload leaves LoginData as it was, but the dialog still closes; Activate brings
        /// the window forward before Close.
        /// </summary>
        private void browser_doAppLogin(LoginData data)
        {
            try
            {
                if (data != null)
                {
                    LoginData = data;
                }

                Activate();
                Close();
            }

            catch (Exception e)
            {
                Utils.VanLog.Log("Error during browser browser_doAppLogin event on LoginDialog, error:  " + e.Message, "P");
            }
        }

        /// <summary>
        /// Called from the request handler on CefSharp's callback thread; because GoogleAuthResult
        /// is async void, this returns at its first await, so the navigation callback isn't held
        /// while the user signs in.
        /// </summary>
        public void StartGoogleAuth()
        {
            try
            {
                GoogleAuthResult();
            }

            catch (Exception e)
            {
                Utils.VanLog.Log("Error during Google authentication, error:  " + e.Message, "P");
            }
        }

        /// <summary>
        /// Awaits the loopback result, URL-encodes the code, verifier and redirect URI, puts them
        /// into the template and navigates the embedded browser there. A null result, meaning an
        /// error, a malformed response or a state mismatch, is only logged.
        /// </summary>
        public async void GoogleAuthResult()
        {
            try
            {
                var result = await googleAuth();

                if (result != null)
                {
                    var codeEnc = HttpUtility.UrlEncode(result.code);
                    var code_verifierEnc = HttpUtility.UrlEncode(result.code_verifier);
                    var redirectUriEnc = HttpUtility.UrlEncode(result.redirectUri);

                    string urlEnc = google_redirect_url.Replace("#CODE#", codeEnc)
                        .Replace("#CODEVERIFIER#", code_verifierEnc)
                        .Replace("#REDIRECTURI#", redirectUriEnc);

                    // The flow starts on the browser's callback thread, so this continuation may
                    // not run on the UI thread; the address is therefore set through the
                    // application dispatcher.
                    await Application.Current.Dispatcher.InvokeAsync(
                        new Action(() => Browser.Address = urlEnc),
                    DispatcherPriority.Normal);
                }

                else
                {
                    Utils.VanLog.Log("Error while processing Google authentication result.", "P");
                }
            }

            catch (Exception e)
            {
                Utils.VanLog.Log("Error while processing Google authentication result, error:  " + e.Message, "P");
            }
        }

        /// <summary>
        /// Values the server needs to redeem the code: the verifier must hash to the challenge sent
        /// earlier, and the redirect URI must equal the one in the authorization request.
        /// </summary>
        public class GooglAuthResult
        {
            public string code { get; set; }
            public string code_verifier { get; set; }
            public string redirectUri { get; set; }
        }
        /// <summary>
        /// Binding port 0 lets the OS choose a free loopback port, which is read and released at
        /// once; another process could take that port before HttpListener binds it.
        /// </summary>
        public static int	GetRandomUnusedPort()
        {
            var	listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var	port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
        /// <summary>
        /// Creates state and PKCE values, opens the authorization request in the system browser,
        /// awaits one request on the loopback listener and answers it with a short HTML page. It
        /// returns the code with its verifier and redirect URI, or null if the response carries an
        /// error, lacks code or state, or has a different state.
        /// </summary>
        private async Task<GooglAuthResult> googleAuth()
        {
            // Generates state and PKCE values.
            string state = randomDataBase64url(32);
            // 32 random bytes encode to 43 base64url characters, the shortest verifier PKCE
            // allows.
            string code_verifier = randomDataBase64url(32);
            // S256 challenge: SHA-256 of the verifier's ASCII bytes, base64url-encoded without
            // padding, which is again 43 characters.
            string code_challenge = base64urlencodeNoPadding(sha256(code_verifier));
            const string code_challenge_method = "S256";

            // Creates a redirect URI using an available port on the loopback address.
            string redirectURI = string.Format("http://{0}:{1}/", IPAddress.Loopback, GetRandomUnusedPort());
            var http = new HttpListener();
            // HttpListener prefixes must end with a slash, which the format above supplies.
            http.Prefixes.Add(redirectURI);
            // The listener of an earlier, unfinished attempt is stopped before this one starts.
            googleListener?.Stop();
            // Stored before Start so the dialog's Closed handler can stop this listener if no
            // redirect ever arrives.
            googleListener = http;
            http.Start();

            // Creates the OAuth 2.0 authorization request.
            string authorizationRequest = string.Format("{0}?response_type=code&scope=openid%20profile%20email&redirect_uri={1}&client_id={2}&state={3}&code_challenge={4}&code_challenge_method={5}",
                this.authorizationEndpoint, System.Uri.EscapeDataString(redirectURI), clientID, state, code_challenge, code_challenge_method);

            // Opens request in the browser.
            System.Diagnostics.Process.Start(authorizationRequest);

            // Waits for the OAuth authorization response.
            var context = await http.GetContextAsync();

            // Sends an HTTP response to the browser.
            var response = context.Response;
            // Page shown in the system browser tab that received the redirect.
            string responseString = string.Format("<!DOCTYPE html>" +
                                                "<html lang='en - US'>" +
                                                "<html>" +
                                                "<head>" +
                                                "<title>BraroZo</title>" +
                                                "<meta charset='utf - 8'>" +
                                                "</head>" +
                                                "<body>" +
                                                "   <div style='font - family: Verdana, Helvetica, Tahoma, Arial, 'sans serif'; text - align: center; '>" +
                                                "   <p><b>Thank you for signing in.</b></p><p>You can close browser and return to BraroZo now.</p></div>" +
                                                "</body>" +
                                                "</html>");
            var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            var responseOutput = response.OutputStream;
            // The write runs in the background and its continuation closes the stream and stops
            // the listener; the checks below read the query string without waiting for it.
            Task responseTask = responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
            {
                responseOutput.Close();
                http.Stop();
            });

            // Checks for errors.
            if (context.Request.QueryString.Get("error") != null)
            {
                // An error parameter, such as access_denied when the user declines, ends the flow
                // with null.
                output(String.Format("OAuth authorization error: {0}.", context.Request.QueryString.Get("error")));
                return null;
            }
            // Both values are needed: the code to redeem, and the state to match against this
            // request.
            if (context.Request.QueryString.Get("code") == null 
                || context.Request.QueryString.Get("state") == null)
            {
                output("Malformed authorization response. " + context.Request.QueryString);
                return null;
            }

            // extracts the code
            var code = context.Request.QueryString.Get("code");
            var incoming_state = context.Request.QueryString.Get("state");

            // Compares the receieved state to the expected value, to ensure that
            // this app made the request which resulted in authorization.
            if (incoming_state != state)
            {
                output(String.Format("Received request with invalid state ({0})", incoming_state));
                return null;
            }

            // The redirect URI is returned so the server can repeat the exact value in its token
            // exchange.
            return new GooglAuthResult() { code = code, code_verifier = code_verifier, redirectUri = redirectURI };
        }

        /// <summary>
        /// Writes the given string to the application log.
        /// </summary>
        /// <param name="output">string to be logged</param>
        public void output(string output)
        {
            Utils.VanLog.Log(output, "P");
        }

        /// <summary>
        /// Returns URI-safe data with a given input length.
        /// </summary>
        /// <param name="length">Input length (nb. output will be longer)</param>
        /// <returns></returns>
        public static string randomDataBase64url(uint length)
        {
            // The length counts input bytes, so the result has ceil(4n/3) characters, for example
            // 43 for 32 bytes.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[length];
            rng.GetBytes(bytes);
            return base64urlencodeNoPadding(bytes);
        }

        /// <summary>
        /// Returns the SHA256 hash of the input string.
        /// </summary>
        /// <param name="inputStirng"></param>
        /// <returns></returns>
        public static byte[] sha256(string inputStirng)
        {
            // ASCII loses nothing here because verifiers contain only base64url characters.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(inputStirng);
            SHA256Managed sha256 = new SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        /// <summary>
        /// Base64url no-padding encodes the given input buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            // Example: bytes FB FF give +/8= in base64, then -_8 after the replacements and
            // padding removal.
            string base64 = Convert.ToBase64String(buffer);

            // Converts base64 to base64url.
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            // Strips padding.
            base64 = base64.Replace("=", "");

            return base64;
        }







        /// <summary>
        /// CefSharp request handler for the sign-in browser; apart from OnBeforeBrowse, every
        /// member returns a fixed value or does nothing.
        /// </summary>
        private class RequestHandler : IRequestHandler
        {
            private LoginDialog _loginDialog;
            public RequestHandler(LoginDialog loginDialog)
            {
                _loginDialog = loginDialog;
            }

            /// <summary>
            /// This and CanSetCookie allow every cookie read and write.
            /// </summary>
            bool IRequestHandler.CanGetCookies(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
            {
                return true;
            }

            bool IRequestHandler.CanSetCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, CefSharp.Cookie cookie)
            {
                return true;
            }

            /// <summary>
            /// Returning false from either overload cancels any HTTP or proxy authentication
            /// challenge.
            /// </summary>
            bool IRequestHandler.GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
            {
                return false;
            }

            bool IRequestHandler.GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
            {
                return false;
            }

            /// <summary>
            /// Null leaves resource requests to CefSharp's default handling.
            /// </summary>
            IResourceRequestHandler IRequestHandler.GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
            {
                return null;
            }

            IResponseFilter IRequestHandler.GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
            {
                return null;
            }

            /// <summary>
            /// Returning true cancels the navigation. Any URL starting with the Google accounts
            /// host is stopped in the embedded browser, and sign-in moves to the system browser.
            /// Each such navigation starts a fresh attempt, and googleAuth stops the previous
            /// listener.
            /// </summary>
            bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            {
                try
                {
                    var ret = false;
                    var retstring = request.Url;

                    // This prefix test is case-sensitive, while the server URL below is compared
                    // after lowercasing.
                    if (retstring != null && retstring.StartsWith("https://accounts.google.com"))
                    { 
                        _loginDialog?.StartGoogleAuth();
                        ret = true;
                    }
                    else if (retstring != null && retstring.ToLower().StartsWith("https://ws.faxservice.example/authv1/googleauth/vanclientlogin?code"))
                    {
                        // This navigation is allowed to load; Invoke blocks the callback thread
                        // until the browser is hidden and the waiting panel is shown.
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            _loginDialog.Browser.Visibility = Visibility.Collapsed;
                            _loginDialog.pnlGoogleWaith.Visibility = Visibility.Visible;
                        }), DispatcherPriority.Normal);
                    }

                    return ret;
                }
                catch (Exception e)
                {
                    Utils.VanLog.Log("Error when opening a link, error:  " + e.Message, "P");
                    // On error the navigation proceeds.
                    return false;
                }

            }


            CefReturnValue IRequestHandler.OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
            {
                // Every resource load continues unchanged.
                return CefReturnValue.Continue;
            }

            bool IRequestHandler.OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
            {
                // False cancels any request that hits a certificate error instead of continuing.
                return false;
            }

            void IRequestHandler.OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
            {
                
            }

            bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
            {
                // False lets URL opens from tabs and popups follow the default behavior.
                return false;
            }

            void IRequestHandler.OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath)
            {
                
            }

            bool IRequestHandler.OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, string url)
            {
                // True lets URLs with external protocols be handed to the OS handler.
                return true;
            }

            bool IRequestHandler.OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
            {
                // Every storage quota request is granted at the requested size.
                callback.Continue(true);
                return true;
            }

            void IRequestHandler.OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
            {
                
            }

            void IRequestHandler.OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser)
            {
                
            }

            void IRequestHandler.OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
            {
                
            }

            void IRequestHandler.OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
            {
                
            }

            bool IRequestHandler.OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
            {
                return false;
            }

            /// <summary>
            /// False leaves client certificate selection to the default behavior.
            /// </summary>
            bool IRequestHandler.OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
            {
                return false;
            }
        }
    }
}
