/*
 * Read-only queryable access to report headers and their detail rows.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface IReportRepository
	{
		IQueryable<ReportHeader> ReportHeaders { get; }
		IQueryable<ReportDetail> ReportDetails { get; }
	}
}
