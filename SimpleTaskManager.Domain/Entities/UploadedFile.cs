/*
 * Plain carrier for an uploaded file; the context has no set for it, so it is not stored directly.
 */
using System.ComponentModel.DataAnnotations;

namespace SimpleTaskManager.Domain.Entities
{
    public class UploadedFile
    {
        public int FileSize { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public byte[] Contents { get; set; }

    }
}
