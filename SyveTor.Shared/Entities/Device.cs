/*
 * Configures a device with its name, role, access token, welcome texts, languages, location,
 * optional default attendee type, booking texts, badge printer settings and timeouts. The
 * constructor gives each new device a random token.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.RegularExpressions;

namespace SyveTor.Shared.Entities;

public class Device : Entity
{
    public Device()
    {
        // The Base64 form of the 16 GUID bytes is 24 characters ending in "==". Stripping '/', '+'
        // and '=' leaves at most 22 characters, which fits within the 32-character MaxLength and
        // contains none of those three characters.
        Token = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
    }

    [Required]
    [StringLength(30, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string Name { get; set; }

    public DeviceRole Role { get; set; }

    [MaxLength(32)]
    public string Token { get; set; }

    [MaxLength(250)]
    public string? WelcomeTitle { get; set; }

    [MaxLength(1000)]
    public string? WelcomeSubtitles { get; set; }

    public List<Language> Languages { get; set; } = new();

    public bool? UseSelfRegistration { get; set; }

    /// <summary>
    /// Location and AttendeeType are NotMapped, so only their id columns are persisted.
    /// </summary>
    [NotMapped] [ForeignKey(nameof(LocationId))]
    public Location? Location { get; set; }

    [Required]
    public int LocationId { get; set; }

    [NotMapped] [ForeignKey(nameof(AttendeeTypeId))]
    public AttendeeType? AttendeeType { get; set; }

    public int? AttendeeTypeId { get; set; }

    [MaxLength(1000)]
    public string? AfterInBookingText { get; set; }

    [MaxLength(1000)]
    public string? AfterOutBookingText { get; set; }

    public int BadgePrinterId { get; set; }

    public bool EnableBadgePrinting { get; set; }

    public bool EnableTimeout { get; set; } = true;

    [Range(0, int.MaxValue)]
    [DefaultValue(60)]
    public int TimeoutInSeconds { get; set; } = 60;

    [Range(0, int.MaxValue)]
    [DefaultValue(10)]
    public int DocumentTimeoutInSeconds { get; set; } = 10;
}
