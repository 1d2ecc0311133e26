using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.WebUI.Models
{
    /// <summary>
    /// A person who shares a task with the signed-in user, or leads one; null for a task without a leader.
    /// </summary>
    public class RelatedUsersModel
    {
        public RelatedUsersModel(User user)
        {
            User = user;
        }

        public User User { get; private set; }
    }
}
