/*
 * Holds scanner selections shared across the app, builds an identifying tag, checks internet
 * reachability and posts log messages to a remote endpoint. The tag is made once per process: the
 * running assembly file is hashed with SHA-1, and the Base64 hash is joined with the current UTC
 * time and passed to a native Encrypt export. The result is cached. VanLog.Log reads the log URL
 * from the app settings, attaches that tag and sends the message as JSON. The reachability check
 * reports its own failures through VanLog.Log.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using WiaDotNet;

namespace TalreMex.Utils {

    public static class Common {

        public static string SelectedScanerCamera;
        public static string SelectedScanerFeeder;
        public static string SelectedScanType;
        public static string SelectedScanQuality;
        public static int SelectedResolution;

        public static string scannerTransId = null;

        public static Dictionary<string, WiaDevice> myScaners = new Dictionary<string, WiaDevice>();

        const string DLL_LOCATION = "libs/AbxUtilsWPF.dll";

        [DllImport(DLL_LOCATION, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Encrypt")]
        public static extern IntPtr Encrypt([MarshalAs(UnmanagedType.LPStr)] string data, int secretLength);

        static string Tag = null;

        static string Hash = null;

        static object lck_Tag = new object();

        /// <summary>
        /// Both fields are filled lazily under one lock, so concurrent callers share a single hash
        /// and tag. Once set, the tag keeps the timestamp of its first call.
        /// </summary>
        public static string GetTag() {
            lock (lck_Tag) {
                if (Hash == null) {
                    Hash = GenerateHash();
                }
                if (Tag == null) {
                    Tag = GenerateTag(Hash);
                }
                return Tag;
            }
        }

        static string GenerateHash() {
            string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string hash;
            using (HashAlgorithm algorithm = new SHA1CryptoServiceProvider())
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                // Reads the whole assembly file, so a missing or locked file throws out of GetTag.
                hash = Convert.ToBase64String(algorithm.ComputeHash(stream));
            }
            return hash;
        }

        static string GenerateTag(string hash) {
            // The time is written day first, in day.month.year hour:minute:second form on a
            // 24-hour clock. The native call returns a pointer, which is read back as an ANSI
            // string.
            return Marshal.PtrToStringAnsi(Encrypt(hash + "-" + DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss"), 8));
        }

        public static async Task<bool> GetIsHttpInternetAccessAvailableAsync() {
            try {
                using (var client = new HttpClient())
                using (var result = await client.GetAsync(new Uri("http://www.google.com/"))) {
                    // A non-success status throws and is reported as unavailable, just like a
                    // network failure.
                    result.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception cause) {
                VanLog.Log("Error during GetIsHttpInternetAccessAvailableAsync, error:  " + cause.Message, "P");
                return false;
            }
        }
    }

    public static class VanLog {
        public static async void Log(string message, string level = "P") {
            try {
                // Any failure here or below, such as a missing App instance or a bad URL, is
                // caught by the outer handler, so logging never throws to the caller.
                string logUrl = (await (Application.Current as App).GetAppSettingsAsync()).LogUrl;
                using (var httpClient = new HttpClient()) {
                    httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

                    var logBody = new LogBody();
                    try {
                        // If building the tag fails, tag stays null and is serialized as null, so
                        // the message is still sent.
                        logBody.tag = Common.GetTag();
                    }
                    catch (Exception) { }
                    logBody.app_id = "WPF";
                    logBody.message = message;
                    logBody.level = level;

                    var content = new StringContent(JsonConvert.SerializeObject(logBody), System.Text.Encoding.UTF8, "application/json");
                    var response = await (await httpClient.PostAsync(new Uri(logUrl), content)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// The property names are lower-case because JsonConvert uses them as the JSON keys exactly as
    /// written.
    /// </summary>
    class LogBody {
        public string tag { get; set; }
        public string app_id { get; set; }
        public string message { get; set; }
        public string level { get; set; }
    }
}
