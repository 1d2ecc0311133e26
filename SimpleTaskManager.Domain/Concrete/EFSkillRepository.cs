/*
 * Queries, adds, edits and deletes skills, saving to the database right after each change through
 * this repository's own context.
 */
using SimpleTaskManager.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using SimpleTaskManager.Domain.Abstract;


namespace SimpleTaskManager.Domain.Concrete
{
    public class EFSkillRepository : ISkillRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Skill> Skills
        {
            get { return context.Skills; }
        }


        public void Add(Skill skill)
        {
            context.Skills.Add(skill);
            context.SaveChanges();
        }


        /// <summary>
        /// Marking the skill Modified attaches a detached skill and writes all its scalar fields;
        /// its SkillID must match an existing row.
        /// </summary>
        public void Edit(Skill skill)
        {
            context.Entry(skill).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }


        /// <summary>
        /// Single throws when no skill has this id, so nothing is removed or saved then.
        /// </summary>
        public void Delete(int id)
        {
            Skill deleted = context.Skills.Single(s => s.SkillID == id);
            context.Skills.Remove(deleted);
            context.SaveChanges();
        }

    }
}
