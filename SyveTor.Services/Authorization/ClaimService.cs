/*
 * Keeps a fixed catalogue of permission claims, each pairing a claim type and value with a German
 * display name, and maps incoming security claims onto it. Every lookup matches on both type and
 * value. On no match, the name lookup returns a fixed unknown-claim text and the conversion
 * returns a placeholder entry whose fields are all "None".
 */
using SyveTor.Shared.Entities;
using System.Security.Claims;

namespace SyveTor.Services.Authorization
{
    public static class ClaimService
    {
        /// <summary>
        /// Every entry uses the type "Permission", so a new permission must be added here before
        /// the lookups below can find it.
        /// </summary>
        public static readonly IEnumerable<ApplicationRoleClaim> RoleClaims =
        [
            new ApplicationRoleClaim("Permission", "CanViewPersonActivity", "Personen Aktivität sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewPersonChanges", "Personen Änderungen sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewPresence", "Anwesenheit sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewBadgeList", "Ausweisliste sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewEventStatistics", "Statistiken sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewReports", "Auswertungen sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewChangeLogPage", "Globales Änderungsprotokoll sichtbar"),
            new ApplicationRoleClaim("Permission", "CanViewActivityLogPage", "Globales Aktivitätsprotokoll sichtbar"),
        ];

        public static string GetLocalizedName(Claim claim) => GetLocalizedName(claim.Type, claim.Value);

        public static string GetLocalizedName(string claimType, string claimValue)
        {
            // Only the "Permission" type is searched. Any other type returns the fallback text
            // without scanning, and an unmatched value returns the same text.
            return claimType switch
            {
                "Permission" => RoleClaims.Where(c => c.Type == claimType && c.Value == claimValue).Select(c => c.LocalizedName).FirstOrDefault("Unbekannter Claim"),
                _ => "Unbekannter Claim"
            };
        }

        public static ApplicationRoleClaim ToApplicationRoleClaim(Claim claim)
        {
            return RoleClaims.Where(c => c.Type == claim.Type && c.Value == claim.Value).FirstOrDefault(new ApplicationRoleClaim("None", "None", "None"));
        }

        public static IEnumerable<ApplicationRoleClaim> ToApplicationRoleClaims(IEnumerable<Claim> claims)
        {
            foreach (var claim in claims)
            {
                // Evaluated lazily, and unmatched claims yield the placeholder instead of being
                // skipped, so the output has exactly one element per input claim.
                yield return ToApplicationRoleClaim(claim);
            }
        }
    }
}
