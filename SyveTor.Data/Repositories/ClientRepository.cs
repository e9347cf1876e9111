/*
 * Reads and writes clients through EditClientDto, with each call creating and disposing its own
 * context from the factory so nothing tracked is shared between calls. CreateEditDto projects one
 * client into a DTO. SaveEditDto either loads the existing client or adds a new one, copies the
 * DTO onto it and saves.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;


namespace SyveTor.Data.Repositories
{
    public class ClientRepository
    {
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

        // constructor
        public ClientRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// FirstAsync throws if no client has this id.
        /// </summary>
        public async Task<EditClientDto> CreateEditDto(int id, CancellationToken ct = default)
        {
            await using var context = _contextFactory.CreateDbContext();
            Expression<Func<Client, bool>> expression = p => p.Id == id;

            return await context.Clients.Where(expression)
                .Select(Client => new EditClientDto(Client)).FirstAsync(ct);
        }

        public async Task<int> SaveEditDto(int id, EditClientDto data, CancellationToken ct = default)
        {
            var value = new Client();
            await using var context = _contextFactory.CreateDbContext();

            // An id of zero or below means a new client, so no lookup runs.
            if (id > 0) // existing client
            {
                Expression<Func<Client, bool>> expression = p => p.Id == id;
                value = await context.Clients.Where(expression).FirstAsync(ct);
            }
            else // new client
            {
                // Adding before copying works because the entity is tracked, so values copied onto
                // it afterwards are still saved.
                context.Add(value);
            }

            EditClientDto.CopyTo(data, value);

            await context.SaveChangesAsync(ct);

            // Returns the client's Id as it stands after saving, so callers of a create get the
            // key of the new row.
            return value.Id;
        }


    }
}
