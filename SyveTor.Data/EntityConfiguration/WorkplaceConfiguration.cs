/*
 * Links each workplace to a default badge printer and a default report printer, and many
 * workplaces may share each one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;
#pragma warning disable CS1591

namespace SyveTor.Data.EntityConfiguration;

internal sealed class WorkplaceConfiguration : IEntityTypeConfiguration<Workplace>
{
    public void Configure(EntityTypeBuilder<Workplace> builder)
    {
        builder.HasOne(w => w.DefaultBadgePrinter).WithMany();
        builder.HasOne(w => w.DefaultReportPrinter).WithMany();
    }
}
