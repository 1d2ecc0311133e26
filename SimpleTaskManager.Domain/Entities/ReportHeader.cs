/*
 * Describes one report on a task: who created it and when, who approved it, and which file detail
 * it carries.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
    public class ReportHeader
    {
        public int ReportHeaderID { get; set; }

        [Required(ErrorMessage="Please enter a name for the report")]
        public string Name { get; set; }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime CreationDate { get; set; }

        [InverseProperty("Reports")]
        public virtual Task Task { get; set; }

        public int CreatedById { get; set; }

        [InverseProperty("CreatedReports")]
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        /// <summary>
        /// Computed, not stored: true only when the ApprovedBy navigation is set or loaded, not
        /// from ApprovedById alone.
        /// </summary>
        [NotMapped]
        public bool IsApproved { get { return ApprovedBy != null; } }

        public int? ApprovedById { get; set; }

        [InverseProperty("ApprovedReports")]
        [ForeignKey("ApprovedById")]
        public virtual User ApprovedBy { get; set; }


        [InverseProperty("Header")]
        public virtual ReportDetail Details { get; set; }

        /// <summary>
        /// Sets the creation date and creator from the uploader, clears the approver navigation
        /// while leaving ApprovedById as it is, and attaches a new detail built from the file,
        /// without copying FileSize. Returns this for chaining.
        /// </summary>
        public ReportHeader PrepareReport(UploadedFile file, User uploader)
        {
            CreationDate = DateTime.Now;
            CreatedById = uploader.UserID;

            ApprovedBy = null;

            Details = new ReportDetail { FileName = file.Filename, Data = file.Contents, ContentType = file.ContentType };

            return this;

        }

    }
}
