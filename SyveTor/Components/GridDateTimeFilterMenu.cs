/*
 * Renders a single nullable date editor showing SelectedValue, limited to MinDate through MaxDate,
 * with changes routed to DateChanged and the clear button shown automatically.
 */
using System;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components
{
    public partial class GridDateTimeFilterMenu : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxDateEdit<DateTime?>>(0);
            __builder.AddComponentParameter(1, "Date", SelectedValue);
            // The bound type is DateTime?, so a cleared editor passes null on to DateChanged.
            __builder.AddComponentParameter(2, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d => DateChanged(d)));
            __builder.AddComponentParameter(3, "MinDate", MinDate);
            __builder.AddComponentParameter(4, "MaxDate", MaxDate);
            __builder.AddComponentParameter(5, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            __builder.CloseComponent();
        }
    }
}
