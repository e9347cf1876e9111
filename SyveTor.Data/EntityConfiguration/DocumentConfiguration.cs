/*
 * Makes Document names unique and gives each Document a collection of DocumentFiles, each pointing
 * back through its Document navigation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class DocumentConfiguration
    : IEntityTypeConfiguration<Document>
{
    public void Configure(EntityTypeBuilder<Document> builder)
    {
        builder.HasIndex(p => p.Name).IsUnique();

        builder.HasMany<DocumentFile>(p => p.Files)
            .WithOne(p => p.Document);
    }
}
