/*
 * Mapping EditUserDto onto ApplicationUser skips AssignedLocations, leaving the target's value
 * unchanged.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

public class UserMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<EditUserDto, ApplicationUser>()
              .Ignore(p => p.AssignedLocations);
    }
}
