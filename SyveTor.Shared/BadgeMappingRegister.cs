/*
 * Configures Mapster's Badge-to-BadgeListDto mapping so that person, event and location fields are
 * filled from the badge itself or, failing that, from its attendee.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

public class BadgeMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<Badge, BadgeListDto>()
              .Map(dest => dest.PersonName, src => GetPersonName(src))
              .Map(dest => dest.EventDescription, src => GetEventDescription(src))
              .Map(dest => dest.LocationId, src => GetLocationId(src))
              .Map(dest => dest.EventId, src => GetEventId(src))
              .Map(dest => dest.PersonId, src => GetPersonId(src));
    }

    /// <summary>
    /// The badge's own PersonId wins; the attendee's is used only when it is null, and the result
    /// is null when both are missing.
    /// </summary>
    private static int? GetPersonId(Badge src) => src.PersonId ?? src.Attendee?.PersonId;
    private static string GetPersonName(Badge src) => src.Person?.FullName ?? src.Attendee?.FullName;
    private static string GetEventDescription(Badge src) => src.Attendee?.Event?.Description;
    private static int? GetLocationId(Badge src) => src.Attendee?.Event?.LocationId;
    private static int? GetEventId(Badge src) => src.Attendee?.EventId;
}
