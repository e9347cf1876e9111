/*
 * Renders a virtualized, searchable combo box for picking a print layout by its integer Id,
 * showing each entry's Name. Entries come from a PrintLayoutRepository built on the injected
 * database context factory. The base selector supplies Items, Value, ValueChanged, Enabled,
 * ReadOnly and InputId, which are bound here to the combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class PrintLayoutSelector : BaseSelector<SelectPrintLayoutDto>
{

    private PrintLayoutRepository _repo;
    
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Injected properties are set before OnInitialized runs, so the repository is built here
        // rather than in a constructor. It is assigned before base.OnInitialized, so any loading
        // the base starts there finds it ready.
        _repo = new PrintLayoutRepository(ContextFactory);
        base.OnInitialized();
    }

    protected override async Task<IEnumerable<SelectPrintLayoutDto>> LoadData(CancellationToken ct = default)
    {
        return await _repo.GetSelectorList(ct);
    }
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The integer arguments are Blazor sequence numbers. Each must stay fixed for its position
        // so that render diffing can match parameters between renders.
        __builder.OpenComponent<DxComboBox<SelectPrintLayoutDto, int>>(0);
        __builder.AddComponentParameter(1, "Data", Items);
        __builder.AddComponentParameter(2, "ListRenderMode", ListRenderMode.Virtual);
        __builder.AddComponentParameter(3, "ValueFieldName", "Id");
        __builder.AddComponentParameter(4, "TextFieldName", "Name");
        __builder.AddComponentParameter(5, "SearchMode", ListSearchMode.AutoSearch);
        __builder.AddComponentParameter(6, "Value", Value);
        __builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, ValueChanged));
        __builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<int>>)(() => Value));
        __builder.AddComponentParameter(9, "Enabled", Enabled);
        __builder.AddComponentParameter(10, "ReadOnly", ReadOnly);
        __builder.AddComponentParameter(11, "InputId", InputId);
        __builder.CloseComponent();
    }

}
