/*
 * Queryable skill storage with add, edit, and delete-by-id operations.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface ISkillRepository
	{
		IQueryable<Skill> Skills { get; }

		void Add(Skill skill);
		void Edit(Skill skill);
		void Delete(int id);
	}
}
