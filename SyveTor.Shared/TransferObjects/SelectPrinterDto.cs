/*
 * Minimal printer entry for selection, holding a name beyond BaseDto's members.
 */
namespace SyveTor.Shared.TransferObjects;

public class SelectPrinterDto() : BaseDto
{
    public string? Name { get; set; }
}
