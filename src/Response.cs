/*
 * Models JSON server replies; UploadFileResponse adds a transaction ID and return URL, and Status
 * 0 means success.
 */
namespace TalreMex
{    
    public class BaseResponse
    {
        public int Status { get; set; }
        public string Message { get; set; }
    }

    public class UploadFileResponse : BaseResponse
    {
        public string TransactionId { get; set; }
        public string ReturnUrl { get; set; }
    }
}
