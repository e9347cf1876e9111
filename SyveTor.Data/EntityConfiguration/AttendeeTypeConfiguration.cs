/*
 * Makes AttendeeType names unique, so inserting a second type with an existing name fails in the
 * database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class AttendeeTypeConfiguration
    : IEntityTypeConfiguration<AttendeeType>
{
    public void Configure(EntityTypeBuilder<AttendeeType> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique();
    }
}
