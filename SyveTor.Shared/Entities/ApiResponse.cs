/*
 * Common envelope for API replies: a message, a success flag defaulting to true, collected error
 * texts, a creation timestamp and schema tags. The generic subclass adds a typed payload.
 */
using System;
using System.Collections.Generic;

namespace SyveTor.Shared.Entities;

public class ApiResponse
{
    public string? Message { get; set; }

    public bool Success { get; set; } = true;

    public List<string> ErrorMessages { get; set; } = new();

    /// <summary>
    /// Set once to local time when the object is constructed; it has no setter.
    /// </summary>
    public DateTime ResponseDate { get; } = DateTime.Now;

    public string Schema { get; set; } = "";

    public int SchemaVersion { get; set; } = 1;
}

public class ApiResponse<T> : ApiResponse
{
    public T? Data { get; set; }
}
