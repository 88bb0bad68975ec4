/*
 * Holds the values read from the release JSON by GetAppSettingsAsync, whose six URL fields then
 * get their placeholders filled by ReplaceUrl.
 */
namespace TalreMex
{
    public class AppSettings
    {
        public string Url { get; set; }
        public string LoginUrl { get; set; }
        public string LogUrl { get; set; }
        public string PreuploadUrl { get; set; }
        public string AppenduploadUrl { get; set; }
        public string UploadUrl { get; set; }
        public string SigninGoogleclientid { get; set; }
        public string SigninGooglevanaiaid { get; set; }
    }
}
