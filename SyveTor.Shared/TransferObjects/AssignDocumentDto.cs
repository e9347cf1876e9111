/*
 * Request data for assigning a document to a person attending an event, with validity time,
 * optional signature data and names.
 */
namespace SyveTor.Shared.TransferObjects;

public class AssignDocumentDto
{
    public int DocumentId { get; set; }
    public int PersonId { get; set; }
    public int AttendeeId { get; set; }
    public int EventId { get; set; }
    public int ValidityTime { get; set; }

    public string? SignatureData { get; set; }
    public string? FileName { get; set; }
    public string? DocumentName { get; set; }
}
