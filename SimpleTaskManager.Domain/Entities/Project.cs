/*
 * Wraps a top-level task; CreateSubTask creates one for each root task.
 */
using System.Linq.Expressions;

namespace SimpleTaskManager.Domain.Entities
{
    public class Project
    {
        public int ProjectID { get; set; }

        public virtual Task MainTask { get; set; }

    }

}
