/*
 * Model for a password-change form whose DataAnnotations attributes make all three fields
 * required, give the new password a strength pattern and require the confirmation to match the new
 * password exactly.
 */
using System.ComponentModel.DataAnnotations;

namespace jalleNor
{
    public class PasswordChange
    {
        [Required(ErrorMessage = "Give Old PASSWORD"),
        DataType(DataType.Password),
        Display(Name = "Current PASSWORD")]
        public string OldPassword { get; set; }

        /// <summary>
        /// The pattern needs at least 10 characters with a lower-case, an upper-case, a number and
        /// a special character among them.
        /// </summary>
        [Required(ErrorMessage = "Give New PASSWORD"),
        DataType(DataType.Password),
        Display(Name = "New PASSWORD"),
        RegularExpression(@"(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[^a-zA-Z0-9]).{10,}", 
        ErrorMessage = "PASSWORD must be minimum 10 characters. The password must at least contain: one lower-case character, one upper-case chacter, one number, and a special character (ie. +-?=@)")]
        public string NewPassword { get; set; }

        /// <summary>
        /// Compare finds the other property by the string "NewPassword", so renaming that property
        /// without changing this string breaks the match check.
        /// </summary>
        [Required(ErrorMessage = "Give Confirm PASSWORD"),
        DataType(DataType.Password),
        Display(Name = "Confirm PASSWORD"),
        Compare("NewPassword", ErrorMessage = "Mismatch with new PASSWORD")]
        public string ConfirmPasswordSuccess { get; set; }


    }
}
