/*
 * Registers Mapster rules for event list rows and for copying edit DTOs, flattening contact person
 * names and falling back to empty strings when the attendee type or location is missing.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;

public class EventMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<Event, EventListDto>()
            .Map(dest => dest.ContactPersonLastName, src => src.ContactPerson.LastName)
            .Map(dest => dest.ContactPersonFirstName, src => src.ContactPerson.FirstName)
            .MapToTargetWith((src, dest) => MapEvent(src, dest));

        // Copying an EditEventDto onto another leaves Attendees unmapped.
        config.ForType<EditEventDto, EditEventDto>()
            .Ignore(p => p.Attendees);
    }

    private EventListDto MapEvent(Event e, EventListDto dest)
    {
        dest.AttendeeTypeName = e.AttendeeType?.Name ?? "";
        dest.LocationName = e.Location?.Name ?? "";

        return dest;
    }
}
