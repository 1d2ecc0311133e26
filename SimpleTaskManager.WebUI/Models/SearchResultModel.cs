/*
 * Holds search matches grouped into users, projects, tasks and report headers for a single results
 * view.
 */
using System.Collections.Generic;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.WebUI.Models
{
    public class SearchResultModel
    {
        public List<User> Users { get; set; }
        public List<Project> Projects { get; set; }
        public List<Task> Tasks { get; set; }
        public List<ReportHeader> Reports { get; set; }
    }
}
