/*
 * Queries, edits and deletes the links between users and skills, saving each change at once
 * through this repository's own context. Delete throws from Single when the id matches no link,
 * and EditSkill writes every scalar field of the passed link.
 */
using SimpleTaskManager.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Abstract;

namespace SimpleTaskManager.Domain.Concrete
{
    public class EFUser_SkillRepository : IUser_SkillRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<User_Skill> User_Skills
        {
            get { return context.User_Skills; }
        }

        public void Delete(int id)
        {
            User_Skill deleted = context.User_Skills.Single(us => us.User_SkillID == id);
            context.User_Skills.Remove(deleted);
            context.SaveChanges();
        }

        public void EditSkill(User_Skill skill)
        {
            context.Entry(skill).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }
    }
}
