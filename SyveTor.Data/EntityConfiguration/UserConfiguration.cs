using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;
#pragma warning disable CS1591

namespace SyveTor.Data.EntityConfiguration;

internal sealed class UserConfiguration : IEntityTypeConfiguration<ApplicationUser>
{
    public void Configure(EntityTypeBuilder<ApplicationUser> builder)
    {
        // WithMany lets several users share the same current location; Restrict blocks deleting
        // a location still referenced.
        builder.HasOne(p => p.CurrentLocation)
            .WithMany()
            .OnDelete(DeleteBehavior.Restrict);

        // Assigned locations use a many-to-many join table created by convention.
        builder.HasMany(p => p.AssignedLocations)
            .WithMany(p => p.AssignedUsers);
    }
}
