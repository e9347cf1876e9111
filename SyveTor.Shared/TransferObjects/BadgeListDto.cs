/*
 * Flat badge row for lists, filled either by the copy constructor, which takes only the badge's
 * own fields, or by the Mapster register, which also reads the attendee.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class BadgeListDto : BaseDto
{
    public DateTime? CreatedAt { get; set; }
    public string BadgeNumber { get; set; }
    public string ExternalBadgeRef { get; set; }
    public string ExternalPersonRef { get; set; }
    public string PersonName { get; set; }
    public int? PersonId { get; set; }
    public int? EventId { get; set; }
    public string EventDescription { get; set; }
    public bool IsActive { get; set; }
    public bool IsReusable { get; set; }
    public bool IsBlocked { get; set; }
    public int? LocationId { get; set; }

    public BadgeListDto() { }
    public BadgeListDto(Badge value) => CopyTo(value, this);

    /// <summary>
    /// Event, location and attendee fields stay null unless the mapping register fills them.
    /// </summary>
    public static void CopyTo(Badge source, BadgeListDto target)
    {
        target.Id = source.Id;
        target.BadgeNumber = source.BadgeNumber;
        target.CreatedAt = source.CreatedAt;
        target.IsActive = source.IsActive;
        target.IsBlocked = source.IsBlocked;
        target.IsReusable = source.IsReusable;
        // PersonId and PersonName come only from the badge and its Person, so a badge tied to a
        // person solely through an attendee gets nulls here, unlike the register's fallback.
        target.PersonId = source.PersonId;
        target.PersonName = source.Person?.FullName;
        target.ExternalBadgeRef = source.ExternalBadgeRef;
        target.ExternalPersonRef = source.ExternalPersonRef;
    }
}
