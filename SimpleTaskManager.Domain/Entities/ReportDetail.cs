/*
 * Holds a report's uploaded file apart from its header, which owns it one-to-one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
    public class ReportDetail
    {
        public int ReportDetailID { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// MaxLength without a value maps Data to the largest binary column the provider allows.
        /// </summary>
        [MaxLength]
        public byte[] Data { get; set; }
        public string ContentType { get; set; }

        [InverseProperty("Details")]
        public ReportHeader Header { get; set; }
    }
}
