using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface ITaskRepository
	{
		IQueryable<Task> Tasks {get;}

		/// <summary>
		/// Creates a new item under task specified by the taskId.
		/// </summary>
		/// <param name="id">Parent task id.</param>
		/// <param name="task">New task to add.</param>
		void CreateSubTask(int id, Task task);

		/// <summary>
		/// Edits a provided task instance in the storage
		/// </summary>
		/// <param name="task">Task instance to save changes to.</param>
		void EditTask(Task task);

		/// <summary>
		/// Deletes a task with a specified id
		/// </summary>
		/// <param name="id">Id of the task to remove.</param>
		void DeleteTask(int id);

		/// <summary>
		/// Attaches a report to the task given by taskId.
		/// </summary>
		void AddReport(int taskId, ReportHeader report);
		/// <summary>
		/// Marks the report under the given task as approved, recording approverId as the approver.
		/// </summary>
		void ApproveReport(int taskId, int reportId, int approverId);

		/// <summary>
		/// Adds the user to the task's workers; RemoveUserFromGroup undoes it.
		/// </summary>
		void AssignUserToTask(int taskId, int userId);
		void RemoveUserFromGroup(int taskId, int userId);
		/// <summary>
		/// Links a requirement by id to the task; RemoveRequirement unlinks it.
		/// </summary>
		void AddRequirement(int taskId, int reqId);
		void RemoveRequirement(int taskId, int reqId);
	}
}
