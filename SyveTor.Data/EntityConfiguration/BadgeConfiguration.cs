/*
 * Links each Badge to a PrintLayout and one-to-one to a Person. Deleting a PrintLayout takes no
 * database action, while deleting a Person also deletes its badge.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class BadgeConfiguration
    : IEntityTypeConfiguration<Badge>
{
    public void Configure(EntityTypeBuilder<Badge> builder)
    {
        builder.HasOne<PrintLayout>(p => p.PrintLayout)
            .WithMany()
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Person>(p => p.Person)
            .WithOne()
            .OnDelete(DeleteBehavior.Cascade);
    }
}
