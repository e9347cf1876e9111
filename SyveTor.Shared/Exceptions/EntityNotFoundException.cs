/*
 * Exception that records which entity type was not found.
 */
using System;

namespace SyveTor.Shared.Exceptions;

public class EntityNotFoundException : Exception
{
    public Type EntityType { get; }

    /// <summary>
    /// Read from the stored type, so typeof(Location) gives "Location".
    /// </summary>
    public string EntityName => EntityType.Name;

    public EntityNotFoundException(Type entityType, string message) : base(message)
    {
        EntityType = entityType;
    }
}
