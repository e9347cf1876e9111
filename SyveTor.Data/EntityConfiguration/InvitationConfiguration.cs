/*
 * Links each Invitation to an Event and a Person, leaving inverse navigations and delete behaviour
 * to EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class InvitationConfiguration
	: IEntityTypeConfiguration<Invitation>
{
    public void Configure(EntityTypeBuilder<Invitation> builder)
	{
		builder.HasOne<Event>(p => p.Event);
		builder.HasOne<Person>(p => p.Person);
	}
}
