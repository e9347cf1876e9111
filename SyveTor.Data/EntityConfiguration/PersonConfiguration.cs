/*
 * Maps Person to its language, country and company with restricted deletes, so none of those rows
 * can be removed while a person still points to it, and indexes first and last names. BeforeSave
 * keeps the stored soundex codes in step with the names on a tracked entry.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Data.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
#pragma warning disable CS1591

namespace SyveTor.Data.EntityConfiguration;

internal sealed class PersonConfiguration : IEntityTypeConfiguration<Person>
{
    public void Configure(EntityTypeBuilder<Person> builder)
    {
        builder.HasOne(p => p.Language)
            .WithMany()
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(p => p.Country)
            .WithMany()
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(p => p.Company)
            .WithMany(p => p.Persons)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasIndex(p => p.FirstName);
        builder.HasIndex(p => p.LastName);
    }

    /// <summary>
    /// Generates the soundex values of the names before saving to the database
    /// </summary>
    public static void BeforeSave(EntityEntry<Person> entity)
    {
        // Deleted rows are skipped because their values are not saved.
        if (entity.State == EntityState.Deleted) return;

        // New rows always get a code; existing ones get one only when the name changed. A null
        // name is coded as an empty string.
        if (entity.State == EntityState.Added || entity.Property(p => p.FirstName).IsModified)
            entity.Entity.FirstNameSoundex = Soundex.Generate(entity.Entity.FirstName ?? "");


        if (entity.State == EntityState.Added || entity.Property(p => p.LastName).IsModified)
            entity.Entity.LastNameSoundex = Soundex.Generate(entity.Entity.LastName ?? "");
    }
}
