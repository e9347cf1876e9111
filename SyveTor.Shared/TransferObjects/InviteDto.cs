using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Data of one invitation mail: the invited person, the event and its contact person.
/// </summary>
public class InviteDto
{
    public int PersonId { get; set; }
    public PersonListDto Person { get; set; } = null!;
    public int EventId { get; set; }
    public string Description { get; set; } = "";
    public string? Comment { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public EventStatus Status { get; set; }
    public string? ExtUid { get; set; }
    public int Sequence { get; set; }
    public int ContactPersonId { get; set; }
    public PersonListDto Contact { get; set; } = null!;
}
