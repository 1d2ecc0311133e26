/*
 * A named skill; users are tied to it through User_Skill link rows rather than directly.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SimpleTaskManager.Domain.Entities
{
    public class Skill
    {
        public int SkillID { get; set; }
        public string Name { get; set; }
        public virtual ICollection<User_Skill> User_Skills { get; set; }
    }
}
