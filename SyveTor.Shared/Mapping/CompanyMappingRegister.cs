/*
 * Registers Mapster rules for company types: list DTOs take the country name through the Country
 * navigation, and imported person rows fill an editable company from their company-prefixed
 * fields.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;

public class CompanyMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<Company, CompanyListDto>()
            .Map(dest => dest.CountryName, src => src.Country.Name);

        config.ForType<ImportPersonDto, EditCompanyDto>()
            .Map(dest => dest.Name, src => src.CompanyName)
            .Map(dest => dest.Address, src => src.CompanyAddress)
            .Map(dest => dest.City, src => src.CompanyCity)
            .Map(dest => dest.ZipCode, src => src.CompanyZipCode);
    }
}
