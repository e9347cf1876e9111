/*
 * Wraps a DevExpress combo box for choosing one location by integer Id or none, with null shown as
 * "Alle Standorte". OnInitializedAsync first reads the current user from the
 * AuthenticationStateProvider, then loads the options through LocationService.LoadSelectAsync,
 * passing that user. The chosen Id goes straight to the parent's ValueChanged, and this component
 * keeps no selection of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Components
{
    public class LocationNullSelector : ComponentBase
    {
        [Inject] private Services.LocationService Service { get; set; }
        [Inject] private AuthenticationStateProvider AuthState { get; set; }

        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public DevExpress.Blazor.DropDownDirection DropDownDirection { get; set; } = DevExpress.Blazor.DropDownDirection.Up;

        private IEnumerable<Location> _items;
        /// <summary>
        /// Assigned in OnInitializedAsync before LoadData runs, and handed to the service as the
        /// user whose locations are loaded.
        /// </summary>
        private ClaimsPrincipal _currentUser;

        protected override async Task OnInitializedAsync()
        {
            // Awaited first because LoadData reads _currentUser.
            var authState = await AuthState.GetAuthenticationStateAsync();
            _currentUser = authState.User;

            _items = await LoadData();
        }

        private async Task<IEnumerable<Location>> LoadData(CancellationToken ct = default)
        {
            return await Service.LoadSelectAsync(_currentUser, ct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DevExpress.Blazor.DxComboBox<Location, int?>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DevExpress.Blazor.DataEditorClearButtonDisplayMode.Auto);
            // Null while loading. Blazor renders once during the awaits, then again with the list.
            __builder.AddComponentParameter(2, "Data", _items);
            __builder.AddComponentParameter(3, "NullText", "Alle Standorte");
            __builder.AddComponentParameter(4, "ListRenderMode", DevExpress.Blazor.ListRenderMode.Virtual);
            __builder.AddComponentParameter(5, "ValueFieldName", "Id");
            __builder.AddComponentParameter(6, "TextFieldName", "Name");
            __builder.AddComponentParameter(7, "SearchMode", DevExpress.Blazor.ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(8, "Value", Value);
            // With the int? value type, clearing the editor sends null to the parent, and NullText
            // is shown again.
            __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
            __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int?>>)(() => Value));
            __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(12, "Enabled", Enabled);
            __builder.CloseComponent();
        }
    }
}
