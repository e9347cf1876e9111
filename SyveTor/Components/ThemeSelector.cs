/*
 * Lets the user pick a colour theme, "auto", "light" or "dark", from a DevExpress combo box with
 * an icon beside each entry. After the first render a JavaScript module is imported and asked for
 * the current theme, which then becomes the selected value. Choosing an entry goes through the
 * SelectedValue setter, which stores it and calls the module's setTheme. The module reference is
 * kept for later calls and released in DisposeAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SyveTor.Components;

public class ThemeSelector : ComponentBase
{
    /// <summary>
    /// Null until the first render completes, since JavaScript interop is only available after
    /// rendering.
    /// </summary>
    private IJSObjectReference _module;
    private string _selectedValue = "auto";
    private IEnumerable<string> _values = new List<string> { "auto", "light", "dark" };

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DxComboBox<string, string>>(0);
        __builder.AddComponentParameter(1, "Data", _values);
        __builder.AddComponentParameter(2, "Value", SelectedValue);
        // The setter both stores the value and pushes it to the script, so a selection applies the
        // theme at once.
        __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedValue = value));
        __builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => SelectedValue));
        __builder.AddComponentParameter(5, "ItemTemplate", (RenderFragment<string>)(context => builder =>
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "me-2 fas fa-fw " + GetIcon(context));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenElement(9, "span");
            builder.AddContent(10, context);
            builder.CloseElement();
        }));
        // Renders the same icon and text as the list items, with line-height set to inherit so the
        // icon lines up inside the edit box.
        __builder.AddComponentParameter(11, "EditBoxTemplate", (RenderFragment<string>)(context => builder =>
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "me-2 fas fa-fw " + GetIcon(context));
            builder.AddAttribute(14, "style", "line-height: inherit");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");
            builder.OpenElement(16, "span");
            builder.AddContent(17, context);
            builder.CloseElement();
        }));
        __builder.CloseComponent();
    }

    private void OnSelectionChanged(string theme)
    {
        // The theme name is lowercased before it is passed to the script.
        _module.InvokeVoidAsync("setTheme", theme.ToLower());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./js/site.color-scheme.js");
            // Writes the field directly rather than the property, so the loaded theme is not sent
            // back through setTheme.
            _selectedValue = await _module.InvokeAsync<string>("getTheme");
            // The field changed after rendering, so a re-render is requested to show the loaded
            // theme.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Any value outside the three known themes gets a fallback icon class.
    /// </summary>
    private string GetIcon(string theme) => theme switch
    {
        "dark" => "fa-moon",
        "auto" => "fa-circle-half-stroke",
        "light" => "fa-sun",
        _ => "fa-question-mark",
    };

    private string SelectedValue 
    {
        get => _selectedValue;
        set { _selectedValue = value; OnSelectionChanged(value); }
    }

    /// <summary>
    /// Releases the module only if it was imported; it stays null when no render ever completed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            await _module.DisposeAsync();
        }
    }
}
