/*
 * Reads roles from the database context as role transfer objects or as plain names, with sync and
 * async forms of each lookup. Two private queries are shared: one drops the role whose normalized
 * name is "API" and projects to RoleDto, the other projects every role's name with no filter. Each
 * public method adds a condition to one of them and runs it, so the database is hit only when a
 * method executes.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyveTor.Data.Repositories
{
    /// <summary>
    /// Provides data access and query construction for role information from the application database. Centralizes role retrieval logic for use by the service layer and other consumers, ensuring consistent filtering, projections, and operations on role data, including exclusion of system-level roles such as the "API" role.
    /// </summary>
    public class RoleRepository(ApplicationDbContext context)
    {
        #region Fields

        /// <summary>
        /// The default-role lookups compare this against RoleDto.Name, not the normalized name.
        /// </summary>
        private const string
            DEFAULT_ROLE_NAME = "User";

        #endregion Fields

        #region Properties

        private ApplicationDbContext DbContext { get; } = context;

        /// <summary>
        /// Builds a new deferred query on each access; the exclusion checks NormalizedName, while
        /// the lookups below compare Name.
        /// </summary>
        private IQueryable<RoleDto> RoleQuery
        {
            get
            {
                return DbContext.Roles
                    .Where(p => p.NormalizedName != "API")
                    .Select(p => new RoleDto
                    {
                        Id = p.Id,
                        Name = p.Name
                    });
            }
        }

        /// <summary>
        /// Has no API exclusion, so the name lists can contain a role that RoleQuery hides.
        /// </summary>
        private IQueryable<string> RoleNameQuery
        {
            get
            {
                return DbContext.Roles
                    .Select(role => role.Name);
            }
        }

        #endregion Properties

        #region Methods

        public async Task<RoleDto?> GetRoleAsync(int roleId)
        {
            // FirstAsync throws InvalidOperationException when no role matches, whereas GetRole
            // returns null; the name and default lookups split the same way.
            return await RoleQuery.FirstAsync(p => p.Id == roleId);
        }

        public RoleDto? GetRole(int roleId)
        {
            return RoleQuery.FirstOrDefault(p => p.Id == roleId);
        }

        public async Task<RoleDto?> GetRoleAsync(string roleName)
        {
            return await RoleQuery.FirstAsync(p => p.Name == roleName);
        }

        public RoleDto? GetRole(string roleName)
        {
            return RoleQuery.FirstOrDefault(p => p.Name == roleName);
        }

        public async Task<RoleDto> GetDefaultRoleAsync()
        {
            return await RoleQuery.FirstAsync(a => a.Name == DEFAULT_ROLE_NAME);
        }

        public RoleDto? GetDefaultRole()
        {
            return RoleQuery.FirstOrDefault(a => a.Name == DEFAULT_ROLE_NAME);
        }

        public async Task<IList<RoleDto>> GetAllRolesAsListAsync()
        {
            return await RoleQuery.ToListAsync();
        }

        public async Task<IList<string>> GetAllRoleNamesAsListAsync()
        {
            return await RoleNameQuery.ToListAsync();
        }

        public IList<RoleDto> GetAllRolesAsList()
        {
            return RoleQuery.ToList();
        }

        public IList<string> GetAllRoleNamesAsList()
        {
            return RoleNameQuery.ToList();
        }

        #endregion Methods
    }
}
