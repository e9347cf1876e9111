/*
 * Filter for printers by text, blocked and deactivated states and printer type, with change
 * notification through the base class.
 */
using System;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter;

public class PrinterFilter : BaseFilter
{
    private string? _filterText;
    private bool? _isBlocked;
    private bool? _isDeactivated;
    private PrinterType? _printerType;

    public string? FilterText
    {
        get => _filterText;
        set
        {
            if (_filterText == value) return;

            _filterText = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Null leaves the state unset, true and false are distinct choices, and the guard compares the
    /// nullable values directly.
    /// </summary>
    public bool? IsDeactivated
    {
        get => _isDeactivated;
        set
        {
            if (_isDeactivated == value) return;

            _isDeactivated = value;
            NotifyPropertyChanged();
        }
    }

    public bool? IsBlocked
    {
        get => _isBlocked;
        set
        {
            if (_isBlocked == value) return;

            _isBlocked = value;
            NotifyPropertyChanged();
        }
    }

    public PrinterType? Type
    {
        get => _printerType;
        set
        {
            if (_printerType == value) return;

            _printerType = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// True as soon as any of the four criteria is non-null, whatever its value, so a false blocked
    /// state counts as modified just like true.
    /// </summary>
    public override bool IsModified => _filterText != null ||
                                       _isBlocked is not null ||
                                       _isDeactivated is not null ||
                                       _printerType is not null;
}
