/*
 * Links one user to one skill with a rating, and optionally records the user who approved it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimpleTaskManager.Domain.Entities
{
	public class User_Skill
	{
		public int User_SkillID { get; set; }

		[Display(Name="User")]
		public int UserId { get; set; }
		[ForeignKey("UserId")]
		public virtual User User { get; set; }

		[Display(Name="Skill")]
		public int SkillId { get; set; }
		[ForeignKey("SkillId")]
		public virtual Skill Skill { get; set; }

		/// <summary>
		/// Validation accepts ratings from 0 through 5 inclusive.
		/// </summary>
		[Range(0,5)]
		public int Rating { get; set; }

		/// <summary>
		/// Nullable, so a skill link can be stored before anyone approves it.
		/// </summary>
		[Display(Name="Approved by")]
		public int? ApprovedById { get; set; }
		[ForeignKey("ApprovedById")]
		public virtual User ApprovedBy { get; set; }
	}
}
