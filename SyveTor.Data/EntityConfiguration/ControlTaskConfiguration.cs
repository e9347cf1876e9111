/*
 * Makes ControlTask names unique and links each task to an AttendeeType; deleting an AttendeeType
 * takes no database action on its tasks.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class ControlTaskConfiguration
    : IEntityTypeConfiguration<ControlTask>
{
    public void Configure(EntityTypeBuilder<ControlTask> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique();

		builder.HasOne<AttendeeType>(p => p.AttendeeType)
			.WithMany()
            .OnDelete(DeleteBehavior.NoAction);
	}
}
