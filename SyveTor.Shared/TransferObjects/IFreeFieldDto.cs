/*
 * Contract for DTOs carrying extra string values under string keys.
 */
namespace SyveTor.Shared.TransferObjects;

public interface IFreeFieldDto
{
    IDictionary<string, string> FreeFields { get; set; }
}
