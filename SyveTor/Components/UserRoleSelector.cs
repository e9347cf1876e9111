/*
 * Renders a searchable combo box of all roles whose selected item is kept in two-way sync with the
 * Value parameter. Roles are read once at initialization from a UserService scoped to this
 * component's lifetime. Every selection, including the initial match, passes through SelectedItem,
 * whose setter updates Value and raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Services.Authorization;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class UserRoleSelector : OwningComponentBase<UserService>
{
    private RoleDto _selectedItem;
    private IList<RoleDto> _items;

    private IList<RoleDto> LoadData()
    {
        return Service.RoleRepository.GetAllRolesAsList();
    }

    private RoleDto SelectedItem
    {
        get => _selectedItem;
        // Routing every assignment through OnChange keeps Value and the parent's binding in step
        // with the combo box.
        set
        {
            _selectedItem = value;
            OnChange(value);
        }
    }

    [Parameter] public RoleDto Value { get; set; }

    [Parameter] public EventCallback<RoleDto> ValueChanged { get; set; }

    protected override void OnInitialized()
    {
        _items = LoadData();
        // Value must be non-null here, since its Id is read. Matching by Id selects the instance
        // held in _items. When nothing matches, FirstOrDefault yields null, and that null is still
        // pushed to ValueChanged.
        SelectedItem = _items.FirstOrDefault(p => p.Id == Value.Id);
    }

    private void OnChange(RoleDto value)
    {
        Value = value;
        ValueChanged.InvokeAsync(value);
    }
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DxComboBox<RoleDto, RoleDto>>(0);
        __builder.AddComponentParameter(1, "Data", _items);
        __builder.AddComponentParameter(2, "ListRenderMode", ListRenderMode.Virtual);
        __builder.AddComponentParameter(3, "TextFieldName", "Name");
        __builder.AddComponentParameter(4, "SearchMode", ListSearchMode.AutoSearch);
        __builder.AddComponentParameter(5, "Value", SelectedItem);
        // The combo box's value type is RoleDto itself, so the whole selected object flows back
        // through SelectedItem.
        __builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<RoleDto>(this, value => SelectedItem = value));
        __builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<RoleDto>>)(() => SelectedItem));
        __builder.CloseComponent();
    }

}
