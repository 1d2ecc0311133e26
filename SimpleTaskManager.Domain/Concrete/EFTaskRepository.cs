/*
 * Changes the task tree and its links: creating tasks under a parent or as a new project root,
 * deleting whole subtrees, and attaching reports, approvals, group members and requirements.
 * Lookups by id use Single, which throws when nothing matches, and each changing method saves at
 * once, so every call is its own unit of work.
 */
using SimpleTaskManager.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Abstract;
using System;

namespace SimpleTaskManager.Domain.Concrete
{
    public class EFTaskRepository : ITaskRepository
    {
        private EFDbContext context = new EFDbContext();
        public IQueryable<Task> Tasks
        {
            get { return context.Tasks; }
        }

        


        /// <summary>
        /// Start date, rating and status are reset whatever the caller set. An id of 1 or more
        /// places the task under that parent; 0 or less wraps it in a new Project as its main task.
        /// </summary>
        public void CreateSubTask(int id, Task task)
        {
            task.StartDate = DateTime.Now;
            task.Rating = 0;
            task.Status = TaskStatusEnum.New;

            if(id >= 1)
            {
                Task parent = context.Tasks.Single(t => t.TaskID.Equals(id));
                parent.SubTasks.Add(task);
            }
            else
            {
                context.Projects.Add(new Project { MainTask = task });
            }
            context.SaveChanges();
        }


        public void EditTask(Task task)
        {
            context.Entry(task).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }


        public void DeleteTask(int id)
        {
            Task deleted = context.Tasks.Single(t => t.TaskID == id);

            // Depth-first: each recursive call deletes and saves one child subtree, and the loop
            // re-reads Count, so children go before their parent.
            while (deleted.SubTasks.Count > 0)
                    DeleteTask(deleted.SubTasks.First().TaskID);

            context.Tasks.Remove(deleted);
            context.SaveChanges();
        }


        public void AddReport(int taskId, ReportHeader report)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            task.Reports.Add(report);
            context.SaveChanges();
        }


        public void ApproveReport(int taskId, int reportId, int approverId)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            // The report is looked up only among this task's reports, so a report id from another
            // task makes Single throw.
            task.Reports.Single(r => r.ReportHeaderID.Equals(reportId)).ApprovedById = approverId;
            context.SaveChanges();
        }


        public void AssignUserToTask(int taskId, int userId)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            task.Group.Add(context.Users.Single(u => u.UserID == userId));
            context.SaveChanges();
        }


        public void RemoveUserFromGroup(int taskId, int userId)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            task.Group.Remove(context.Users.Single(u => u.UserID == userId));
            context.SaveChanges();
        }


        public void AddRequirement(int taskId, int reqId)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            // Stored with taskId as RequirerId and reqId as RequiredId.
            task.Requirements.Add(context.Tasks.Single(t => t.TaskID == reqId));
            context.SaveChanges();
        }


        public void RemoveRequirement(int taskId, int reqId)
        {
            Task task = context.Tasks.Single(t => t.TaskID == taskId);
            task.Requirements.Remove(context.Tasks.Single(t => t.TaskID == reqId));
            context.SaveChanges();
        }

    }





}
