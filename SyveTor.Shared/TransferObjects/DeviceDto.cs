/*
 * Runtime settings of a terminal device: display texts, role, languages, timeouts, session token
 * and status, location, badge printing and a default attendee type. DeviceProcessItem reads
 * EnableTimeout and AttendeeTypeId from it.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class DeviceDto() : BaseDto
{
    public string? Name { get; set; }
    public string? WelcomeTitle { get; set; }
    public string? WelcomeSubtitles { get; set; }
    public string? AfterInBookingText { get; set; }
    public string? AfterOutBookingText { get; set; }
    public DeviceRole Role { get; set; }
    public IReadOnlyCollection<Language> Languages { get; set; } = [];
    /// <summary>
    /// Timeouts default to enabled, 60 seconds, and 10 seconds for documents.
    /// </summary>
    public bool EnableTimeout { get; set; } = true;
    public int TimeoutInSeconds { get; set; } = 60;
    public int DocumentTimeoutInSeconds { get; set; } = 10;
    public string? Token { get; set; }
    public DeviceStatus DeviceStatus { get; set; }
    public DateTime? SessionStart { get; set; }
    public bool? UseSelfRegistration { get; set; }
    public Location? Location { get; set; }
    public int LocationId { get; set; }
    public int BadgePrinterId { get; set; }
    public bool EnableBadgePrinting { get; set; }
    /// <summary>
    /// Defaults to 0 rather than null; DeviceProcessItem also maps a null value to 0.
    /// </summary>
    public int? AttendeeTypeId { get; set; } = 0;
}
