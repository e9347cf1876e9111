/*
 * Makes Access names and RefNo values each unique, and links each Access to a Location without
 * naming an inverse navigation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class AccessConfiguration
    : IEntityTypeConfiguration<Access>
{
    public void Configure(EntityTypeBuilder<Access> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique();
        builder.HasIndex(p => p.RefNo).IsUnique();

        builder.HasOne<Location>(p => p.Location);
    }
}
