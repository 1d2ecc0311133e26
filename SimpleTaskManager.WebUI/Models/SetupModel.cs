/*
 * Form model for the admin password at setup. Both the password and its repetition are required
 * and shown as masked inputs.
 */
using System.ComponentModel.DataAnnotations;

namespace SimpleTaskManager.WebUI.Models
{
    public class SetupModel
    {
        [Required(ErrorMessage = "Please enter a password")]
        [DataType(DataType.Password)]
        [Display(Name = "Admin password")]
        public string AdminPass { get; set; }

        [Required(ErrorMessage = "Please repeat the password")]
        [DataType(DataType.Password)]
        [Display(Name = "Repeat the password")]
        public string AdminPassRep { get; set; }
    }
}
