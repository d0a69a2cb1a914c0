/*
 * Admin login input. Both fields are required, and Password renders as a password field.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace ElbeVel.Web.Views.AdminLogin
{
    public class LoginModel
    {
        [Required]
        public string Email { get; set; }
        [Required, DataType(DataType.Password)]
        public string Password { get; set; }
    }
}
