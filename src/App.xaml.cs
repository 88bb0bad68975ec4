/*
 * Starts the WPF application and fetches its remote settings. Main first lets Squirrel handle
 * install, update, uninstall and first-run events against updateUrl. It then creates the App,
 * whose constructor turns on CefSharp's legacy JavaScript binding, and runs it.
 * GetAppSettingsAsync downloads a JSON document once, deserializes it into AppSettings and caches
 * it in _settings. Before that, it fills devInfo from the machine name and the first CPU's
 * processor id, which ReplaceUrl uses alongside fixed values to fill placeholder tokens in six
 * URLs.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Newtonsoft.Json;
using Squirrel;

namespace TalreMex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Release feed handed to UpdateManager when Main processes Squirrel events.
        /// </summary>
        public static string updateUrl = "https://app.example/releases/wpf/";
        public App()
        {
            // LegacyJavascriptBindingEnabled needs to be enabled for javascript bindings to work
            CefSharp.CefSharpSettings.LegacyJavascriptBindingEnabled = true;
        }

        /// <summary>
        /// Its URL fields may carry #token# placeholders that ReplaceUrl fills in.
        /// </summary>
        private string JsonUrl = "https://app.example/approutes/windows-wpf-v2-release.json";
        /// <summary>
        /// Stays null until a download succeeds, so a failed call leaves the next call free to
        /// retry.
        /// </summary>
        private AppSettings _settings;
        private DeviceInfo devInfo;
        public async Task<AppSettings> GetAppSettingsAsync()
        {
            if (_settings != null)
            {
                return _settings;
            }

            // Must run before ReplaceUrl, which reads devInfo for the device placeholders.
            GetDeviceInfo();

            try
            {
                using (var client = new HttpClient())
                {
                    // If the request or deserialization throws, or the JSON yields null, the catch
                    // leaves _settings null and the method returns null.
                    _settings = JsonConvert.DeserializeObject<AppSettings>(await client.GetStringAsync(JsonUrl));

                    // parameters
                    _settings.Url = ReplaceUrl(_settings.Url);
                    _settings.LoginUrl = ReplaceUrl(_settings.LoginUrl);
                    _settings.LogUrl = ReplaceUrl(_settings.LogUrl);
                    _settings.PreuploadUrl = ReplaceUrl(_settings.PreuploadUrl);
                    _settings.AppenduploadUrl = ReplaceUrl(_settings.AppenduploadUrl);
                    _settings.UploadUrl = ReplaceUrl(_settings.UploadUrl);
                }
            }
            catch (Exception Error)
            {
                Console.WriteLine("Error " + Error.Message);
            }

            return _settings;
        }

        /// <summary>
        /// Fills placeholders with fixed values and device data, e.g.
        /// "?lang=#lang#&amp;v=#version#" becomes "?lang=en&amp;v=1".
        /// </summary>
        private string ReplaceUrl(string pUrl)
        {
            try
            {
                pUrl = pUrl.Replace("#lang#", "en");
                pUrl = pUrl.Replace("#version#", "1");
                pUrl = pUrl.Replace("#dragndrop#", "yes");
                pUrl = pUrl.Replace("#mobileapp#", "no");
                pUrl = pUrl.Replace("#app_id#", "wpf");

                // UrlEncode turns a machine name such as "MY PC" into "MY+PC", so it fits in a
                // query string.
                pUrl = pUrl.Replace("#device_name#", HttpUtility.UrlEncode(devInfo.device_name));
                pUrl = pUrl.Replace("#device_id#", HttpUtility.UrlEncode(devInfo.device_id));
                pUrl = pUrl.Replace("#tag#", Utils.Common.GetTag());
            }
            catch (Exception e)
            {
                // A null pUrl lands here and is returned as null; a failure midway returns the
                // string with only the earlier tokens replaced.
                Utils.VanLog.Log("Could not replace URL, because: " + e.Message + ", " + e.StackTrace, "P");
            }

            return pUrl;
        }

        private void GetDeviceInfo()
        {
            devInfo = new DeviceInfo();
            // A processor id of ABC gives win_ABC.
            devInfo.device_id = "win_" + GetCPUId();
            devInfo.device_name = Environment.MachineName;
        }

        // Returns the processor id of the first CPU.
        private string GetCPUId()
        {
            // Stays empty if WMI reports no processor instance.
            String processorId = String.Empty;
            using (System.Management.ManagementClass managClass = new System.Management.ManagementClass("win32_processor"))
            using (System.Management.ManagementObjectCollection managCollec = managClass.GetInstances())
            {
                foreach (System.Management.ManagementObject managObj in managCollec)
                {

                    if (processorId == "")
                    {
                        // Only return processorId from first CPU 
                        processorId = managObj.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }

            return processorId;
        }

        private static bool ShowTheWelcomeWizard = false;
        [STAThread()]
        public static void Main()
        {
            // Squirrel event handling runs before the WPF app starts, so install and update create
            // this exe's shortcut and uninstall removes it.
            using (var mgr = new UpdateManager(updateUrl))
            {
                SquirrelAwareApp.HandleEvents(
                    onInitialInstall: v => mgr.CreateShortcutForThisExe(),
                    onAppUpdate: v => mgr.CreateShortcutForThisExe(),
                    onAppUninstall: v => mgr.RemoveShortcutForThisExe(),
                    onFirstRun: () => ShowTheWelcomeWizard = true);
            }

            App app = new App();
            // Loads the App.xaml markup before Run starts the dispatcher loop.
            app.InitializeComponent();
            app.Run();
        }
    }

}
