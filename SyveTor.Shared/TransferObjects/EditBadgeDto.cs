/*
 * Moves a badge's editable fields between the Badge entity and an edit form, with German display
 * labels and validation attributes. One CopyTo fills the DTO from an entity and the other writes
 * the form values back onto an entity, Id included, so the entity being saved should be the one
 * the form was loaded from.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class EditBadgeDto : BaseDto
{
    [Display(Name = "Teilnehmer")]
    public int? AttendeeId { get; set; }
    [Display(Name = "Person")]
    public int? PersonId { get; set; }


    /// <summary>
    /// Nullable but Required, so a form that leaves the print layout empty fails validation instead
    /// of posting 0.
    /// </summary>
    [Required]
    [Display(Name = "Druck-Layout")]
    public int? PrintLayoutId { get; set; }

    /// <summary>
    /// MaxLength caps each external reference at 40 characters; null still passes because neither
    /// is Required.
    /// </summary>
    [Display(Name = "Ext. Ausweis-Nr.")]
    [MaxLength(40)]
    public string ExternalBadgeRef { get; set; }
    [Display(Name = "Ext. Personen-Nr.")]
    [MaxLength(40)]
    public string ExternalPersonRef { get; set; }

    /// <summary>
    /// A non-nullable bool always holds a value, so Required cannot fail here; unset flags arrive
    /// as false.
    /// </summary>
    [Required]
    [Display(Name = "Mehrfachnutzung")]
    public bool IsReusable { get; set; }

    [Required]
    [Display(Name = "Aktiv")]
    public bool IsActive { get; set; }

    [Required]
    [Display(Name = "Gesperrt")]
    public bool IsBlocked { get; set; }

    public EditBadgeDto() { }
    public EditBadgeDto(Badge value) => CopyTo(value, this);

    /// <summary>
    /// PersonId is read into the DTO, so saving it back keeps the badge's
    /// person.
    /// </summary>
    public static void CopyTo(Badge source, EditBadgeDto target)
    {
        target.Id = source.Id;
        target.PersonId = source.PersonId;
        target.ExternalBadgeRef = source.ExternalBadgeRef;
        target.ExternalPersonRef = source.ExternalPersonRef;
        target.IsActive = source.IsActive;
        target.IsBlocked = source.IsBlocked;
        target.IsReusable = source.IsReusable;
        target.AttendeeId = source.AttendeeId;
        target.PrintLayoutId = source.PrintLayoutId;
        target.AttendeeId = source.AttendeeId;
    }
    /// <summary>
    /// Only the listed fields are overwritten; every other field on the target entity keeps its
    /// current value.
    /// </summary>
    public static void CopyTo(EditBadgeDto source, Badge target)
    {
        target.Id = source.Id;
        target.ExternalBadgeRef = source.ExternalBadgeRef;
        target.ExternalPersonRef = source.ExternalPersonRef;
        target.IsActive = source.IsActive;
        target.IsBlocked = source.IsBlocked;
        target.IsReusable = source.IsReusable;
        target.AttendeeId = source.AttendeeId;
        target.PrintLayoutId = source.PrintLayoutId;
        target.AttendeeId = source.AttendeeId;
        // Assigned here and in the entity-to-DTO copy above, so a round trip preserves
        // it.
        target.PersonId = source.PersonId;
    }
}
