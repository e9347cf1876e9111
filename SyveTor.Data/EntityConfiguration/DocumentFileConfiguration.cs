/*
 * Allows at most one file per language for each document by making the DocumentId and LanguageId
 * pair unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class DocumentFileConfiguration
    : IEntityTypeConfiguration<DocumentFile>
{
    public void Configure(EntityTypeBuilder<DocumentFile> builder)
    {
        builder.HasIndex(p => new { p.DocumentId, p.LanguageId }).IsUnique();
    }
}
