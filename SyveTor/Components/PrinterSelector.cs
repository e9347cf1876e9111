/*
 * Renders a printer picker: a virtualized, searchable combo box bound to printer Ids and filled
 * from PrinterService. The editor has a clear button and an extra refresh button. Pressing refresh
 * asks the service to add printers, reloads the base selector's data and re-renders, so the list
 * shows whatever that call added.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class PrinterSelector : BaseSelector<SelectPrinterDto>
{
    [Inject] private PrinterService Service { get; set; } = null!;

    protected override async Task<IEnumerable<SelectPrinterDto>> LoadData(CancellationToken ct = default)
    {
        return await Service.LoadSelectAsync(ct);
    }

    /// <summary>
    /// Order matters here. Printers are added first so that the following RefreshData reads a list
    /// that already contains them. StateHasChanged then goes through InvokeAsync so the re-render
    /// runs on the renderer's context.
    /// </summary>
    private async Task RefreshPrinters()
    {
        await Service.AddPrintersAsync();
        await RefreshData();
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DxComboBox<SelectPrinterDto, int>>(0);
        // Auto lets the user empty the selection from the editor.
        __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        __builder.AddComponentParameter(2, "Data", Items);
        __builder.AddComponentParameter(3, "DropDownDirection", DropDownDirection);
        __builder.AddComponentParameter(4, "ListRenderMode", ListRenderMode.Virtual);
        __builder.AddComponentParameter(5, "ValueFieldName", "Id");
        __builder.AddComponentParameter(6, "TextFieldName", "Name");
        __builder.AddComponentParameter(7, "SearchMode", ListSearchMode.AutoSearch);
        __builder.AddComponentParameter(8, "Value", Value);
        __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int>(this, ValueChanged));
        __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int>>)(() => Value));
        __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
        __builder.AddComponentParameter(12, "Enabled", Enabled);
        // Buttons is a render fragment that DxComboBox places inside its editor. Here it holds one
        // button whose Click runs RefreshPrinters. Its sequence numbers continue after the outer
        // builder's.
        __builder.AddComponentParameter(13, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<DxEditorButton>(14);
            buttons.AddComponentParameter(15, "IconCssClass", "fas fa-arrows-rotate");
            buttons.AddComponentParameter(16, "Tooltip", "Liste der Drucker aktualisieren");
            buttons.AddComponentParameter(17, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshPrinters));
            buttons.CloseComponent();
        }));
        __builder.CloseComponent();
    }

}
