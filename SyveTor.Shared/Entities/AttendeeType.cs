/*
 * Describes a category of attendee. It holds a default print layout, blocked and default flags,
 * optional ids for a default location and contact person, and two optional TimeSpan values, along
 * with the documents and accesses linked to the type. A static list supplies the initial seed row.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;

namespace SyveTor.Shared.Entities;

public class AttendeeType : Entity
{
    [Required]
    [MaxLength(32, ErrorMessage = "Name darf maximal 32 Zeichen lang sein.")]
    public string Name { get; set; } = null!;

    [DisplayName("Standard Layout")]
    [ForeignKey(nameof(DefaultLayoutId))]
    public PrintLayout DefaultLayout { get; set; } = default!;

    public int DefaultLayoutId { get; set; }

    [Required]
    [DisplayName("Gesperrt")]
    [DefaultValue(false)]
    public bool IsBlocked { get; set; }

    [DefaultValue(false)]
    public bool IsDefault { get; set; }

    /// <summary>
    /// NotMapped keeps this navigation out of the EF Core model, so only LocationId is stored and
    /// nothing is loaded or saved through Location; the same holds for ContactPerson.
    /// </summary>
    [Display(Name = "Standort")]
    [NotMapped]
    [ForeignKey(nameof(LocationId))]
    public Location? Location { get; set; }

    public int? LocationId { get; set; }

    public TimeSpan? DefaultStartDate { get; set; }

    public TimeSpan? DefaultEndDate { get; set; }

    public int? DefaultContactPersonId { get; set; }

    [Display(Name = "Ansprechpartner")]
    [NotMapped]
    [ForeignKey(nameof(DefaultContactPersonId))]
    public Person? ContactPerson { get; set; }

    /// <summary>
    /// This one shared list is built once per process. GetSeedData hands out these same instances
    /// on every call, so a caller that changes them affects later callers.
    /// </summary>
    private static readonly Collection<AttendeeType> SeedData = new()
    {
        new AttendeeType
        {
            Name = "Besucher",
            IsDefault = true,
            DefaultLayoutId = 1
        }
    };

    public static IEnumerable<AttendeeType> GetSeedData()
    {
        return SeedData;
    }

    [DisplayName("Dokumente")]
    public List<Document> Documents { get; set; } = new();

    [DisplayName("Zugänge")]
    public List<Access> Accesses { get; set; } = new();
}
