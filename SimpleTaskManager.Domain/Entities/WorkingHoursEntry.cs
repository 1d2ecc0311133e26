/*
 * Records how many hours a user worked on a task on a given date, linked through user and task
 * foreign keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
	public class WorkingHoursEntry
	{
		public int WorkingHoursEntryID { get; set; }

		public int UserID { get; set; }
		[ForeignKey("UserID")]
		public virtual User User { get; set; }

		public int TaskID { get; set; }
		[ForeignKey("TaskID")]
		public virtual Task Task { get; set; }
		public DateTime Date { get; set; }
		/// <summary>
		/// Whole hours only; this property has no range check.
		/// </summary>
		public int Hours { get; set; }
	}
}
