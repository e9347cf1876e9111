/*
 * Job lifecycle states and job kinds, both with German display names. Pending and MailJob each
 * have the value 0, so they are the defaults.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum JobStatus
    {
        [Display(Name = "Ausstehend")]
        Pending,

        [Display(Name = "Läuft")]
        Running,

        [Display(Name = "Erfolgreich")]
        Success,

        [Display(Name = "Fehler")]
        Failed
    }

    /// <summary>
    /// JobType values run from 0 to 5 in the order declared. Inserting a member in the middle of
    /// the list renumbers every member after it.
    /// </summary>
    [PublicAPI]
    public enum JobType
    {
        [Display(Name = "E-Mail-Job")]
        MailJob,

        [Display(Name = "Druck-Job")]
        PrintJob,

        [Display(Name = "ZuKo-Export-Job")]
        AccessExport,

        [Display(Name = "ZuKo-Import-Job")]
        AccessImport,

        [Display(Name = "CleanUp-Job")]
        CleanUp,

        [Display(Name = "ICS-Import-Job")]
        IcsJob
    }
}
