/*
 * Defines the user entity, together with the enums for its role and employment status. Login and
 * personal fields carry validation and display attributes that drive form input. Navigation
 * collections link the user to skills, tasks, working hours and reports. Each enum property is
 * paired with an int property that reads and writes the same value, so either one can be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
	/// <summary>
	/// Underlying values are Worker 0, Manager 1 and SuperUser 2, and RoleRep stores these numbers.
	/// </summary>
	public enum UserRole
	{
		Worker,
		Manager,
		SuperUser
	};

	/// <summary>
	/// Underlying values are OnALeave 0, Hired 1 and InActive 2, read and written through
	/// StatusRep.
	/// </summary>
	public enum StatusEnum
	{
		OnALeave,
		Hired,
		InActive
	}

	public class User
	{
		public int UserID { get; set; }

		/// <summary>
		/// Validation accepts logins of 2 to 20 characters, so "baseUser" (8 characters) passes.
		/// </summary>
		[StringLength(20, MinimumLength=2)]
		[Display(Name="Login")]
		[Required(ErrorMessage = "Please enter a user login")]
		public string Login { get; set; }
		[Display(Name = "Password")]
		[Required(ErrorMessage = "Please enter a password")]
		[DataType(DataType.Password)]
		public string Password { get; set; }
		/// <summary>
		/// Casts Role to and from int with no range check, so setting 3 yields a UserRole with no
		/// named member.
		/// </summary>
		public int RoleRep { get { return (int)Role; } set { Role = (UserRole)value; } }
		public UserRole Role { get; set; }

		/// <summary>
		/// User_Skill refers to User twice. InverseProperty pairs this collection with
		/// User_Skill.User and ApprovedSkills with ApprovedBy, because otherwise the two links
		/// could not be told apart.
		/// </summary>
		[InverseProperty("User")]
		public virtual ICollection<User_Skill> User_Skills { get; set; }
		[InverseProperty("ApprovedBy")]
		public virtual ICollection<User_Skill> ApprovedSkills { get; set; }
		[InverseProperty("Leader")]
		public virtual ICollection<Task> LeaderOf { get; set; }
		public virtual ICollection<Task> Tasks { get; set; }

		[Display(Name = "First name")]
		[Required(ErrorMessage = "Please enter a name")]
		public  string FirstName { get; set; }

		[Required(ErrorMessage = "Please enter a last name")]
		[Display(Name ="Last name")]
		public string LastName { get; set; }

		[Required(ErrorMessage = "Please enter an address")]
		[Display(Name = "Address")]
		public string Address { get; set; }
		[Display(Name = "City")]
		[Required(ErrorMessage = "Please enter a city")]
		public string City { get; set; }

		[Display(Name = "Country")]
		[Required(ErrorMessage = "Please enter a country")]
		public string Country { get; set;}

		[Display(Name="ZIP code")]
		[Required(ErrorMessage = "Please enter a zip code")]
		public string ZIP { get; set; }

		[Required(ErrorMessage = "Please enter an e-mail address")]
		[RegularExpression("[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,}", ErrorMessage = "Enter a valid e-mail address")]
		[Display(Name="E-mail")]
		public string Email { get; set; }

		[Display(Name="Phone")]
		public string Phone { get; set; }
		[Display(Name="Position in the company")]
		[Required(ErrorMessage = "Please enter a position")]
		public string Position { get; set; }

		[Required(ErrorMessage = "Please enter a personal id")]
		[Display(Name="Personal identifiter")]
		public  string PersonalIdentifier { get; set; }

		/// <summary>
		/// Shown and edited as year-month-day, so 1 January 2000 appears as 2000-01-01.
		/// </summary>
		[Required(ErrorMessage = "Please enter a date of birth")]
		[DataType(DataType.Date)]
		[Display(Name="Date of birth")]
		[DisplayFormat(DataFormatString="{0:yyyy-MM-dd}", ApplyFormatInEditMode=true)]
		public DateTime DateOfBirth { get; set; }

		[DataType(DataType.Date)]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		[Display(Name = "With us since")]
		public DateTime CreationDate { get; set; }

		/// <summary>
		/// Same unchecked int mapping as RoleRep, applied to Status.
		/// </summary>
		public int StatusRep { get { return (int)Status; } set { Status = (StatusEnum)value; } }
		public StatusEnum Status { get; set; }

		public virtual ICollection<WorkingHoursEntry> WorkingHoursEntries { get; set; }
		public virtual ICollection<ReportHeader> CreatedReports { get; set; }
		public virtual ICollection<ReportHeader> ApprovedReports { get; set; }
	}
}
