/*
 * Registers a Mapster rule that fills a person document edit DTO's name from its linked document.
 */
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Mapping;
public class DocumentMappingRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.ForType<PersonDocument, EditPersonDocumentDto>()
            .Map(m => m.DocumentName, s => GetDocumentName(s));
    }

    /// <summary>
    /// Yields an empty string when no document is linked or the linked document has no name.
    /// </summary>
    private static string GetDocumentName(PersonDocument source)
    {
        return source.Document?.Name ?? "";
    }
}
