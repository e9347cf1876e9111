using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;

public class PersonMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<ImportPersonDto, PersonEditDto>();
        // A present person is shown at the location of the last booking.
        config.ForType<Person, PresenceDto>().Map(d => d.LocationId, s => s.LastBookingLocationId ?? 0);
    }
}
