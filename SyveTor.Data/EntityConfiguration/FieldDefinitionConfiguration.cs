/*
 * Stores all free-field definitions in one table, with FieldTarget as the discriminator choosing
 * PersonFreeField, CompanyFreeField or EventFreeField, and makes each Identifier unique within a
 * target.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class FieldDefinitionConfiguration
    : IEntityTypeConfiguration<FieldDefinition>
{
    public void Configure(EntityTypeBuilder<FieldDefinition> builder)
    {
        builder.HasIndex(p => new { p.Identifier, p.FieldTarget }).IsUnique();

		builder.HasDiscriminator(u => u.FieldTarget)
			.HasValue<PersonFreeField>(FieldTarget.Person)
            .HasValue<CompanyFreeField>(FieldTarget.Company)
            .HasValue<EventFreeField>(FieldTarget.Event);
	}
}
