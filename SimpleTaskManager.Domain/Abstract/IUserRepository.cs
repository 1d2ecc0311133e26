/*
 * User storage that queries, creates, edits and deletes users, changes passwords, and attaches
 * skills to a user.
 */
using System.Linq;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.Domain.Abstract
{
	public interface IUserRepository
	{
		IQueryable<User> Users { get; }
		/// <summary>
		/// The hasher is passed in with each call rather than held by the repository.
		/// </summary>
		void CreateUser(User user, IPasswordEncrypter encrypter);
		void DeleteUser(int id);
		void EditUser(User user);
		void ChangeUserPassword(User user, string password, IPasswordEncrypter encrypter);

		void AddSkill(int userId, User_Skill skill);
	}
}
