/*
 * Edit form model for an attendee type, converted both ways with the AttendeeType entity. Loading
 * copies the scalar settings, wraps each access in a SelectAccessDto and shares the entity's
 * document list. Saving writes the settings back and turns a missing location into null. It also
 * syncs the access and document collections in place instead of replacing them.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class AttendeeTypeEditDto : BaseDto
{
    [Required]
    public string? Name { get; set; }

    [Required]
    [Range(1, int.MaxValue, ErrorMessage = "Das Standard-Drucklayout darf nicht leer sein.")]
    public int DefaultLayoutId { get; set; }

    /// <summary>
    /// 0 stands for no location: loading maps null to 0, and saving maps null or any value not
    /// above 0 back to null.
    /// </summary>
    public int? LocationId { get; set; }
    public bool IsBlocked { get; set; }
    public bool IsDefault { get; set; }
    public TimeSpan? DefaultStartDate { get; set; }
    public TimeSpan? DefaultEndDate { get; set; }
    public int? DefaultContactPersonId { get; set; }

    public List<Document> Documents { get; set; } = [];

    public List<SelectAccessDto> Accesses { get; set; } = [];


    public AttendeeTypeEditDto()
    {
    }

    public AttendeeTypeEditDto(AttendeeType value) => CopyTo(value, this);

    public static void CopyTo(AttendeeType source, AttendeeTypeEditDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.IsBlocked = source.IsBlocked;
        target.IsDefault = source.IsDefault;
        target.LocationId = source.LocationId ?? 0;
        target.DefaultLayoutId = source.DefaultLayoutId;
        target.DefaultStartDate = source.DefaultStartDate;
        target.DefaultEndDate = source.DefaultEndDate;
        target.DefaultContactPersonId = source.DefaultContactPersonId;
        // Appends to target.Accesses; any entries already in that list stay.
        source.Accesses.ForEach(p => target.Accesses.Add(new SelectAccessDto(p)));
        // Shares the entity's Documents list reference rather than copying its items.
        target.Documents = source.Documents;
    }

    public static void CopyTo(AttendeeTypeEditDto source, AttendeeType target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.IsBlocked = source.IsBlocked;
        target.IsDefault = source.IsDefault;
        target.LocationId = source.LocationId > 0 ? source.LocationId : null;
        target.DefaultLayoutId = source.DefaultLayoutId;
        target.DefaultStartDate = source.DefaultStartDate;
        target.DefaultEndDate = source.DefaultEndDate;
        target.DefaultContactPersonId = source.DefaultContactPersonId;
        MapAccesses(source.Accesses, target.Accesses);
        MapList(source.Documents, target.Documents);
    }

    /// <summary>
    /// Syncs target to the ids in source, matching on id only: first removes entries whose id is
    /// absent from source, then adds a new Access holding just the id for each source id not yet
    /// present. Example: target ids {1,2} and source ids {2,3} give {2,3}, where 3 is a fresh stub
    /// and 2 keeps its existing object.
    /// </summary>
    private static void MapAccesses(List<SelectAccessDto> source, List<Access> target)
    {
        // ToList snapshots the entries to remove, so the list is not modified while it is being
        // enumerated.
        foreach (var p in target.Where(p => source.All(s => s.Id != p.Id)).ToList())
        {
            target.Remove(p);
        }

        foreach (var item in source)
        {
            if (target.All(p => p.Id != item.Id))
            {
                target.Add(new Access { Id = item.Id });
            }
        }
    }
}
