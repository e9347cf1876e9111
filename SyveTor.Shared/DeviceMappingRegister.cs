/*
 * Configures Mapster so a device's Languages list is merged in place by Id rather than replaced,
 * from either entity or DTO lists; MappingHelpers holds the generic entity version.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

public class DeviceMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<Device, EditDeviceDto>()
              .Map(dest => dest.Languages, src => src.Languages);

        config.ForType<EditDeviceDto, Device>()
              .Map(dest => dest.Languages, src => src.Languages);

        config.ForType<List<Language>, List<Language>>()
              .MapToTargetWith((src, dest) => MappingHelpers.MapEntityLists(src, dest));

        config.ForType<ICollection<ListLanguageDto>, List<Language>>()
              .MapToTargetWith((src, dest) => MapLanguages(src, dest));
    }

    private List<Language> MapLanguages(IEnumerable<ListLanguageDto> src, List<Language> dest)
    {
        // Drops languages whose Id is absent from src, then appends projected copies of the new
        // DTOs; e.g. dest {1,2} and src {2,3} yield {2,3}, with 2 kept as the existing instance.
        dest.RemoveAll(x => src.All(p => p.Id != x.Id));
        dest.AddRange(src.Where(x => dest.All(p => p.Id != x.Id)).AsQueryable().ProjectToType<Language>());
        return dest;
    }
}

public static class MappingHelpers
{
    public static List<T> MapEntityLists<T>(IReadOnlyCollection<T> src, List<T> dest) where T : Entity
    {
        dest.RemoveAll(x => src.All(p => p.Id != x.Id));
        dest.AddRange(src.Where(x => dest.All(p => p.Id != x.Id)));
        return dest;
    }
}
