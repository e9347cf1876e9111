/*
 * Links each Event to a contact Person and a Location, with neither deletion acting in the
 * database, and indexes dates, description, location and status for filtering.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class EventConfiguration
    : IEntityTypeConfiguration<Event>
{
    public void Configure(EntityTypeBuilder<Event> builder)
    {
		builder.HasOne<Person>(p => p.ContactPerson)
			.WithMany()
			.OnDelete(DeleteBehavior.NoAction);

		builder.HasOne<Location>(p => p.Location)
            .WithMany()
            .OnDelete(DeleteBehavior.NoAction);

		// When an Event is deleted, all its attendees should be deleted too.
		builder.HasMany<Attendee>(p => p.Attendees)
			.WithOne(p => p.Event)
            .OnDelete(DeleteBehavior.ClientCascade);

		builder.HasIndex(p => p.StartDate);
		builder.HasIndex(p => p.EndDate);
		builder.HasIndex(p => p.Description);
		builder.HasIndex(p => p.LocationId);
        builder.HasIndex(p => p.Status);
	}
}
