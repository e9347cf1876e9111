/*
 * Wires Attendee to its Badge, Event, Person and AttendeeType, and lets a person attend a given
 * event at most once. Deleting a Badge or Person sets the attendee's reference to null instead of
 * deleting the attendee, while the database itself takes no action when an Event is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class AttendeeConfiguration
    : IEntityTypeConfiguration<Attendee>
{
    public void Configure(EntityTypeBuilder<Attendee> builder)
    {
        builder.HasOne<Badge>(p => p.Badge)
            .WithOne(p => p.Attendee)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne<Event>(a => a.Event)
            .WithMany(a => a.Attendees)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Person>(a => a.Person)
                .WithMany()
                .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne<AttendeeType>(p => p.AttendeeType)
            .WithMany();

        // A person can be registered only once as an attendee for a given event
        builder.HasIndex(p => new
        {
            p.EventId,
            p.PersonId
        }).IsUnique();
    }
}
