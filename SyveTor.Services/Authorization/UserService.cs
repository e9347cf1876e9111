/*
 * Creates, edits, deletes and checks passwords of application users. It combines UserRepository,
 * which holds user data, with ASP.NET Core Identity's UserManager, which handles passwords, role
 * membership and deletion. Create and update both validate input, write user data through the
 * repository, and then pass the Identity user to InternalUpdateRoleAsync. That method leaves the
 * user in exactly the role chosen by RoleId. Update and delete refuse to act on the signed-in
 * user's own account. Creation returns validation failures as a failed IdentityResult, while the
 * other methods throw them as exceptions.
 */
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using FluentValidation;
using System.Security.Claims;

namespace SyveTor.Services.Authorization;

public sealed class UserService
{
    private readonly MapsterMapper.IMapper _mapper;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly UserRepository _userRepository;

    /// <summary>
    /// Built over an ApplicationDbContext resolved from the provider, while the user repository
    /// gets the context factory.
    /// </summary>
    public RoleRepository RoleRepository { get; }

    public UserService(IServiceProvider serviceProvider,
        IDbContextFactory<ApplicationDbContext> contextFactory,
        MapsterMapper.IMapper mapper)
    {
        _mapper = mapper;
        _userRepository = new UserRepository(contextFactory);
        RoleRepository = new RoleRepository(serviceProvider.GetRequiredService<ApplicationDbContext>());
        _userManager = serviceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        serviceProvider.GetRequiredService<RoleManager<ApplicationRole>>();
        var _ = serviceProvider.GetRequiredService<IHttpContextAccessor>();
    }

    public Task<UserDto?> GetUserAsync(int userId, CancellationToken ct = default)
        => _userRepository.GetUserAsync(userId, ct);

    public Task<UserDto?> GetUserAsync(string userName, CancellationToken ct = default)
        => _userRepository.GetUserAsync(userName, ct);

    public Task<EditUserDto?> GetEditAsync(int id, CancellationToken ct = default)
    {
        return _userRepository.GetEditAsync(id, ct);
    }

    /// <summary>
    /// The steps run in this order: validate, map the DTO to ApplicationUser, create it with the
    /// password, save the remaining data, then assign the role.
    /// </summary>
    public async Task<IdentityResult> CreateUserAsync(EditUserDto user)
    {
        var validationResult = await InternalValidateUserAsync(user);

        if (!validationResult.IsSuccess)
        {
            // A validation failure is wrapped in an IdentityResult with code "Validation", so
            // callers handle it like an Identity error.
            var error = new IdentityError() { Code = "Validation", Description = validationResult.Message };
            return IdentityResult.Failed(error);
        }

        var applicationUser = _mapper.Map<ApplicationUser>(user);
        var result = await _userManager.CreateAsync(applicationUser, user.Password!);
        // Copies the key Identity assigned, so that SaveAsync and the role update address the new
        // user.
        user.Id = applicationUser.Id;

        if (!result.Succeeded)
        {
            return result;
        }

        await _userRepository.SaveAsync(user.Id, user);

        return await InternalUpdateRoleAsync(user, applicationUser);
    }

    /// <summary>
    /// user is the signed-in principal and data is the account being edited; the password is not
    /// touched here.
    /// </summary>
    public async Task<IdentityResult> UpdateUserAsync(EditUserDto data, ClaimsPrincipal user)
    {
        var currentUser = await _userManager.GetUserAsync(user)
            ?? throw new ServiceException($"Der Benutzer konnte nicht gefunden werden.");

        if (currentUser.Id == data.Id)
            throw new ServiceException("Der eigene Benutzer kann nicht geändert werden.");

        // On update only the user name is validated, and a bad name throws FluentValidation's
        // ValidationException.
        var userNameValidationResult = ValidateUserName(data.UserName);

        if (!userNameValidationResult.IsSuccess)
            throw new ValidationException(userNameValidationResult.Message);

        // The repository write comes first; the Identity user is then loaded by the same id for
        // the role update.
        await _userRepository.SaveAsync(data.Id, data);
        var applicationUser = await InternalGetApplicationUserAsync(data.Id);

        if (applicationUser is null)
        {
            throw new ServiceException($"{data.UserName} konnte nicht geladen werden.");
        }

        return await InternalUpdateRoleAsync(data, applicationUser);
    }

    /// <summary>
    /// Returns false for an unknown user instead of throwing, so callers see it the same way as a
    /// wrong password.
    /// </summary>
    public async Task<bool> CheckPasswordAsync(UserDto user, string password)
    {
        var applicationUser = await InternalGetApplicationUserAsync(user.Id);

        if (applicationUser == null)
        {
            return false;
        }

        return await _userManager.CheckPasswordAsync(applicationUser, password);
    }

    public async Task<IdentityResult> ChangePasswordAsync(UserDto user, string oldPassword, string newPassword)
    {
        var applicationUser = await InternalGetApplicationUserAsync(user.Id);

        if (applicationUser == null)
        {
            throw new ServiceException("Der Benutzer konnte nicht geladen werden.");
        }

        return await _userManager.ChangePasswordAsync(applicationUser, oldPassword, newPassword);
    }

