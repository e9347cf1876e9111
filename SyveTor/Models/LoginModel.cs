using System.ComponentModel.DataAnnotations;

namespace SyveTor.Models;

public class LoginModel
{
    /// <summary>
    /// Anmeldetoken, Anmeldung eineindeutig identifizieren, da diese seriell pro Kreis vollzogen wird
    /// </summary>
    public DateTime LoginStarted { get; set; }

    /// <summary>
    /// Name des anzumeldenden Benutzers.
    /// </summary>
    [Required(ErrorMessage = "Der Benutzername darf nicht leer sein.")]
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// Password des anzumeldenden Benutzers.
    /// </summary>
    [Required(ErrorMessage = "Das Passwort darf nicht leer sein.")]
    [DataType(DataType.Password)]

    public string Password { get; set; } = string.Empty;
    /// <summary>
    /// Has no validation attributes.
    /// </summary>
    public string TwoFactorCode { get; set; } = string.Empty;

    /// <summary>
    /// Automatische Anmeldung nach dem Neustart des Browsers?
    /// </summary>
    public bool RememberMe { get; set; } = true;
    public bool RememberMachine { get; set; } = true;
    /// <summary>
    /// After login the app goes back to the site root unless a caller sets another target.
    /// </summary>
    public string ReturnUrl { get; set; } = "/";
    public string Error { get; set; } = string.Empty;
}
