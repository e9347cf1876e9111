/*
 * Links each Location to a default Printer, indexes the default flag per client, makes names
 * unique within a client, and seeds rows from Location.GetSeedData.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class LocationConfiguration
    : IEntityTypeConfiguration<Location>
{
    public void Configure(EntityTypeBuilder<Location> builder)
    {
        builder.HasOne<Printer>(p => p.DefaultPrinter)
            .WithMany();

        builder.HasIndex(p => new { p.IsDefault, p.ClientId });
        // Two different clients may each have a location with the same name.
        builder.HasIndex(p => new { p.Name, p.ClientId }).IsUnique();

        builder.HasData(Location.GetSeedData());
    }
}
