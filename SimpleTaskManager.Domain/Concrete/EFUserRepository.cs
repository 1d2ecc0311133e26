/*
 * Manages user accounts: creation with a hashed password and default task membership, edits,
 * password changes, skill links, and a soft delete that keeps the user row. Each method saves
 * immediately through this repository's own context.
 */
using System;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.Domain.Abstract;
using System.Collections.Generic;
using System.Linq;
namespace SimpleTaskManager.Domain.Concrete
{
    public class EFUserRepository : IUserRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<User> Users
        {
            get { return context.Users; }
        }



        public void DeleteUser(int id)
        {
            User deleted = context.Users.Single(u => u.UserID == id);

            // Only unfinished tasks lose their leader and move to LeaderNeeded; finished tasks
            // keep this user as leader. ToList copies the matches so the collections can change
            // inside the loop.
            foreach (Task t in deleted.LeaderOf.Where(t => t.Status != TaskStatusEnum.Finished).ToList())
            {
                t.RemoveLeader();
            }

            foreach (Task t in deleted.Tasks.ToList())
            {
                t.Group.Remove(deleted);
            }



            // Soft delete: the row stays and is only marked InActive.
            deleted.Status = StatusEnum.InActive;
            context.Entry<User>(deleted).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }


        public void EditUser(User user)
        {
            context.Entry(user).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }


        public void CreateUser(User user, IPasswordEncrypter encrypter)
        {
            user.CreationDate = DateTime.Now;
            user.Tasks = new List<Task>();

            // Every new user joins the task named Internal Project; Single throws if no task or
            // more than one has that name, and nothing is saved.
            user.Tasks.Add(context.Tasks.Single(t => t.Name == "Internal Project"));

            user.Password = encrypter.HashPassword(user.Password);

            context.Users.Add(user);
            context.SaveChanges();
            
            


        }


        public void ChangeUserPassword(User user, string password, IPasswordEncrypter encrypter)
        {
            user.Password = encrypter.HashPassword(password);
            context.Entry<User>(user).State = System.Data.Entity.EntityState.Modified;
            context.SaveChanges();
        }


        public void AddSkill(int userId, User_Skill skill)
        {
            User user = context.Users.Single(u => u.UserID == userId);

            // A skill the user already has is ignored without error, matched by SkillId.
            if (!user.User_Skills.Any(s => s.SkillId == skill.SkillId))
                user.User_Skills.Add(skill);

            context.SaveChanges();
        }
    }


}
