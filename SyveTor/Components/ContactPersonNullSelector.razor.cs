/*
 * Provides a nullable person picker that lists non-deleted persons flagged CanHost. A null value
 * means nobody is chosen. The item query is built once in OnInitialized on the injected context
 * and handed to a combo box. Value and ValueChanged pass straight through, so the parent owns the
 * selected Id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DevExpress.Blazor;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using System.Linq.Expressions;

namespace SyveTor.Components;

public class ContactPersonNullSelector : ComponentBase
{
    [Parameter]
    public int? Value { get; set; }

    [Parameter]
    public EventCallback<int?> ValueChanged { get; set; }

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public DropDownDirection DropDownDirection { get; set; } = DropDownDirection.Up;

    [Inject] private ApplicationDbContext Context { get; set; }

    private IQueryable<Person> Items { get; set; }

    protected override void OnInitialized()
    {
        // Projects each person to a new Person with only Id, names and Department. The query is
        // deferred and runs when the combo box reads it.
        Items = Context.Persons.Where(p => p.IsDeleted == false && p.CanHost)
            .Select(p => new Person { Id = p.Id, FirstName = p.FirstName, LastName = p.LastName, Department = p.Department });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An int? value type lets the clear button reset the choice to null, which is shown as
        // "-".
        builder.OpenComponent<DxComboBox<Person, int?>>(0);
        builder.AddComponentParameter(1, "Data", Items);
        builder.AddComponentParameter(2, "NullText", "-");
        builder.AddComponentParameter(3, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.AddComponentParameter(4, "ListRenderMode", ListRenderMode.Virtual);
        builder.AddComponentParameter(5, "ValueFieldName", "Id");
        // The closed box shows only the last name, while the drop-down lists first and last names
        // as columns.
        builder.AddComponentParameter(6, "TextFieldName", "LastName");
        builder.AddComponentParameter(7, "SearchMode", ListSearchMode.AutoSearch);
        builder.AddComponentParameter(8, "Value", Value);
        // Changes go straight to the parent's callback, and Value is not updated here, so the
        // shown choice changes only when the parent passes the new Value back.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<int?>>)(() => Value));
        builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(12, "Enabled", Enabled);
        builder.AddComponentParameter(13, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<DxListEditorColumn>(0);
            columns.AddComponentParameter(1, "FieldName", "FirstName");
            columns.AddComponentParameter(2, "Caption", "Vorname");
            columns.CloseComponent();

            columns.OpenComponent<DxListEditorColumn>(3);
            columns.AddComponentParameter(4, "FieldName", "LastName");
            columns.AddComponentParameter(5, "Caption", "Nachname");
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
