/*
 * Gives UseSelfRegistration a database default of true and links each Device to a Location whose
 * deletion takes no database action.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class DeviceConfiguration
    : IEntityTypeConfiguration<Device>
{
    public void Configure(EntityTypeBuilder<Device> builder)
    {
        builder.Property(p => p.UseSelfRegistration).HasDefaultValue(true);

        builder.HasOne<Location>(p => p.Location)
            .WithMany()
            .OnDelete(DeleteBehavior.NoAction);
    }
}
