/*
 * Bridge object the login page calls from JavaScript. Notify turns text messages into login or
 * scan popup events, and WebLogin turns a JSON login payload into a LoginData raised through
 * doAppLogin. Events are raised through the application dispatcher so handlers run on the UI
 * thread, and failures are only logged.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using static TalreMex.Utils.Common;

namespace TalreMex
{
    class WpfJsInterface
    {
        public delegate void OpenLoginPopup();
        public event OpenLoginPopup openLoginPopupEvent;

        public delegate void DoAppLogin(LoginData data);
        public event DoAppLogin doAppLogin;

        public delegate void OpenScanPopup();
        public event OpenScanPopup openScanPopupEvent;

        public void Notify(string message)
        {
            try
            {
                // Exact match; the scan test below ignores case and matches anywhere in the
                // message.
                if (message == "NATIVE_LOGIN_REQUEST")
                {
                    if (openLoginPopupEvent != null)
                    {
                        Application.Current.Dispatcher.Invoke(openLoginPopupEvent);
                    }
                }

                else if (message.ToUpper().IndexOf("RUN_SCAN") != -1)
                {
                    if (openScanPopupEvent != null)
                    {
                        if(message.IndexOf("#") != -1)
                        {
                            // Takes everything after the first 9 characters, the length of
                            // RUN_SCAN#: RUN_SCAN#abc gives abc.
                            scannerTransId = message.Substring(9);
                        }
                        else
                        {
                            scannerTransId = null;
                        }
                        Application.Current.Dispatcher.Invoke(openScanPopupEvent);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.VanLog.Log("Error during notifying and processing callback message, error:  " + e.Message, "P");
            }
        }

        public void WebLogin(string data)
        {
            try
            {
                if (doAppLogin != null)
                {
                    // Newtonsoft matches property names case-insensitively, as in
                    // {"token":"t","user":"u"}; a payload of null yields null, which LoginDialog
                    // ignores apart from closing.
                    var loginData = JsonConvert.DeserializeObject<LoginData>(data);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        doAppLogin.Invoke(loginData);
                    });
                }
            }
            catch (Exception e)
            {
                Utils.VanLog.Log("Error during Web login, error:  " + e.Message, "P");
            }
        }
    }

    public class LoginData
    {
        public string Token { get; set; }
        public string User { get; set; }
    }
}
