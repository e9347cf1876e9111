/*
 * Reads and updates users through Entity Framework Core, creating a new context from the factory
 * for each call and disposing it before returning. The list and single-user queries left-join
 * users to user roles and roles, so users without a role still appear, with null role fields.
 * GetEditAsync loads a user with assigned locations plus one role; SaveAsync reloads that user,
 * copies edited data onto it and saves. CreateListQuery builds an unexecuted query on a caller's
 * context, which ApplyFilter can narrow before the caller runs it.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Mapster;
using TransferObjects = SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories
{
	public class UserRepository
	{

		/// <summary>
		/// Each method gets its own short-lived context from this factory, so tracked entities
		/// never carry over between calls.
		/// </summary>
		private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

		public UserRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
		{
			_contextFactory = contextFactory;
		}


		public async Task<bool> AnyAsync(string userName, CancellationToken ct = default)
		{
			await using var context = await _contextFactory.CreateDbContextAsync(ct);
			return await context.Users.AnyAsync(p => p.UserName == userName, ct);
		}

		public async Task<bool> AnyAsync(int userId, CancellationToken ct = default)
		{
			await using var context = await _contextFactory.CreateDbContextAsync(ct);
			return await context.Users.AnyAsync(p => p.Id == userId, ct);
		}

		public async Task<TransferObjects.UserDto> GetUserAsync(int id, CancellationToken ct = default)
		{
			await using var context = await _contextFactory.CreateDbContextAsync(ct);
			// Yields null when no user has this id, unlike the name overload below.
			return await CreateUserQuery(context).FirstOrDefaultAsync(p => p.Id == id, ct);
		}

		public async Task<TransferObjects.UserDto> GetUserAsync(string userName, CancellationToken ct = default)
		{
			await using var context = await _contextFactory.CreateDbContextAsync(ct);

			// FirstAsync throws InvalidOperationException when no user has this name.
			return await CreateUserQuery(context).FirstAsync(p => p.UserName == userName, ct);
		}

		public async Task<TransferObjects.EditUserDto> GetEditAsync(int id, CancellationToken ct = default)
		{
			await using var context = await _contextFactory.CreateDbContextAsync(ct);

			// Throws when the id is unknown; the Include loads AssignedLocations along with the
			// user.
			var user = await context.Users.Include(p => p.AssignedLocations).FirstAsync(p => p.Id == id, ct);

			var dto = new TransferObjects.EditUserDto(user)
			{
				RoleId = await context.UserRoles.Where(p => p.UserId == id).Select(p => p.RoleId).FirstOrDefaultAsync(ct)
			};

			// The role is built even when RoleId is 0, in which case Name comes back null.
			dto.Role = new TransferObjects.RoleDto
			{
				Id = dto.RoleId,
				Name = await context.Roles.Where( p => p.Id == dto.RoleId).Select(p => p.Name).FirstOrDefaultAsync(ct)
			};

			return dto;
		}

		public async Task<int> SaveAsync(int id, TransferObjects.EditUserDto data, CancellationToken ct = default)
		{
			// Ids below 1 are rejected before any context is opened.
			if (id < 1)
				throw new NotSupportedException("Adding users via the repository is not allowed, use an user manager for this task!");

			await using var context = await _contextFactory.CreateDbContextAsync(ct);

			// Loaded with the same Include as GetEditAsync, and tracked, so changes CopyTo makes
			// are detected on save.
			var user = await context.Users.Include(p => p.AssignedLocations).FirstAsync(p => p.Id == id, ct);

			TransferObjects.EditUserDto.CopyTo(data, user);

			// Returns the number of state entries written, 0 when nothing changed.
			return await context.SaveChangesAsync(ct);
		}

		public IQueryable<TransferObjects.ListUserDto> ApplyFilter(IQueryable<TransferObjects.ListUserDto> query, UserFilter filter)
		{
			if (!string.IsNullOrWhiteSpace(filter.UserName))
			{
				// Substring match against either the user name or the display name.
				query = query.Where(p => p.UserName.Contains(filter.UserName) || p.Name.Contains(filter.UserName));
			}
			if (!string.IsNullOrWhiteSpace(filter.UserRole))
			{
				// Role names must match exactly.
				query = query.Where(p => p.RoleName == filter.UserRole);
			}

			return query;
		}

		public IQueryable<TransferObjects.ListUserDto> CreateListQuery(ApplicationDbContext context)
		{
			// DefaultIfEmpty turns each join into a left join; a user with two roles produces two
			// rows.
			var query = 
				from user in context.Users
				from userRoles in context.UserRoles.Where(p => user.Id == p.UserId).DefaultIfEmpty()
				from role in context.Roles.Where(p => p.Id == userRoles.RoleId).DefaultIfEmpty()
				select new TransferObjects.ListUserDto
				{
					Id = user.Id,
					UserName = user.UserName,
					RoleId = role.Id,
					RoleName = role.Name,
					Name = user.Name
				};

			// The query is not executed here, so the caller's context must stay alive until it is
			// enumerated.
			return query;
		}

		private static IQueryable<TransferObjects.UserDto> CreateUserQuery(ApplicationDbContext context)
		{
			var query = 
				from user in context.Users
				from userRoles in context.UserRoles.Where(p => user.Id == p.UserId).DefaultIfEmpty()
				from role in context.Roles.Where(p => p.Id == userRoles.RoleId).DefaultIfEmpty()
				select new TransferObjects.UserDto
				{
					Id = user.Id,
					UserName = user.UserName,
					RoleId = role.Id,
					RoleName = role.Name,
					Name = user.Name,
				};

			return query;
		}
	}
}
