/*
 * Stores one log record: its time, a source context of up to 128 characters, the message, the
 * level and optional exception text.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class LogEntry : Entity
{
    public DateTime Timestamp { get; set; }

    [MaxLength(128)]
    public string SourceContext { get; set; } = "";

    public string Message { get; set; } = "";

    public string Level { get; set; } = "";

    public string? Exception { get; set; }
}
