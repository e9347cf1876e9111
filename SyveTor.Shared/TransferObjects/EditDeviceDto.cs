/*
 * Edit form model for a device with validation rules. The name must be 2 to 30 characters, the
 * welcome title up to 250 and subtitles and booking texts up to 1000. Timeouts must not be
 * negative and a location is required. Unlike DeviceDto, it holds ListLanguageDto entries and a
 * plain bool for self-registration.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;
using System.ComponentModel;

namespace SyveTor.Shared.TransferObjects;

public class EditDeviceDto() : BaseDto
{
    [Required]
    [StringLength(30,
        MinimumLength = 2,
        ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string Name { get; set; } = "";

    public DeviceRole Role { get; set; }

    [MaxLength(250)]
    public string? WelcomeTitle { get; set; }

    [MaxLength(1000)]
    public string? WelcomeSubtitles { get; set; }

    public bool UseSelfRegistration { get; set; }

    public ICollection<ListLanguageDto> Languages { get; set; } = [];
    public bool EnableTimeout { get; set; } = true;

    /// <summary>
    /// 0 passes validation for both timeouts.
    /// </summary>
    [Range(0, int.MaxValue)]
    [DefaultValue(60)]
    public int TimeoutInSeconds { get; set; } = 60;

    [Range(0, int.MaxValue)]
    [DefaultValue(10)]
    public int DocumentTimeoutInSeconds { get; set; } = 10;
    /// <summary>
    /// A range starting at 1 rejects the default 0, so a device without a selected location fails
    /// validation.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "Der Standort darf nicht leer sein.")]
    public int LocationId { get; set; }

    [Display(Name = "Anmeldungstext")]
    [MaxLength(1000)]
    public string? AfterInBookingText { get; set; }

    [Display(Name = "Abmeldungstext")]
    [MaxLength(1000)]
    public string? AfterOutBookingText { get; set; }

    public int BadgePrinterId { get; set; }
    public bool EnableBadgePrinting { get; set; }
    public int? AttendeeTypeId { get; set; }
}
