/*
 * General system settings: the grid row count (10 by default), the ids of the default badge and
 * report printers, clean-up values, and a daily start time that defaults to midnight.
 */
#nullable enable

using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class SystemSettings
{
    [DefaultValue(10)]
    public int GridRowCount { get; set; } = 10;

    public int DefaultBadgePrinterId { get; set; }

    public int DefaultReportPrinterId { get; set; }

    /// <summary>
    /// CleanUpPersons, CleanUpEvents and CleanUpPersonDocuments all start at 0.
    /// </summary>
    [DefaultValue(0)]
    public int CleanUpPersons { get; set; }

    [DefaultValue(0)]
    public int CleanUpEvents { get; set; }

    [DefaultValue(0)]
    public int CleanUpPersonDocuments { get; set; }

    /// <summary>
    /// Defines the time of day when the import processes starts.
    /// </summary>
	public TimeSpan StartTime { get; set; } = TimeSpan.Zero;
}
