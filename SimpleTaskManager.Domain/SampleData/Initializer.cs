/*
 * Detects whether any real user exists yet. Seeds the database with a placeholder user who leads
 * the main task of one internal project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.Domain.Concrete;

namespace SimpleTaskManager.Domain.SampleData
{
	public class Initializer
	{
		public static bool IsFirstRun(EFDbContext context)
		{
			// Returns true when no user has a login other than "baseUser", including when there
			// are no users at all.
			return !context.Users.Any(u => !u.Login.Equals("baseUser"));
		}

		public static void InitializeData(EFDbContext context)
		{
			DateTime now = DateTime.Now;

			User user = new User()
			{
				Login = "baseUser",
				Password = "baseUserStrongPassword",
				Address = "unknown",
				City = "unknown",
				Country = "unknown",
				CreationDate = DateTime.Now,
				DateOfBirth = new DateTime(2000, 1, 1),
				Email = "un@kno.wn",
				FirstName = "base",
				LastName = "user",
				PersonalIdentifier = "unknown",
				Position = "unknown",
				Role = UserRole.Worker,
				Status = StatusEnum.InActive,
				ZIP = "unknown"
			};

			Task main = new Task()
			{
				Name = "Internal project",
				EndDate = new DateTime(2050,1,1),
				StartDate = now,
				Leader = user,
				WorkingHoursEntries = new List<WorkingHoursEntry>(),
			};

			Project proj = new Project()
				{
					MainTask = main
				};

			// The task and user are not added separately but are reached through the project, so
			// this one Add and save stores all three.
			context.Projects.Add(proj);
			context.SaveChanges();
		}
	}
}
