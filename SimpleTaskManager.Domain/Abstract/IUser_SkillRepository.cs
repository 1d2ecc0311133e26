/*
 * Queryable user-skill links that can be deleted by id or edited.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface IUser_SkillRepository
	{
		IQueryable<User_Skill> User_Skills { get; }
		void Delete(int id);
		void EditSkill(User_Skill skill);
	}
}
