/*
 * Exposes the Projects table as a query over a context owned by this repository, with no write
 * operations.
 */
using SimpleTaskManager.Domain.Entities;
using System.Linq;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Abstract;

namespace SimpleTaskManager.Domain.Concrete
{
    public class EFProjectRepository : IProjectRepository
    {
        private EFDbContext context = new EFDbContext();
        public IQueryable<Project> Projects
        {
            get { return context.Projects; }
        }
    }
}
