/*
 * A contract for any type identified by a settable integer Id.
 */
namespace SyveTor.Shared.Entities;

public interface IEntity
{
    int Id { get; set; }
}
