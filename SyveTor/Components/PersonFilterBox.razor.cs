/*
 * Forwards every PropertyChanged of the bound PersonFilter to FilterValueChanged. It subscribes
 * once at initialisation and unsubscribes on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Filter;
using System;
using System.ComponentModel;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components;
public partial class PersonFilterBox : ComponentBase, IDisposable
{
    [Parameter] public PersonFilter Filter { get; set; } = null!;
    [Parameter] public bool Enabled {  get; set; }
    [Parameter] public EventCallback FilterValueChanged { get; set; }


    protected override void OnInitialized()
    {
        // Attaches to the Filter instance present at initialisation; Dispose detaches from the
        // same property.
        Filter.PropertyChanged += OnFilterChange;
    }

    private void OnFilterChange(object? sender, PropertyChangedEventArgs args)
    {
        // The returned task is not awaited, so the handler returns at once.
        FilterValueChanged.InvokeAsync();
    }

    public void Dispose()
    {
        Filter.PropertyChanged -= OnFilterChange;
    }
}
