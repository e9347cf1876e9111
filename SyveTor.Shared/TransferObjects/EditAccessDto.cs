/*
 * Access edit form with validated name, reference number and flag, copied both ways between the
 * Access entity and the DTO.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class EditAccessDto : BaseDto
{
    [Required]
    [StringLength(50, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string Name { get; set; }

    [Required]
    [StringLength(32, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string RefNo { get; set; }

    [Description("Kennzeichen für das externe Zutritt-System.")]
    [MaxLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string Flag { get; set; }

    [Required]
    public int LocationId { get; set; }

    public EditAccessDto() { }
    public EditAccessDto(Access value) => CopyTo(value, this);

    public static void CopyTo(Access source, EditAccessDto target)
    {
        target.Id = source.Id;
        target.Flag = source.Flag;
        target.Name = source.Name;
        target.RefNo = source.RefNo;
        // A missing location becomes 0, which the form must replace, since the reverse copy turns
        // 0 back into null.
        target.LocationId = source.LocationId.GetValueOrDefault();
    }


    public static void CopyTo(EditAccessDto source, Access target)
    {
        target.Id = source.Id;
        target.Flag = source.Flag;
        target.Name = source.Name;
        target.RefNo = source.RefNo;
        // Zero or negative ids map to null, so an entity with no location round-trips as null to 0
        // to null, while an id of 7 stays 7.
        target.LocationId = source.LocationId <= 0 ? null : source.LocationId;
    }
}
