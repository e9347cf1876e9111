/*
 * Declares a one-to-many relationship from an AddressBook to its Persons, with no navigation from
 * Person back to the book.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class AddressBookConfiguration
    : IEntityTypeConfiguration<AddressBook>
{
    public void Configure(EntityTypeBuilder<AddressBook> builder)
    {
        builder.HasMany<Person>(p => p.Persons).WithOne();
    }
}
