/*
 * Makes a Config key unique per SettingsScope: the same Key may appear once in each scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class ConfigConfiguration
    : IEntityTypeConfiguration<Config>
{
    public void Configure(EntityTypeBuilder<Config> builder)
    {
        builder.HasIndex(p => new { p.Key, p.SettingsScope }).IsUnique();
    }
}
