/*
 * Links a person to a document. With ClientCascade, deleting either side removes the tracked link
 * rows in the context instead of relying on the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;
#pragma warning disable CS1591

namespace SyveTor.Data.EntityConfiguration;

internal sealed class PersonDocumentConfiguration : IEntityTypeConfiguration<PersonDocument>
{
    public void Configure(EntityTypeBuilder<PersonDocument> builder)
    {
        builder.HasOne(p => p.Document)
            .WithMany()
            .OnDelete(DeleteBehavior.ClientCascade);

        builder.HasOne(p => p.Person)
            .WithMany(p => p.Documents)
            .OnDelete(DeleteBehavior.ClientCascade);
    }
}
