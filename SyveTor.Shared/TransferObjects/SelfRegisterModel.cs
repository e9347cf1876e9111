/*
 * Self-registration form data. Only the last name is required, at 2 to 100 characters. First name,
 * company, email and phone are optional, with length and format validation.
 */
using System.ComponentModel.DataAnnotations;
namespace SyveTor.Shared.TransferObjects;

public sealed class SelfRegisterModel() : BaseDto
{
    [MaxLength(100)]
    public string? FirstName { get; set; }


    [Required]
    [StringLength(100, MinimumLength = 2)]
    public string? LastName { get; set; }

    [MaxLength(50)]
    public string? CompanyName { get; set; }

    private string? _email;

    [MaxLength(100)]
    [EmailAddress]
    public string? EmailAddress
    {
        get => _email;
        // Blank or whitespace-only input is stored as null, and other input is trimmed, so the
        // getter never returns surrounding spaces.
        set => _email = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private string? _phone;

    [MaxLength(25)]
    [Phone]
    public string? PhoneNumber
    {
        get => _phone;
        // Same normalisation as the email: " 0123 " is stored as "0123", and "   " as null.
        set => _phone = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
