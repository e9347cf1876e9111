/*
 * Form model for registering a user. The password must be 4 to 100 characters long and must match
 * its confirmation. Its errors are written to Error.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Models;

public class RegisterModel
{
    public const int MIN_PWD_LEN = 4;
    public const bool PWD_NEEDS_DIGIT = false;
    public const bool PWD_NEEDS_UPPER = false;
    public const bool PWD_NEEDS_SPECIAL = false;

    [Required(ErrorMessage = "Der Benutzername darf nicht leer sein.")]
    public string Username { get; set; } = string.Empty;

    [Required(ErrorMessage = "Das Passwort darf nicht leer sein.")]
    [StringLength(100, MinimumLength = MIN_PWD_LEN)]
    [DataType(DataType.Password)]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Compared by property name, so renaming Password requires updating this string.
    /// </summary>
    [Compare("Password", ErrorMessage = "Die Passwörter stimmen nicht überein.")]
    public string PasswordConfirm { get; set; } = string.Empty;

    public string Error { get; set; } = string.Empty;
}
