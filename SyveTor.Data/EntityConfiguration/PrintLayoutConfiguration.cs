/*
 * Indexes print layouts so that names and file names must be unique, while the type index allows
 * repeats for lookups by type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;
#pragma warning disable CS1591

namespace SyveTor.Data.EntityConfiguration;

internal sealed class PrintLayoutConfiguration : IEntityTypeConfiguration<PrintLayout>
{
    public void Configure(EntityTypeBuilder<PrintLayout> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique(true);
        builder.HasIndex(p => p.FileName).IsUnique();
        builder.HasIndex(p => p.Type);
    }
}
