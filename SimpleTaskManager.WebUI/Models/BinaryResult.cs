using System.Web.Mvc;

namespace SimpleTaskManager.WebUI.Models
{
    /// <summary>
    /// Sends stored bytes as a file download with their content type and file name.
    /// </summary>
    public class BinaryResult : FileContentResult
    {
        public BinaryResult(byte[] data, string contentType, string fileName)
            : base(data, contentType)
        {
            FileDownloadName = fileName;
        }
    }
}
