using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects.Wesual;

namespace SyveTor.Shared.Mapping;

public class WesualMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // The welcome screen names an event by its description and shows the contact person's name.
        config.ForType<Event, WesualEvent>()
            .Map(dest => dest.Name, src => src.Description)
            .Map(dest => dest.Contact.Name, src => src.ContactPerson.FirstName + " " + src.ContactPerson.LastName)
            .Map(dest => dest.Participants, src => src.Attendees);

        // A participant is the attendee's person with the name of the person's company.
        config.ForType<Attendee, WesualParticipant>()
            .Map(dest => dest.Name, src => src.Person.FirstName + " " + src.Person.LastName)
            .Map(dest => dest.Company.Name, src => src.Person.Company.Name);
    }
}
