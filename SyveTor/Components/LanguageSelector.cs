/*
 * Wraps a DevExpress combo box for choosing a language by integer Id from the list the injected
 * LanguageService loads, drawing each option as a flag image beside the language's names.
 * OnInitializedAsync fills _items once through LoadData. BuildRenderTree passes the list and the
 * parent's Value, ValueChanged, ReadOnly and Enabled to the combo box. Each element in the item
 * template carries the CssScope attribute so the component's scoped styles reach that markup.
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
    public class LanguageSelector : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute on every element of the item template, because rules in
        /// an isolated stylesheet only match elements carrying their scope attribute.
        /// </summary>
        private const string CssScope = "b-z2wdoujijv";

        [Inject] private Services.LanguageService Service { get; set; }

        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public DevExpress.Blazor.DropDownDirection DropDownDirection { get; set; } = DevExpress.Blazor.DropDownDirection.Up;

        /// <summary>
        /// Null until the load finishes, so the first render passes null Data and the list appears
        /// after OnInitializedAsync completes.
        /// </summary>
        private IEnumerable<ListLanguageDto> _items;

        protected override async Task OnInitializedAsync()
        {
            _items = await LoadData();
        }

        private async Task<IEnumerable<ListLanguageDto>> LoadData(CancellationToken ct = default)
        {
            return await Service.LoadAllAsync(ct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DevExpress.Blazor.DxComboBox<ListLanguageDto, int?>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DevExpress.Blazor.DataEditorClearButtonDisplayMode.Auto);
            __builder.AddComponentParameter(2, "Data", _items);
            __builder.AddComponentParameter(3, "ListRenderMode", DevExpress.Blazor.ListRenderMode.Virtual);
            __builder.AddComponentParameter(4, "ValueFieldName", "Id");
            // The input text and search use the DTO's DisplayName. The dropdown rows instead show
            // the culture names from the item template.
            __builder.AddComponentParameter(5, "TextFieldName", "DisplayName");
            __builder.AddComponentParameter(6, "SearchMode", DevExpress.Blazor.ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(7, "Value", Value);
            __builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
            __builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<int?>>)(() => Value));
            __builder.AddComponentParameter(10, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(11, "Enabled", Enabled);
            __builder.AddAttribute(12, "ItemTemplate", (RenderFragment<ListLanguageDto>)(context => __builder2 =>
            {
                __builder2.OpenElement(13, "div");
                __builder2.AddAttribute(14, "class", "combobox-item-template");
                __builder2.AddAttribute(15, CssScope);

                __builder2.OpenElement(16, "img");
                __builder2.AddAttribute(17, "class", "tag-template-img");
                // Flag path built from the locale: for example, Locale "de" gives
                // "img/flags/de.png". The locale is also the alt text, and the culture's native
                // name is the tooltip.
                __builder2.AddAttribute(18, "src", "img/flags/" + context.Locale + ".png");
                __builder2.AddAttribute(19, "alt", context.Locale);
                __builder2.AddAttribute(20, "title", context.Culture.NativeName);
                // Falls back to invalid.png when the flag fails to load. Clearing onerror first
                // stops a loop if the fallback image is missing too.
                __builder2.AddAttribute(21, "onerror", "this.onerror=null; this.src='img/flags/invalid.png'");
                __builder2.AddAttribute(22, CssScope);
                __builder2.CloseElement();

                __builder2.OpenElement(24, "div");
                __builder2.AddAttribute(25, "class", "combobox-item-template-text");
                __builder2.AddAttribute(26, CssScope);

                // The first line shows the culture's display name, and the subline below it shows
                // its native name.
                __builder2.OpenElement(27, "span");
                __builder2.AddAttribute(28, CssScope);
                __builder2.AddContent(29, context.Culture.DisplayName);
                __builder2.CloseElement();

                __builder2.OpenElement(31, "span");
                __builder2.AddAttribute(32, "class", "combobox-item-template-subline");
                __builder2.AddAttribute(33, CssScope);
                __builder2.AddContent(34, context.Culture.NativeName);
                __builder2.CloseElement();

                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }
}
