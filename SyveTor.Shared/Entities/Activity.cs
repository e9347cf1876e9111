/*
 * Enumerates the kinds of recorded actions, covering check-in and check-out, record edits,
 * blocking, checks, badge handling and sign-ins, each with a German display name from the Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities
{
    /// <summary>
    /// Used in conjunction with the Tracking class to define the type of activity.
    /// </summary>
    public enum Activity
    {
        /// <summary>
        /// No member has an explicit value, so each takes its position as its number: CheckIn is 0,
        /// CheckOut 1, Create 2, and so on.
        /// </summary>
        [Display(Name = "Eingang")]
        CheckIn,

        [Display(Name = "Ausgang")]
        CheckOut,

        [Display(Name = "Erstellt")]
        Create,

        [Display(Name = "Bearbeitet")]
        Edit,

        [Display(Name = "Gelöscht")]
        Delete,
        
        [Display(Name = "Gesperrt")]
        Blocked,
        
        [Display(Name = "Entsperrt")]
        Unblocked,
        
        [Display(Name = "Signiert")]
        Signed,

		[Display(Name = "Verifiziert")]
		Verified,

		[Display(Name = "Prüfung Erfolgreich")]
        PassedCheck,
        
        [Display(Name = "Prüfung Gescheitert")]
        FailedCheck,

        [Display(Name = "Ausweis zugewiesen")]
        BadgeAssigned,

        [Display(Name = "Ausweis entzogen")]
        BadgeRevoked,

        [Display(Name = "Ausweis gedruckt")]
        BadgePrinted,

        [Display(Name = "Angemeldet")]
        Login,

        [Display(Name = "Abgemeldet")]
        Logout,

        [Display(Name = "Passwort geändert")]
        PasswordChanged,

        [Display(Name = "Zutritt geändert")]
        AccessChanged,

        /// <summary>
        /// DocumentRetracted is the last of nineteen members, so its value is 18; inserting a
        /// member earlier would renumber every member after that point.
        /// </summary>
        [Display(Name = "Dokument entzogen")]
        DocumentRetracted
    }
}
