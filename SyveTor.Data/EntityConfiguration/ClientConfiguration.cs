/*
 * Gives each Client a collection of Locations with no back-navigation, and seeds the Client table
 * with the rows from Client.GetSeedData.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class ClientConfiguration
    : IEntityTypeConfiguration<Client>
{
    public void Configure(EntityTypeBuilder<Client> builder)
    {
        builder.HasMany<Location>(p => p.Locations)
               .WithOne();

        builder.HasData(Client.GetSeedData());
    }
}
