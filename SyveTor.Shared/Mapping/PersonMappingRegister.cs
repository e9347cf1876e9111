/*
 * Registers a Mapster rule mapping imported person rows to person edit DTOs by matching member
 * names.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;

public class PersonMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<ImportPersonDto, PersonEditDto>();
    }
}
