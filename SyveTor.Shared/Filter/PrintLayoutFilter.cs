/*
 * Filter for print layouts by free text and layout type.
 */
using System;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter;

public class PrintLayoutFilter : BaseFilter
{
    private string? _filterText;

    private PrintLayoutType? _type;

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

    public PrintLayoutType? Type
    {
        get => _type;
        set
        {
            if (_type == value) return;

            _type = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// True once the type or the text is non-null. Setters skip unchanged values, so reassigning
    /// the same value raises nothing.
    /// </summary>
    public override bool IsModified => _type is not null || _filterText is not null;
}
