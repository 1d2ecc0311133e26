/*
 * Form model for changing a user's password. UserId names the account, and each of the three
 * password fields is required and rendered as a masked input with its label. An empty field fails
 * validation with its own message.
 */
using System.ComponentModel.DataAnnotations;

namespace SimpleTaskManager.WebUI.Models
{
    public class ChangePasswordModel
    {
        public int UserId { get; set; }

        [Required(ErrorMessage = "Please enter the old password")]
        [DataType(DataType.Password)]
        [Display(Name = "Old password")]
        public string OldPassword { get; set; }

        [Required(ErrorMessage = "Please enter a new password")]
        [DataType(DataType.Password)]
        [Display(Name = "New password")]
        public string NewPassword { get; set; }

        [Required(ErrorMessage = "Please confirm the new password")]
        [DataType(DataType.Password)]
        [Display(Name = "Confirm the new password")]
        public string ConfirmPassword { get; set; }
    }
}
