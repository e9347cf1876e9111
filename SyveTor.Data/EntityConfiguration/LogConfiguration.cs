/*
 * Maps LogEntry so its Timestamp column uses the SQL datetime type instead of the provider's
 * default date-time type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class LogConfiguration
    : IEntityTypeConfiguration<LogEntry>
{
    public void Configure(EntityTypeBuilder<LogEntry> builder)
    {
        builder.Property(p => p.Timestamp).HasColumnType("datetime");
    }
}
