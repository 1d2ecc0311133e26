/*
 * Gives read-only query access to report headers and their file details, both drawn from the one
 * context this repository creates.
 */
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;
using System.Linq;

namespace SimpleTaskManager.Domain.Concrete
{
    public class EFReportRepository : IReportRepository
    {
        private EFDbContext context = new EFDbContext();
        public IQueryable<ReportHeader> ReportHeaders
        {
            get { return context.ReportHeaders; }
        }

        public IQueryable<ReportDetail> ReportDetails
        {
            get { return context.ReportDetails; }
        }
    }
}
