/*
 * Adds no rules for EventAccessPlan, leaving its mapping to EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class EventAccessPlanConfiguration
    : IEntityTypeConfiguration<EventAccessPlan>
{
    public void Configure(EntityTypeBuilder<EventAccessPlan> builder)
    {
	}
}
