/*
 * Wraps a DevExpress combo box for choosing a printer by integer Id or none, with null shown as
 * "-". OnInitializedAsync reads the authentication state into _currentUser, then fills _items
 * through LoadData, which asks PrinterService.LoadSelectAsync for SelectPrinterDto options. The
 * chosen Id is forwarded directly to the parent's ValueChanged, and the Name field supplies the
 * displayed text.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Components
{
    public class PrinterNullSelector : ComponentBase
    {
        [Inject] private Services.PrinterService Service { get; set; }
        [Inject] private AuthenticationStateProvider AuthState { get; set; }

        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public DropDownDirection DropDownDirection { get; set; } = DropDownDirection.Up;

        /// <summary>
        /// Null until OnInitializedAsync finishes, so the combo box first renders without data.
        /// </summary>
        private IEnumerable<SelectPrinterDto> _items;
        private ClaimsPrincipal _currentUser;

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthState.GetAuthenticationStateAsync();
            _currentUser = authState.User;

            _items = await LoadData();
        }

        /// <summary>
        /// Calls the service with only the token. OnInitializedAsync passes none, so ct is
        /// CancellationToken.None.
        /// </summary>
        private async Task<IEnumerable<SelectPrinterDto>> LoadData(CancellationToken ct = default)
        {
            return await Service.LoadSelectAsync(ct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxComboBox<SelectPrinterDto, int?>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            __builder.AddComponentParameter(2, "Data", _items);
            __builder.AddComponentParameter(3, "NullText", "-");
            __builder.AddComponentParameter(4, "ListRenderMode", ListRenderMode.Virtual);
            __builder.AddComponentParameter(5, "ValueFieldName", "Id");
            __builder.AddComponentParameter(6, "TextFieldName", "Name");
            __builder.AddComponentParameter(7, "SearchMode", ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(8, "Value", Value);
            __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
            // Identifies the bound Value so that form validation can attach messages to this
            // editor.
            __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int?>>)(() => Value));
            __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(12, "Enabled", Enabled);
            __builder.CloseComponent();
        }
    }
}
