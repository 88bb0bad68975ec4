/*
 * Hosts an embedded Chromium browser that shows a configured web app and bridges it to local login
 * and scanning. Page scripts call a registered object whose events either open a login dialog,
 * which pushes a token into the page and saves it to user settings, or run a scan flow. The scan
 * flow picks a WIA scanner, acquires pages on a background thread into temp TIFF files, uploads
 * them with the browser's cookies and then redirects to the returned address. Address changes keep
 * two sites' logins in step through the shared login data, per-site tokens and logout flags.
 * Browser, progress and offline panels are shown one at a time.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Squirrel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using WiaDotNet;
using TalreMex.Utils;

namespace TalreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loaded from the App once online, in MainWindow_Loaded or btnReload_Click; supplies the
        /// start URL and the upload URL templates.
        /// </summary>
        private AppSettings settings = null;
        private DeviceInfo devInfo = null;
        /// <summary>
        /// Temp file paths of the pages from the current scan; cleared when a scan starts, and each
        /// file is deleted after the upload attempt.
        /// </summary>
        private List<string> uplFiles;
        private WiaManager wiaManager;
        /// <summary>
        /// Current login shared by both sites; null until RetrievLoginDataFromReg runs, and a null
        /// Token means logged out.
        /// </summary>
        private LoginData publicLoginData = null;
        private bool? _hasScaner;
        /// <summary>
        /// Set when logging out while the ScanWriter site is shown, so the next visit to the
        /// BraroZo fax-number page logs that site out too; LogOutFromBraroZo does the same in the
        /// other direction.
        /// </summary>
        private bool LogOutFromScanWriter = false;
        private bool LogOutFromBraroZo = false;

        /// <summary>
        /// Last token pushed into the ScanWriter and BraroZo sites respectively, so each token is
        /// injected into a site only once; reset to empty after a logout there.
        /// </summary>
        private string ScWrToken = "";
        private string WsFxToken = "";
        
        public MainWindow()
        {
            wiaManager = new WiaManager();
            uplFiles = new List<string>();
            InitializeComponent();

            // Small work areas get a reduced window. With a 1366x768 work area, the 768 height is
            // under 900, so Width = min(1316, 900) = 900 and Height = min(718, 650) = 650.
            double maxWidth = SystemParameters.WorkArea.Width;
            double maxHeight = SystemParameters.WorkArea.Height;
            if (maxWidth < 1200 || maxHeight < 900)
            {
                Width = Math.Min(maxWidth - 50, 900);
                Height = Math.Min(maxHeight - 50, 650);
            }

            try
            {   //To support Scanner doesn't have physical buttons 
                // The object is exposed to page scripts as wpfJsInterface, and its two events
                // route page calls into the login and scan flows below.
                WpfJsInterface scanner = new WpfJsInterface();
                scanner.openLoginPopupEvent += jsInterface_openLoginPopup;
                scanner.openScanPopupEvent += jsInterface_openScanPopup;
                
                // Synchronous binding (isAsync false in Register) relies on WCF being enabled in
                // CefSharp. Legacy binding makes the object available to scripts without an
                // explicit bind call.
                CefSharpSettings.WcfEnabled = true;
                Browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
                Browser.JavascriptObjectRepository.Register("wpfJsInterface", scanner, false, BindingOptions.DefaultBinder);
                this.Loaded += MainWindow_Loaded;
                Browser.MenuHandler = new CustomMenuHandler();
                Browser.LoadHandler = new CustomLoadHandler();
                Browser.AddressChanged += Browser_AddressChanged;
            
                // Every 15 seconds a connectivity check runs, and a failure switches to the
                // offline panel. The timer never switches back; btnReload_Click does that.
                DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 15);
                dispatcherTimer.Start();

                // The update check runs on the thread pool so that window start-up does not wait
                // for it.
                Task.Run(() => { return CheckForUpdates(); });
            }
            catch (Exception ex)
            {
                // Any setup failure is only logged, and the window stays open.
                VanLog.Log("Error during constructor on MainWindow, error:  " + ex.Message, "P");
            }
        }

        /// <summary>
        /// Runs on every navigation and syncs login state across the two sites when their
        /// fax-number or gallery page is reached. For example, logging in through the dialog with
        /// token T on the ScanWriter site sets ScWrToken to T. Navigating to the BraroZo fax-number
        /// page then finds WsFxToken empty, so T is injected and WsFxToken becomes T. Later visits
        /// skip the injection until the token changes.
        /// </summary>
        private void Browser_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue.ToString().Contains("sendportal.example") || e.NewValue.ToString().Contains("pagebook.example"))
            {
                // BRAROZO ////////////
                //// if logout from SCANWRITER
                if (e.NewValue.ToString().Contains("sendportal.example") && this.LogOutFromScanWriter == true && publicLoginData.User == null && e.NewValue.ToString().Contains("!/faxnumber"))
                {
                    // Completes a logout that started on the ScanWriter site; clearing WsFxToken
                    // lets a later login be injected here again.
                    Browser.ExecuteScriptAsync("logoutFromApp()");
                    this.WsFxToken = "";
                    this.LogOutFromScanWriter = false;
                }

                //// if login from app before login on Brarozo
                if (e.NewValue.ToString().Contains("sendportal.example") && publicLoginData.User != null && publicLoginData.Token != this.WsFxToken && e.NewValue.ToString().Contains("!/faxnumber"))
                {
                    // The app holds a token this site has not received yet, so it is passed to the
                    // page and recorded; clearing LogOutFromBraroZo drops any pending logout for
                    // the other site.
                    Browser.ExecuteScriptAsync("loginWithAppToken('" + publicLoginData.Token + "')");
                    this.WsFxToken = publicLoginData.Token;
                    this.LogOutFromBraroZo = false;
                }

                // SCANWRITER //////////
                //// if logou from BRAROZO
                if (e.NewValue.ToString().Contains("pagebook.example") && this.LogOutFromBraroZo == true && publicLoginData.User == null && e.NewValue.ToString().Contains("#!/gallery"))
                {
                    // Completes a logout that started on the BraroZo site; clearing ScWrToken
                    // allows a later injection here.
                    Browser.ExecuteScriptAsync("logoutFromApp()");
                    this.ScWrToken = "";
                    this.LogOutFromBraroZo = false;
                }

                //// if login from app before login on Scanwritr
                if (e.NewValue.ToString().Contains("pagebook.example") && publicLoginData.User != null && publicLoginData.Token != this.ScWrToken && e.NewValue.ToString().Contains("!/gallery"))
                {
                    // Same injection for the ScanWriter gallery page, recorded in ScWrToken.
                    Browser.ExecuteScriptAsync("loginWithAppToken('" + publicLoginData.Token + "')");
                    this.ScWrToken = publicLoginData.Token;
                    this.LogOutFromScanWriter = false;
                }
            }
        }
             
        /// <summary>
        /// Only ever switches to the offline panel; it never restores the browser.
        /// </summary>
        private async void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            if (!await GetIsInternetAccessAvailableAsync())
            {
                ShowOfflineScreenFromThread();
            }
        }
        
        /// <summary>
        /// Squirrel's UpdateManager checks App.updateUrl, then downloads and applies any newer
        /// release.
        /// </summary>
        public async Task CheckForUpdates()
        {
            using (var mgr = new UpdateManager(App.updateUrl))
            {
                await mgr.UpdateApp();
            }
        }
        
        /// <summary>
        /// Start-up path. With connectivity it loads settings, restores the saved login and points
        /// the browser at the settings URL. Without connectivity only the offline panel is shown,
        /// and btnReload_Click must finish the start-up.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (await GetIsInternetAccessAvailableAsync())
                {
                    settings = await (Application.Current as App).GetAppSettingsAsync();
                    RetrievLoginDataFromReg();
                    setLoginVisibility();
                    Browser.Address = settings.Url;
                    // After a fixed 2-second delay the browser panel is shown. The continuation
                    // runs on a pool thread, hence the dispatcher-based FromThread call.
                    await Task.Delay(2000).ContinueWith(t => { 
                        ShowBrowserFromThread();
                    });                    
                }
                else
                {
                    ShowOfflineScreenFromThread();
                }
            }
            catch (Exception ex)
            {
                VanLog.Log("Error during browser loaded event on MainWindow, error:  " + ex.Message, "P");
            }
            
        }

        /// <summary>
        /// Logout button. It calls the page's logout and saves empty strings, which
        /// RetrievLoginDataFromReg reads back as null. It then clears the shared login and flags
        /// the site currently shown, so Browser_AddressChanged logs the other site out on its next
        /// visit.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Browser.ExecuteScriptAsync("logoutFromApp()");
                LoginData ld = new LoginData();
                ld.User = "";
                ld.Token = "";
                this.SaveKeyToRegister(ld);
                this.publicLoginData.User = null;
                this.publicLoginData.Token = null;
                if(Browser.Address.Contains("pagebook.example")) {
                    this.LogOutFromScanWriter = true;
                }
                if (Browser.Address.Contains("sendportal.example"))
                {
                    this.LogOutFromBraroZo = true;
                }
                setLoginVisibility();
            }
            catch (Exception ex)
            {                
                VanLog.Log("Error during loging out from TalreMex, error:  " + ex.Message, "P");
            }
        }
        
        /// <summary>
        /// Reads the saved user and token from the user-scoped application settings, mapping empty
        /// strings to null so that both first run and logout read as logged out.
        /// </summary>
        private void RetrievLoginDataFromReg() 
        {
            publicLoginData = new LoginData();
            publicLoginData.User = Properties.Settings.Default.User == "" ? null : Properties.Settings.Default.User;
            publicLoginData.Token = Properties.Settings.Default.Token == "" ? null : Properties.Settings.Default.Token;              
        }
		
		/// <summary>
		/// Called from page script. A known token is simply handed to the page. Otherwise a modal
		/// login dialog runs, and a non-empty result is injected, persisted and recorded as the
		/// current site's pushed token, so Browser_AddressChanged does not inject it again.
		/// </summary>
		public void jsInterface_openLoginPopup()
        {
            try
            {
				if(publicLoginData.Token !=null) 
				{                    
                    Browser.ExecuteScriptAsync("loginWithAppToken('" + publicLoginData.Token + "')");                    
				}
				else
				{
					LoginDialog ld = new LoginDialog();
					VanLog.Log("Opening login dialog", "P");
					ld.ShowDialog();
					LoginData token = ld.LoginData;
					if (token != null && !string.IsNullOrEmpty(token.Token))
					{
						VanLog.Log("User login " + token.User, "P");                        
                        Browser.ExecuteScriptAsync("loginWithAppToken('" + token.Token + "')");                       
                        this.SaveKeyToRegister(token);
						this.publicLoginData.Token = token.Token;
						this.publicLoginData.User = token.User;
                        // Only the site currently shown is marked as having the token; the other
                        // site receives it through Browser_AddressChanged on its next fax-number
                        // or gallery page.
                        if (Browser.Address.Contains("sendportal.example"))
                        {
                            this.WsFxToken = token.Token;
                            this.LogOutFromBraroZo = false;
                        } 
                        else if (Browser.Address.Contains("pagebook.example"))
                        {
                            this.ScWrToken = token.Token;
                            this.LogOutFromScanWriter = false;
                        }
					    this.setLoginVisibility();
                    }
				}				
            }
            catch (Exception ex)
            {                
                VanLog.Log("Error during open login pop up on MainWindow, error:  " + ex.Message, "P");
            }
                       
        }

		/// <summary>
		/// Wraps the shared connectivity check so that any exception is logged and counts as
		/// offline.
		/// </summary>
		private async Task<bool> GetIsInternetAccessAvailableAsync()
		{
			try
			{
				return await Common.GetIsHttpInternetAccessAvailableAsync();
			}
			catch (Exception ex)
			{
				VanLog.Log("GetIsInternetAccessAvailableAsync", ex.Message);
				return false;
			}
		}                     

        /// <summary>
        /// Visibility follows Token, not User: with no token the user strip is hidden and the label
        /// reset.
        /// </summary>
        public void setLoginVisibility() 
        {
			if (publicLoginData.Token == null)
			{
				spUser.Visibility = Visibility.Collapsed;
                lblUserName.Content = "...";
			}
			else
			{
				lblUserName.Content = publicLoginData.User;
				spUser.Visibility = Visibility.Visible;
			}
        }

        /// <summary>
        /// Scan flow called from page script. Common.myScaners is filled only while empty and is
        /// reused by later scans. Zero scanners stops the flow with a message, one scanner is
        /// picked automatically, and several open a selection dialog. A null selected scanner or
        /// paper source after the dialogs ends the flow without scanning.
        /// </summary>
        public async void jsInterface_openScanPopup()
        {

            try
            {
                WiaManager wiaManager = new WiaManager();
                if (Common.myScaners.Count == 0)
                    foreach (WiaDevice existingScanner in wiaManager.Devices)
                        Common.myScaners.Add(existingScanner.Name, existingScanner);
                if (Common.myScaners.Count == 0)
                {
                    System.Windows.MessageBox.Show("No scanners found.\r\n\r\nPlease check that at least one is connected to your PC and is working correctly.", "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else if (Common.myScaners.Count == 1)
                    Common.SelectedScanerCamera = Common.myScaners.FirstOrDefault().Key;
                else
                {
                    SelectScanerCamera ssc = new SelectScanerCamera();
                    VanLog.Log("Opening select scanner dialog", "P");
                    ssc.ShowDialog();
                }
                
                if (Common.SelectedScanerCamera == null) return;

                SelectScanSourceDialog ssd = new SelectScanSourceDialog();
                VanLog.Log("Opening select scanner paper source dialog", "P");
                ssd.txtScanner.Text = Common.SelectedScanerCamera;
                ssd.ShowDialog();

                if (Common.SelectedScanerFeeder == null) return;

                String tmpFolder = Path.GetTempPath();
                // Scanning and uploading run on a separate thread while the progress panel is
                // shown, using the scanner, source, type, quality and resolution held in Common.
                ShowProgressMessage("Scanning ...");

                new Thread(() =>
                {
                    ScannedFiles(Common.SelectedScanerCamera,
                                tmpFolder,
                                Common.SelectedScanerFeeder,
                                Common.SelectedScanType,
                                Common.SelectedScanQuality,
                                Common.SelectedResolution);
                }).Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Copies every cookie from the browser's cookie manager into a CookieContainer so that the
        /// upload requests carry the browser's cookies.
        /// </summary>
        private async void UploadScannedPages()
        {
            try
            {
                var cookies = await Browser.GetCookieManager().VisitAllCookiesAsync();
                var cookieContainer = new CookieContainer();
                foreach (var c in cookies)
                {
                    cookieContainer.Add(new System.Net.Cookie(c.Name, c.Value, c.Path, c.Domain));                    
                }                
                UploadAndRedirect(cookieContainer);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Uploads the scanned pages one by one and redirects to the last returned URL. With three
        /// pages, page 1 goes to PreuploadUrl with #filetype# set to tiff, and its response
        /// TransactionId T is stored in Common.scannerTransId. Pages 2 and 3 then go to
        /// AppenduploadUrl with T substituted, so all three share one transaction.
        /// </summary>
        private void UploadAndRedirect(CookieContainer cookieContainer)
        {
            string lastUrl; 
            try
            {
                lastUrl = "";
                if (uplFiles.Count > 0)
                {
                    foreach (string img in uplFiles)
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            var uploadUrl = Common.scannerTransId == null ? settings.PreuploadUrl.Replace("#filetype#", "tiff")
                                                                         : settings.AppenduploadUrl.Replace("#filetype#", "tiff").Replace("#transactionid#", Common.scannerTransId);
                            webClient.Headers.Add("Accept", "application/json");                     
                            // GetCookieHeader picks only the cookies whose domain and path match
                            // the upload URL.
                            webClient.Headers.Add(HttpRequestHeader.Cookie, cookieContainer.GetCookieHeader(new Uri(uploadUrl)));
                            byte[] response = webClient.UploadFile(new Uri(uploadUrl), img);
                            // Status 0 is success; any other value shows a message and skips the
                            // remaining pages.
                            UploadFileResponse ufr = JsonConvert.DeserializeObject<UploadFileResponse>(System.Text.Encoding.UTF8.GetString(response));
                            if (ufr.Status == 0)
                            {
                                lastUrl = ufr.ReturnUrl.Replace("#transactionid#", ufr.TransactionId);
                                // Only the first successful response sets the transaction, while
                                // lastUrl follows the latest response.
                                Common.scannerTransId = Common.scannerTransId == null ? ufr.TransactionId : Common.scannerTransId;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Could not prepare at least one file for faxing. Please, check your scanner.", "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
                                // Returning on a failed page still runs the finally block, which shows
                                // the browser, resets Common.scannerTransId and deletes the temp files.
                                return;
                            }                            
                        }
                    }
                }
                else
                {
                    VanLog.Log("Error during UploadFiles on MainWindow, error:  No files or scanner not ready. User:" + (publicLoginData.User ?? String.Empty), "P"); 
                    System.Windows.MessageBox.Show("Could not prepare at least one file for faxing. Please, check your scanner.", "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
                }                   

                // An empty lastUrl means no page succeeded, so the browser stays on its current
                // page.
                if (lastUrl != "")
                {
                	// Browser.Address is a dependency property and must be set on the UI thread,
                	// hence Dispatcher.Invoke.
                	this.Dispatcher.Invoke(() =>
                	{
	                   Redirect(lastUrl);
	                });
                }
            }
            catch (Exception ex)
            {
                VanLog.Log("Error during UploadFiles on MainWindow, error:  No files or scanner not ready. User:" + (publicLoginData.User ?? String.Empty), "P");                
                System.Windows.MessageBox.Show(ex.Message, "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
			    // Runs after success, failure or an exception. It restores the browser panel,
			    // forgets the transaction so the next scan starts a new one, and deletes every
			    // temp page.
			    ShowBrowserFromThread();
                Common.scannerTransId = null;
                foreach (string img in uplFiles)
                {
                    File.Delete(img);
                }
			}			                       
        }

        /// <summary>
        /// Setting Address navigates the browser; a failure is shown in a message box instead of
        /// being thrown.
        /// </summary>
        private void Redirect(string url)
        {
            try
            {
                this.Browser.Address = url;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Scan", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
		
		
		/// <summary>
		/// Maps the scan-type text from the dialogs to the WIA enum; unknown text falls back to
		/// grayscale.
		/// </summary>
		private ScanTypes SetScanType(string scType) {
			ScanTypes myScType;
			switch (scType) {
				case "Color": myScType = ScanTypes.ScanColor;
					break;
				case "Grayscale": myScType = ScanTypes.ScanGrayscale;
					break;
				case "None": myScType = ScanTypes.ScanNone;
					break;
				case "Text": myScType = ScanTypes.ScanText;
					break;
				default : myScType = ScanTypes.ScanGrayscale;
					break;
			}		
			return myScType;
		}
		
		/// <summary>
		/// Maps the quality text the same way; unknown text falls back to minimize size.
		/// </summary>
		private ScanQualityTypes SetScanQuality(string scType) {
			ScanQualityTypes myScType;
			switch (scType) {
				case "Maximize quality": myScType = ScanQualityTypes.ScanQualityMaximize;
					break;
				case "Minimize size": myScType = ScanQualityTypes.ScanQualityMinimize;
					break;
				case "Best preview": myScType = ScanQualityTypes.ScanQualityPrevievq;
					break;
				case "None": myScType = ScanQualityTypes.ScanQualityNone;
					break;
				default : myScType = ScanQualityTypes.ScanQualityMinimize;
					break;
			}		
			return myScType;
		}		

        /// <summary>
        /// Runs on the scanning thread. Flatbed does one pass, and any other source counts as a
        /// feeder. In feeder mode the loop repeats until acquiring or saving throws, which the
        /// empty catch absorbs. In every case finally uploads the pages saved so far, so an empty
        /// uplFiles reaches the "no files" message.
        /// </summary>
        private void ScannedFiles(string deviceName, 
                                    string tmpFolder, 
                                    string scanFeeder = "Flatbed",
                                    string scType = "Grayscale",
                                    string scQuality = "Minimize size",
                                    int scResolution = 300)
        {  
            uplFiles.Clear();
            WiaManager wiaManager = new WiaManager();
            
            WiaDevice scanner = Common.myScaners[Common.SelectedScanerCamera];
            string filename = "";
            DocumentSources scFeeder = (scanFeeder == "Flatbed") ? DocumentSources.SourceFlatbed : DocumentSources.SourceFeeder;
			ScanTypes myScType = SetScanType(scType);
			ScanQualityTypes scQualityType = SetScanQuality(scQuality);
			int scanResolution = scResolution;
			
            try
            {
                do
                {                    
                    WIA.ImageFile img = wiaManager.AcquireScan(scanner, scFeeder, myScType, scQualityType, scanResolution);

                    filename = Guid.NewGuid().ToString();
                    // GetTempPath ends with a separator, giving a unique path such as
                    // <temp>\Wia_<guid>.tiff.
                    filename = tmpFolder + "Wia_" + filename + ".tiff";
                    img.SaveFile(filename ?? "");
                    uplFiles.Add((filename ?? ""));
                } while (scFeeder != DocumentSources.SourceFlatbed);
            }
            catch (Exception ex1)
            {
            }
            finally
            {
                UploadScannedPages();
            }

        }
		
        /// <summary>
        /// Persists both values to the user-scoped settings file; logout writes empty strings here.
        /// </summary>
        public void SaveKeyToRegister(LoginData data) {
            Properties.Settings.Default.User = data.User;
            Properties.Settings.Default.Token = data.Token;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Empties the model of every context menu before it opens, so right-clicking in the page
        /// shows no items.
        /// </summary>
        public class CustomMenuHandler : IContextMenuHandler
        {
            public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
            {
                model.Clear();
            }

            public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                return false;
            }

            public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
            {
                return;
            }

            public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the loading-state hook does anything. On each change it calls the page's
        /// disableDragNDropToWindow and ignores any exception.
        /// </summary>
        public class CustomLoadHandler : ILoadHandler
        {
            public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
            {

            }

            public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
            {

            }

            public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
            {

            }

            public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
            {
                try
                {
                    chromiumWebBrowser.ExecuteScriptAsync(
                        @"disableDragNDropToWindow();");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The browser, progress and offline panels are mutually exclusive, and each Show method
        /// hides all three first.
        /// </summary>
        private void HideAllWindows()
        {
            Browser.Visibility = Visibility.Collapsed;
            pnlProgress.Visibility = Visibility.Collapsed;
            pnlOffline.Visibility = Visibility.Collapsed;
        }

        private void ShowBrowser()
        {
            HideAllWindows();
            Browser.Visibility = Visibility.Visible;            
        }

        private void ShowOffline()
        {
            HideAllWindows();
            pnlOffline.Visibility = Visibility.Visible;
        }

        private void ShowProgressMessage(string message)
        {
            HideAllWindows();
            txtProgress.Text = message;
            // An empty message shows the progress panel without any text.
            txtProgress.Visibility = (message == "") ? Visibility.Collapsed : Visibility.Visible;
            pnlProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lets background threads switch panels by invoking on the browser's dispatcher;
        /// exceptions are swallowed.
        /// </summary>
        private void ShowBrowserFromThread()
        {
            try
            {
                Browser.Dispatcher.Invoke(new Action(ShowBrowser));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Offline counterpart of ShowBrowserFromThread, also swallowing exceptions.
        /// </summary>
        private void ShowOfflineScreenFromThread()
        {
            try
            {
                Browser.Dispatcher.Invoke(new Action(ShowOffline));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The About dialog is modal, and focus returns to the browser after it closes.
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new TalreMex.About();
            about.ShowDialog();
            Browser.Focus();
        }

        /// <summary>
        /// Requires connectivity. A browser that already has an address reloads. If start-up never
        /// loaded settings, the MainWindow_Loaded steps run again; otherwise the settings URL is
        /// reopened. The browser panel then replaces the offline one.
        /// </summary>
        private async void btnReload_Click(object sender, RoutedEventArgs e)
        {
            if (await GetIsInternetAccessAvailableAsync())
            {
                if (Browser.Address != null)
                {
                    Browser.Reload();
                } else if(settings == null)
                {
                    settings = await (Application.Current as App).GetAppSettingsAsync();
                    RetrievLoginDataFromReg();
                    setLoginVisibility();
                    // A failed settings download stays on the offline screen for another Reload.
                    if (settings == null) return;
                    Browser.Address = settings.Url;
                } else
                {
                    Browser.Address = settings.Url;
                }

                ShowBrowser();
            }
        }
    }
}