    /// <summary>
    /// Replaces the password by removing the current one and adding the new one. Before that, only
    /// the length rule in ValidatePassword is checked.
    /// </summary>
    public async Task<IdentityResult> SetPasswordAsync(UserDto user, string password, string? oldPassword = null)
    {
        var passwordValidationResult = ValidatePassword(password);

        if (!passwordValidationResult.IsSuccess)
        {
            throw new ServiceException(passwordValidationResult.Message);
        }

        var applicationUser = await InternalGetApplicationUserAsync(user.Id)
            ?? throw new ServiceException("Der Benutzer konnte nicht geladen werden.");
        var res = await _userManager.RemovePasswordAsync(applicationUser);

        if (!res.Succeeded)
        {
            // The error descriptions are joined with ", " to form the exception message.
            throw new ServiceException(res.Errors.Select(a => a.Description).Aggregate((current, next) => current + ", " + next));
        }

        res = await _userManager.AddPasswordAsync(applicationUser, password);

        if (!res.Succeeded)
        {
            // If the new password is rejected, oldPassword is added back when it is given, so the
            // account keeps a password; the errors are then thrown.
            if (oldPassword != null)
            {
                await _userManager.AddPasswordAsync(applicationUser, oldPassword);
            }

            throw new ServiceException(res.Errors.Select(a => a.Description).Aggregate((current, next) => current + ", " + next));
        }

        return res;
    }

    public async Task<IdentityResult> DeleteUserAsync(int userId, ClaimsPrincipal user)
    {
        var applicationUserItself = await _userManager.GetUserAsync(user);

        // Deleting the signed-in user's own account is refused.
        if (applicationUserItself!.Id == userId)
            throw new ServiceException("Der eigene Benutzer kann nicht gelöscht werden.");

        var applicationUser = await InternalGetApplicationUserAsync(userId);
        return await _userManager.DeleteAsync(applicationUser!);
    }

    /// <summary>
    /// UserManager looks users up by a string key, so the int id is converted.
    /// </summary>
    private async Task<ApplicationUser?> InternalGetApplicationUserAsync(int id)
        => await _userManager.FindByIdAsync(id.ToString());

    /// <summary>
    /// The checks run in order and the first failure is returned. A positive Id means the DTO
    /// refers to an existing user, and RoleId must be at least 1.
    /// </summary>
    private async Task<Result> InternalValidateUserAsync(EditUserDto user)
    {
        if (user.Id > 0)
        {
            return Result.Fail("Benutzer ist bereits vorhanden.");
        }

        if (user.RoleId < 1)
        {
            return Result.Fail("Keine Benutzerrolle ausgewählt.");
        }

        if (await _userRepository.AnyAsync(user.Id))
        {
            return Result.Fail("Benutzer ist bereits vorhanden.");
        }

        var ret = ValidateUserName(user.UserName);

        if (!ret.IsSuccess)
            return ret;

        if (string.IsNullOrWhiteSpace(user.UserName))
        {
            return Result.Fail("Der Benutzername ist leer.");
        }

        // The user name must be unique in the repository before the password is examined.
        if (await _userRepository.AnyAsync(user.UserName))
        {
            return Result.Fail("Benutzer mit dem Namen ist bereits vorhanden.");
        }

        if (string.IsNullOrWhiteSpace(user.Password))
        {
            return Result.Fail("Passwort darf nicht leer sein.");
        }

        var passwordValidationResult = ValidatePassword(user.Password);

        if (!passwordValidationResult.IsSuccess)
        {
            return passwordValidationResult;
        }

        return Result.Success();
    }

    /// <summary>
    /// Only length is checked: "abc" (3 characters) fails and "abcd" passes.
    /// </summary>
    private Result ValidatePassword(string? password)
    {
        if (password!.Length < 4)
        {
            return Result.Fail($"Passwort muss mindestens {4} Zeichen lang sein.");
        }

        return Result.Success();
    }

    /// <summary>
    /// Requires a non-blank name of at least 2 characters with no inner space. " ab " passes
    /// because it is trimmed before the space check, while "a b" fails.
    /// </summary>
    private Result ValidateUserName(string? userName)
    {
        if (string.IsNullOrWhiteSpace(userName))
        {
            return Result.Fail("Benutzername darf nicht leer sein.");
        }

        if (userName.Length < 2)
        {
            return Result.Fail($"Benutzername muss mindestens 2 Zeichen lang sein.");
        }

        if (userName.Trim().Contains(" "))
        {
            return Result.Fail("Der Benutzername darf kein Leerzeichen enthalten.");
        }

        return Result.Success();
    }

    /// <summary>
    /// Loads the role by RoleId and stores it on the DTO; throws when no role has that id.
    /// </summary>
    private async Task<IdentityResult> InternalUpdateRoleAsync(EditUserDto user, ApplicationUser dbUser)
    {
        user.Role = await RoleRepository.GetRoleAsync(user.RoleId);

        if (user.Role == null)
        {
            throw new ServiceException($"Die Benutzerrolle {{Id: {user.RoleId}}} konnte nicht geladen werden.");
        }

        var roleName = user.Role.Name;

        // If the user is already in the chosen role, nothing changes, even when the user holds
        // other roles too.
        if (await _userManager.IsInRoleAsync(dbUser, roleName))
        {
            return IdentityResult.Success;
        }

        if (await _userManager.IsInRoleAsync(dbUser, roleName))
        {
            return IdentityResult.Success;
        }

        // Ist nicht in Rolle, nun Rollen entfernen und neue Rolle hinzufügen
        var roles = await _userManager.GetRolesAsync(dbUser);
        // Removing every current role before adding the new one leaves the user in exactly one
        // role on success. If the removal fails, its result is returned and no role is added.
        var removeResult = await _userManager.RemoveFromRolesAsync(dbUser, roles);

        if (!removeResult.Succeeded)
        {
            return removeResult;
        }

        return await _userManager.AddToRoleAsync(dbUser, user.Role.Name);
    }
}
