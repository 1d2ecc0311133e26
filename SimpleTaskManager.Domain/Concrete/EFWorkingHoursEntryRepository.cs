/*
 * Queries, adds, edits and deletes working-hours entries, saving each change at once through a
 * context owned by this repository.
 */
using SimpleTaskManager.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Abstract;

namespace SimpleTaskManager.Domain.Concrete
{
    public class EFWorkingHoursEntryRepository : IWorkingHoursEntryRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<WorkingHoursEntry> WorkingHoursEntries
        {
            get { return context.WorkingHoursEntries; }
        }

        public void Add(WorkingHoursEntry hours)
        {
            context.WorkingHoursEntries.Add(hours);
            context.SaveChanges();
        }

        public void Delete(int id)
        {
            // Single throws when no entry has the id, before anything is removed.
            WorkingHoursEntry deleted = context.WorkingHoursEntries.Single(h => h.WorkingHoursEntryID == id);
            context.WorkingHoursEntries.Remove(deleted);
            context.SaveChanges();
        }

        public void Edit(WorkingHoursEntry hours)
        {
            // Marking the entry Modified attaches a detached entry and writes all its scalar
            // properties.
            context.Entry(hours).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }
    }
}
