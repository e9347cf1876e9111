/*
 * Links each ActivityEntry to a Client without a database cascade on delete, and indexes entries
 * by DateTime (not unique) for time-based lookups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class ActivityEntryConfiguration
    : IEntityTypeConfiguration<ActivityEntry>
{
    public void Configure(EntityTypeBuilder<ActivityEntry> builder)
    {
        // Prevent orphaned activity entries when a Client is deleted
        builder.HasOne<Client>(p => p.Client).WithMany().OnDelete(DeleteBehavior.NoAction);

        builder.HasIndex(p => p.DateTime);
    }
}
