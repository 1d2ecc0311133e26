/*
 * Form model for logging a user's hours on a task. UserTasks feeds the task choice bound to
 * TaskID, and Date shows as year-month-day even while edited.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace SimpleTaskManager.WebUI.Models
{
    public class WorkingHoursModel
    {
        public int UserID { get; set; }

        [Display(Name = "Task")]
        public int TaskID { get; set; }

        public SelectList UserTasks { get; set; }

        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime Date { get; set; }

        public int Hours { get; set; }
    }
}
