/*
 * Indexes Job by Status and by Type separately, neither unique, to speed filtering on either
 * column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class JobConfiguration
    : IEntityTypeConfiguration<Job>
{
    public void Configure(EntityTypeBuilder<Job> builder)
    {
        builder.HasIndex(p => p.Status);
        builder.HasIndex(p => p.Type);
    }
}
