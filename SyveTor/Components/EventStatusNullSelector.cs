/*
 * Wraps a DevExpress combo box that picks one EventStatus value or none, with null shown as
 * "Alle". The options are EnumWrapper<EventStatus> items built once in OnInitialized. Each
 * wrapper's Type field is the bound value and DisplayText is the text field. The chosen value goes
 * straight to the parent's ValueChanged, and every list item is drawn as an EventStatusIcon
 * followed by the enum's display name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SyveTor.Components
{
    public class EventStatusNullSelector : ComponentBase
    {
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public EventStatus? Value { get; set; }
        [Parameter] public EventCallback<EventStatus?> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public DevExpress.Blazor.DropDownDirection DropDownDirection { get; set; } = DevExpress.Blazor.DropDownDirection.Up;

        private IEnumerable<EnumWrapper<EventStatus>> _items;

        protected override void OnInitialized()
        {
            // Built synchronously, so the list is already set for the first render.
            _items = EnumWrapper<EventStatus>.GetValues(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DevExpress.Blazor.DxComboBox<EnumWrapper<EventStatus>, EventStatus?>>(0);
            __builder.AddComponentParameter(1, "ClearButtonDisplayMode", DevExpress.Blazor.DataEditorClearButtonDisplayMode.Auto);
            __builder.AddComponentParameter(2, "Data", _items);
            __builder.AddComponentParameter(3, "NullText", "Alle");
            __builder.AddComponentParameter(4, "ListRenderMode", DevExpress.Blazor.ListRenderMode.Virtual);
            __builder.AddComponentParameter(5, "SearchMode", DevExpress.Blazor.ListSearchMode.AutoSearch);
            __builder.AddComponentParameter(6, "Value", Value);
            __builder.AddComponentParameter(7, "ValueFieldName", "Type");
            __builder.AddComponentParameter(8, "TextFieldName", "DisplayText");
            __builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<EventStatus?>(this, ValueChanged));
            // Identifies the bound Value property so that form validation can match messages to
            // this editor.
            __builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<EventStatus?>>)(() => Value));
            __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            __builder.AddComponentParameter(12, "Enabled", Enabled);
            // Each option renders the icon for its status, a space, then EnumHelper's display name
            // for context.Type. The editor's own text comes from DisplayText via TextFieldName.
            __builder.AddAttribute(13, "ItemTemplate", (RenderFragment<EnumWrapper<EventStatus>>)(context => __builder2 =>
            {
                __builder2.OpenComponent<SyveTor.Components.EventStatusIcon>(14);
                __builder2.AddComponentParameter(15, "State", context.Type);
                __builder2.CloseComponent();
                __builder2.AddContent(16, " ");
                __builder2.AddContent(17, EnumHelper.GetDisplayName(context.Type));
            }));
            __builder.CloseComponent();
        }
    }
}
