/*
 * Pairs a document with a person's document record; either may be null.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class AssignPersonDocumentDto
{
    public Document? Document { get; set; }
    public PersonDocument? PersonDocument { get; set; }
}
