/*
 * A task in a tree: each task may have subtasks, a parent, a leader, a group of member users, and
 * requirement links to other tasks. Progress is derived, not stored: leaf tasks compute it from
 * status and dates, and parent tasks average their children recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
    public class Task
    {
        public int TaskID { get; set; }

        [Required(ErrorMessage = "Please enter a name")]
        [Display(Name="Name")]
        public string Name { get; set; }

        [Display(Name = "Leader")]
        public int? LeaderId { get; set; }

        [ForeignKey("LeaderId")]
        public virtual User Leader { get; set; }

        [NotMapped]
        public decimal? Progress
        { 
            get
            {
                // Leaf tasks: Failed, Rejected and any unlisted status such as LeaderNeeded give
                // null, Finished gives 1, and New and Pending give 0.
                if (SubTasks.Count == 0)
                {
                    switch (Status)
                    {
                        case TaskStatusEnum.Failed:
                            return null;
                        case TaskStatusEnum.Finished:
                            return 1;
                        case TaskStatusEnum.InProgress:
                            // Whole elapsed days over whole planned days, with the divisor at
                            // least 1: 3 of 10 days gives 0.3, and 12 days into a 10-day plan
                            // gives 1.2, so the value is not capped at 1.
                            int passed = new TimeSpan(DateTime.Now.Ticks - StartDate.Ticks).Days;
                            int all = new TimeSpan(EndDate.Ticks - StartDate.Ticks).Days;
                            return (decimal)passed / Math.Max(all, 1);
                        case TaskStatusEnum.New:
                            return 0;
                        case TaskStatusEnum.Pending:
                            return 0;
                        case TaskStatusEnum.Rejected:
                            return null;
                        default:
                            return null;
                    }
                }
                else
                {
                    // Average over the children, with null counted as 0: children at 1, null and
                    // 0.5 give 1.5 / 3 = 0.5.
                    decimal sum = SubTasks.Sum(t => t.Progress ?? 0);
                    return sum / SubTasks.Count;
                    
                }
            }
        }

        public virtual ICollection<User> Group { get; set; }

        [Display(Name="No. of people needed")]
        [Required(ErrorMessage="You have to specify the number of people required for this task")]
        public int GroupSize { get; set; }

        [InverseProperty("ParentTask")]
        public virtual ICollection<Task> SubTasks { get; set; }

        public virtual Task ParentTask { get; set; }

        public virtual ICollection<Task> Requirements { get; set; }

        public virtual ICollection<Task> RequiredBy { get; set; }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Date)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// A new task's deadline defaults to the moment the object is created until it is set.
        /// </summary>
        private DateTime _endDate = DateTime.Now;

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataType(DataType.Date)]
        [Display(Name = "Deadline")]
        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }


        /// <summary>
        /// Integer view of Status; reading or writing either one changes the same value.
        /// </summary>
        public int StatusRep 
        {
            get { return (int)Status; }
            set { Status = (TaskStatusEnum)value; }
        }

        public TaskStatusEnum Status { get; set; }

        public int Rating { get; set; }

        [Display(Name = "Description")]
        public string Description { get; set; }

        public virtual ICollection<WorkingHoursEntry> WorkingHoursEntries { get; set; }

        [InverseProperty("Task")]
        public virtual ICollection<ReportHeader> Reports { get; set; }

        public void RemoveLeader()
        {
            // Clearing both the navigation and the foreign key keeps them consistent, so saving
            // leaves the task without a leader and in the LeaderNeeded state.
            Leader = null;
            LeaderId = null;
            Status = TaskStatusEnum.LeaderNeeded;
        }
    }



}
