/*
 * Indexes ApiToken by Name, which may repeat, and makes Token unique, so no two rows can hold the
 * same token.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class ApiTokenConfiguration : IEntityTypeConfiguration<ApiToken>
{
    public void Configure(EntityTypeBuilder<ApiToken> builder)
    {
        builder.HasIndex(x => x.Name);
        builder.HasIndex(x => x.Token).IsUnique();
    }
}
