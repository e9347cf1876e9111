/*
 * Makes both Name and IsoName unique for Country and seeds the table from Country.GetSeedData, so
 * seed rows must not repeat either value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class CountryConfiguration
    : IEntityTypeConfiguration<Country>
{
    public void Configure(EntityTypeBuilder<Country> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique();
        builder.HasIndex(p => p.IsoName).IsUnique();

        builder.HasData(Country.GetSeedData());
    }
}
