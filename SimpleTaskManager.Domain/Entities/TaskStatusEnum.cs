/*
 * Named states for a task, such as New, InProgress, Finished and LeaderNeeded.
 */
namespace SimpleTaskManager.Domain.Entities
{
	public enum TaskStatusEnum
	{
		New,
		Rejected,
		Pending,
		InProgress,
		Failed,
		Finished,
		LeaderNeeded
	}

}
