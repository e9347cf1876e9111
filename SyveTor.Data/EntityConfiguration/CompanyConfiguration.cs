/*
 * Links each Company to a Country and a Client, with neither deletion cascading in the database,
 * and makes company names unique across all clients.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.EntityConfiguration;

internal sealed class CompanyConfiguration
	: IEntityTypeConfiguration<Company>
{
	public void Configure(EntityTypeBuilder<Company> builder)
	{
		builder.HasOne<Country>(p => p.Country)
               .WithMany()
			   .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Client>(p => p.Client)
               .WithMany()
               .OnDelete(DeleteBehavior.NoAction);

        builder.HasIndex(p => p.Name).IsUnique();
	}
}
