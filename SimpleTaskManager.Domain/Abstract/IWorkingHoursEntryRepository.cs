/*
 * Stores working-hours entries and lets callers query, add, edit them, or delete one by id.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface IWorkingHoursEntryRepository
	{
		IQueryable<WorkingHoursEntry> WorkingHoursEntries { get; }

		void Add(WorkingHoursEntry hours);
		void Delete(int id);
		void Edit(WorkingHoursEntry hours);
	}
}
