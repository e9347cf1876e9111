/*
 * Issues signed JWT API tokens and saves each one, with its name and active flag, in the API token
 * repository. Checking, listing, revoking and use tracking are passed straight to that repository.
 * There are two entry points. The public BuildTokenAsync checks the user's credentials and Admin
 * membership, then issues a token with the user's claims plus the "Api" role. BuildRoleTokenAsync
 * issues a token that carries a named role. Both end in GenerateTokenFromClaims, which signs the
 * token with the configured key and persists it before returning the string.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace SyveTor.Services;

/// <summary>
/// Service for managing API tokens, including generation, validation, and storage.
/// </summary>
public class ApiTokenService
{
    private readonly IConfiguration _config;
    private readonly ApiTokenRepository _repository;
    private readonly RoleManager<ApplicationRole> _roleManager;
    private readonly SignInManager<ApplicationUser> _signInManager;
    private readonly UserManager<ApplicationUser> _userManager;

    /// <summary>
    /// Written as the issuer of every token built here; the audience is fixed to AUDIENCE in the
    /// same way.
    /// </summary>
    public const string ISSUER = "SMARTentry";
    private const string AUDIENCE = "Client";
    /// <summary>
    /// Role claim given to tokens issued for a user, in place of that user's own roles.
    /// </summary>
    private const string TOKEN_ROLE = "Api";

    public ApiTokenService(IConfiguration config, SignInManager<ApplicationUser> signInManager,
        UserManager<ApplicationUser> userManager,
        IDbContextFactory<ApplicationDbContext> contextFactory, RoleManager<ApplicationRole> roleManager)
    {
        _config = config;
        _signInManager = signInManager;
        _userManager = userManager;
        _roleManager = roleManager;
        // The repository is created here from the injected context factory rather than injected
        // itself.
        _repository = new ApiTokenRepository(contextFactory);
    }

    public async Task<string> BuildTokenAsync(GenerateTokenApiDto data)
    {
        var user = await _signInManager.UserManager.FindByNameAsync(data.UserName);

        if (user is null)
        {
            // Both this check and the password check use the same message, so a caller can't tell
            // an unknown name from a wrong password.
            throw new ServiceException("Invalid username or password.");
        }

        // lockoutOnFailure is true, so a wrong password counts toward Identity lockout, and a
        // locked-out user also gets Succeeded false.
        var signInResult = await _signInManager.CheckPasswordSignInAsync(user, data.Password, true);

        if (!signInResult.Succeeded)
        {
            throw new ServiceException("Invalid username or password.");
        }

        // Only members of "Admin" may generate tokens, yet the token they receive carries the
        // "Api" role, not "Admin".
        var isAdmin = await _signInManager.UserManager.IsInRoleAsync(user, "Admin");

        if (!isAdmin)
        {
            throw new ServiceException("The user has no permission to generate tokens.");
        }

        // Tokens issued through this path are always stored as active.
        return await BuildTokenAsync(user, data.TokenName, true);
    }

    public async Task<string> BuildRoleTokenAsync(string roleName, [MaxLength(20)] string tokenName, bool isActive)
    {
        var role = await _roleManager.FindByNameAsync(roleName);

        if (role is null)
        {
            // An unknown role name throws ServiceException before any token is built or saved.
            throw new ServiceException($"The user '{roleName}' is unknown.");
        }

        return await BuildTokenAsync(role, tokenName, isActive);
    }

    public Task<bool> IsValidAsync(string token, CancellationToken ct = default)
    {
        return _repository.IsValidAsync(token, ct);
    }

    public Task<List<ApiToken>> LoadAllAsync(int skip, int take, CancellationToken ct = default)
    {
        return _repository.LoadAllAsync(skip, take, ct);
    }
    
    public Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        // Maps deletion to the repository's revoke operation and passes its int result on
        // unchanged.
        return _repository.RevokeAsync(id, ct);
    }

    public Task UpdateUseAsync(string token)
    {
        return _repository.UpdateUseDateAsync(token);
    }
    
    private async Task<string> BuildTokenAsync(ApplicationRole role, [MaxLength(20)] string tokenName,
        bool isActive)
    {
        // A role token holds only three claims: the role name, the token name as unique_name, and
        // a fresh Jti.
        var claims = new List<Claim>
        {
            new(ClaimTypes.Role, role.Name!),
            new(JwtRegisteredClaimNames.UniqueName, tokenName),
            new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
        };

        return await GenerateTokenFromClaims(claims, tokenName, isActive);
    }

    private async Task<string> BuildTokenAsync(ApplicationUser user, [MaxLength(20)] string tokenName, bool isActive)
    {
        var claims = new List<Claim>();
        // The user's stored claims come first, followed by the Api role, the user name as
        // unique_name and a new Jti. The token name is kept only in the repository record.
        claims.AddRange(await _userManager.GetClaimsAsync(user));

        claims.Add(new Claim(ClaimTypes.Role, TOKEN_ROLE));
        claims.Add(new Claim(JwtRegisteredClaimNames.UniqueName, user.UserName!));
        // A new Guid per call means two tokens with otherwise equal claims still produce different
        // strings.
        claims.Add(new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()));

        return await GenerateTokenFromClaims(claims, tokenName, isActive);
    }

    private async Task<string> GenerateTokenFromClaims(IEnumerable<Claim> claims, string tokenName, bool isActive)
    {
        // The signing key is the UTF-8 bytes of the "Jwt:Key" configuration value, used for
        // HMAC-SHA256.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["Jwt:Key"]!));
        var credential = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

        var jwtSecurityToken = new JwtSecurityToken(ISSUER, AUDIENCE, claims, signingCredentials: credential);
        var tokenHandler = new JwtSecurityTokenHandler();
        var tokenString = tokenHandler.WriteToken(jwtSecurityToken);

        var dto = new ApiTokenCreateDto
        {
            Name = tokenName,
            Token = tokenString,
            IsActive = isActive
        };

        // The token is saved before it is returned. If saving throws, the caller never receives
        // the string.
        await _repository.SaveAsync(dto);

        return tokenString;
    }
}
