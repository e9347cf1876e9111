/*
 * Wraps a DevExpress combo box for choosing a country by its integer Id from the list the injected
 * CountryService loads. OnInitializedAsync fills _items once through LoadData. BuildRenderTree
 * then hands that list, along with the parent's Value, ValueChanged, ReadOnly and Enabled,
 * straight to the combo box, so the selection lives with the parent rather than in this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Components
{
    public class CountrySelector : ComponentBase
    {
        [Inject] private Services.CountryService Service { get; set; }

        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public DevExpress.Blazor.DropDownDirection DropDownDirection { get; set; } = DevExpress.Blazor.DropDownDirection.Up;

        /// <summary>
        /// Null until the load finishes. Blazor renders once while OnInitializedAsync is still
        /// awaiting, so the combo box first receives null Data and only gets the list on the
        /// re-render after the await.
        /// </summary>
        private IEnumerable<ListCountryDto> _items;

        protected override async Task OnInitializedAsync()
        {
            _items = await LoadData();
        }

        /// <summary>
        /// OnInitializedAsync calls this without a token, so ct is CancellationToken.None there.
        /// </summary>
        private async Task<IEnumerable<ListCountryDto>> LoadData(CancellationToken ct = default)
        {
            return await Service.LoadAllAsync(ct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DevExpress.Blazor.DxComboBox<ListCountryDto, int?>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DevExpress.Blazor.DataEditorClearButtonDisplayMode.Auto);
            __builder.AddComponentParameter(2, "Data", _items);
            __builder.AddComponentParameter(3, "DropDownDirection", DropDownDirection);
            __builder.AddComponentParameter(4, "ListRenderMode", DevExpress.Blazor.ListRenderMode.Virtual);
            __builder.AddComponentParameter(5, "ValueFieldName", "Id");
            __builder.AddComponentParameter(6, "TextFieldName", "Name");
            __builder.AddComponentParameter(7, "SearchMode", DevExpress.Blazor.ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(8, "Value", Value);
            // Picks are forwarded to the parent's callback. Value changes only when the parent
            // re-renders this component with the new value.
            __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
            __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int?>>)(() => Value));
            __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(12, "Enabled", Enabled);
            __builder.CloseComponent();
        }
    }
}
