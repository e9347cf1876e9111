/*
 * Location picker built on BaseSelector<Location> that binds a non-nullable integer Id, with a
 * configurable NullText that defaults to "Alle". It overrides OnInitializedAsync to capture the
 * current user from the AuthenticationStateProvider before running the base initialization. It
 * overrides LoadData to fetch options from LocationService.LoadSelectAsync for that user.
 * BuildRenderTree passes the inherited Items, Value, ValueChanged, ReadOnly and Enabled into a
 * DevExpress combo box.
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
    public class LocationSelector : BaseSelector<Location>
    {
        [Parameter] public string NullText { get; set; } = "Alle";

        [Inject] private Services.LocationService Service { get; set; }
        [Inject] private AuthenticationStateProvider AuthState { get; set; }

        private ClaimsPrincipal _currentUser;

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthState.GetAuthenticationStateAsync();
            // Assigned before the base initialization is awaited, since LoadData reads it whenever
            // it runs after this point.
            _currentUser = authState.User;

            await base.OnInitializedAsync();
        }

        protected override async Task<IEnumerable<Location>> LoadData(CancellationToken ct = default)
        {
            return await Service.LoadSelectAsync(_currentUser, ct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The value type is int rather than int?, so unlike LocationNullSelector this editor
            // cannot hand null to ValueChanged.
            __builder.OpenComponent<DevExpress.Blazor.DxComboBox<Location, int>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DevExpress.Blazor.DataEditorClearButtonDisplayMode.Auto);
            __builder.AddComponentParameter(2, "Data", Items);
            __builder.AddComponentParameter(3, "NullText", NullText);
            __builder.AddComponentParameter(4, "ListRenderMode", DevExpress.Blazor.ListRenderMode.Virtual);
            __builder.AddComponentParameter(5, "ValueFieldName", "Id");
            __builder.AddComponentParameter(6, "TextFieldName", "Name");
            __builder.AddComponentParameter(7, "SearchMode", DevExpress.Blazor.ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(8, "Value", Value);
            // The typed int callback is forwarded to the inherited ValueChanged, so the parent
            // owns the selected Id.
            __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int>(this, ValueChanged));
            __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int>>)(() => Value));
            __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(12, "Enabled", Enabled);
            __builder.CloseComponent();
        }
    }
}
