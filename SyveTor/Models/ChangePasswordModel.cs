/*
 * Form model for a password change, where only the new password is required and the user it
 * applies to is carried along.
 */
using SyveTor.Shared.TransferObjects;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Models;

public class ChangePasswordModel
{
    [Required(ErrorMessage = "Das Passwort darf nicht leer sein.")]
    public string NewPassword { get; set; } = string.Empty;

    public string OldPassword { get; set; } = string.Empty;

    public UserDto User { get; set; } = new();
}
