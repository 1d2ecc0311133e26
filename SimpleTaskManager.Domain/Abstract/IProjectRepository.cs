/*
 * Read-only queryable access to stored projects, with no write operations.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface IProjectRepository
	{
		IQueryable<Project> Projects { get; }
	}
}
