using JetBrains.Annotations;

namespace SyveTor.Shared.Enums;

/// <summary>
/// Defines the source of the event
/// </summary>
[PublicAPI]
public enum EventSource
{
    /// <summary>
    /// The event was created internally
    /// </summary>
    Intern,

    /// <summary>
    /// The event was cretated by importing an ICS file
    /// </summary>
    Ics
}
