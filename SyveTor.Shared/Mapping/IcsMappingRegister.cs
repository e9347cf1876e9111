/*
 * Converts Ical.Net calendar events into editable event DTOs: Mapster maps dates, UID and status,
 * then AfterMapping fills comment, description and modification date under length limits.
 */
using Ical.Net.CalendarComponents;
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;

public class IcsMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // Start and end are read as UTC and shifted to the machine's local time zone; Attendees is
        // left unmapped.
        config.ForType<CalendarEvent, EditEventDto>()
            .Map(dest => dest.StartDate, src => src.DtStart.AsUtc.ToLocalTime())
            .Map(dest => dest.EndDate, src => src.DtEnd.AsUtc.ToLocalTime())
            .Map(dest => dest.ExtUid, src => src.Uid)
            .Map(dest => dest.Status, src => GetEventStatus(src))
            .Ignore(dest => dest.Attendees, src => src.Attendees)
            .AfterMapping(AfterMapping);

    }

    private static void AfterMapping(CalendarEvent calendarEvent, EditEventDto editEventDto)
    {
        editEventDto.Comment = MapToComment(calendarEvent.Description);
        editEventDto.Description = MapToDescription(calendarEvent.Summary);
        editEventDto.IcsModDate = calendarEvent.LastModified?.AsUtc.ToLocalTime();
    }

    /// <summary>
    /// A missing description becomes empty; a 600-character one is cut to its first 512 characters.
    /// </summary>
    private static string MapToComment(string? source)
    {
        if (source == null)
        {
            return "";
        }

        var length = Math.Min(source.Length, 512);

        return source[..length];
    }

    /// <summary>
    /// A missing summary becomes a new GUID string, whose 36 characters fit the 50-character cap.
    /// </summary>
    private static string MapToDescription(string? source)
    {
        if (source == null)
        {
            source = Guid.NewGuid().ToString();
        }

        var length = Math.Min(source.Length, 50);

        return source[..length];
    }

    /// <summary>
    /// The status text must equal "CANCELLED" exactly; inactive events also count as cancelled, and
    /// everything else is Created.
    /// </summary>
    private static EventStatus GetEventStatus(CalendarEvent src)
    {
        if (src.Status == "CANCELLED")
        {
            return EventStatus.Cancelled;
        }
        else if (!src.IsActive)
        {
            return EventStatus.Cancelled;
        }

        return EventStatus.Created;
    }
}
