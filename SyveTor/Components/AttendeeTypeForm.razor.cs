/*
 * Edits one attendee type through a Blazor component whose UI is built by hand with
 * RenderTreeBuilder rather than Razor markup. The lists of documents and accesses to choose from
 * are fetched once on initialization. The record itself is reloaded from AttendeeTypeService into
 * a fresh DTO and EditContext every time parameters are set. BuildRenderTree shows a Loading
 * placeholder until that context exists, then an EditForm whose DevExpress layout holds a general
 * tab, a documents tab and a license-gated access tab, each editor writing straight into the
 * shared DTO. Saving runs through Submit, from the form's valid submit or from a caller, and every
 * outcome is reported by toast.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.License;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using SyveTor.Services;

namespace SyveTor.Components;

public class AttendeeTypeForm : ComponentBase
{
    /// <summary>
    /// Zero stands for a record that has not been saved yet; Submit overwrites it with the id
    /// returned by the first successful save.
    /// </summary>
    [Parameter] public int Id { get; set; }
    [Parameter] public bool ShowButtons { get; set; } = true;
    [Parameter] public bool Enabled { get; set; } = true;

    [Inject] private ToastService Toaster { get; set; }
    [Inject] private AttendeeTypeService Service { get; set; }

    /// <summary>
    /// Stays null until the first load succeeds, and BuildRenderTree tests exactly that to choose
    /// between the placeholder and the form. It is public, so code holding this component can read
    /// its modified and validation state.
    /// </summary>
    public EditContext Ctx { get; private set; }
    /// <summary>
    /// Every editor callback mutates this object in place; LoadValue replaces it wholesale,
    /// dropping any edits not yet saved.
    /// </summary>
    private AttendeeTypeEditDto _value;
    /// <summary>
    /// These two lists are cached for the component's lifetime, so a change of Id reuses them
    /// instead of fetching them again.
    /// </summary>
    private List<Document> _allDocuments;
    private List<SelectAccessDto> _allAccesses;

    /// <summary>
    /// Wraps the DTO's document list so the document selector's changes also reach the EditContext.
    /// </summary>
    private List<Document> Documents
    {
        get => _value?.Documents;
        set
        {
            // The selector has no expression bound to it, so the field is reported to the
            // EditContext here; that marks the context modified, which shows the unsaved-changes
            // warning and can enable the save button.
            _value.Documents = value;
            Ctx.NotifyFieldChanged(Ctx.Field(nameof(_value.Documents)));
        }
    }

    private IEnumerable<SelectAccessDto> Accesses
    {
        get => _value?.Accesses;
        set
        {
            // The selection arrives as an IEnumerable and is materialized before storing, so the
            // value passed in must not be null.
            _value.Accesses = value.ToList();
            Ctx.NotifyFieldChanged(Ctx.Field(nameof(_value.Accesses)));
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The null checks keep each list from being fetched a second time if this runs again while
        // the list is already present.
        if (_allDocuments == null)
            _allDocuments = await Service.GetAllDocuments();

        if (_allAccesses == null)
            _allAccesses = await Service.GetAllAccesses();

        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on first render and on every later parameter update, so the form is rebuilt from
        // the service's copy each time, even when Id did not change.
        await LoadValue(Id);
        await base.OnParametersSetAsync();
    }

    private async Task LoadValue(int id)
    {
        try
        {
            // The DTO is assigned before the context is created around it, so the form never binds
            // to a context whose model is a different object.
            _value = await Service.CreateEditDto(Id);
            Ctx = new EditContext(_value);
        }
        catch (Exception ex)
        {
            // On failure both the DTO and the context keep their previous values; on a first load
            // that means Ctx stays null and the Loading placeholder remains.
            Toaster.ShowError(ex.Message);
        }
    }

    public async Task<int> Submit()
    {
        try
        {
            // The DTO goes to the service together with the current Id; the returned id is only
            // used when the record was new.
            var id = await Service.SaveEditDto(Id, _value);
            // Resetting the modified flags hides the unsaved-changes warning and disables the save
            // button until the next edit.
            Ctx.MarkAsUnmodified();

            // Storing the new id means later saves pass a nonzero Id for the record just created.
            if (Id == 0) Id = id;
            Toaster.ShowInfo("Besuchertyp erfolgreich gespeichert.");
            // The result is the DTO's own Id, not the id the service returned.
            return _value.Id;
        }
        catch (Exception ex)
        {
            Toaster.ShowError(ex.Message);
        }

        // Zero is returned only when saving threw, after the error toast has been shown.
        return 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until LoadValue has succeeded once, nothing else can render, because every editor
        // dereferences the DTO.
        if (Ctx == null)
        {
            builder.OpenComponent<Loading>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<EditForm>(1);
        builder.AddComponentParameter(2, "EditContext", Ctx);
        // Clicking the save button submits the form, and only a submit that passes validation
        // reaches Submit.
        builder.AddComponentParameter(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () => Submit()));
        // The form's context argument is ignored; RenderForm reads the Ctx field, which is the
        // same context given to the EditForm.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(_ => RenderForm));
        builder.CloseComponent();

        // The warning is placed after the form, so it is re-evaluated on each render of this
        // component.
        if (Ctx.IsModified())
            builder.AddMarkupContent(5, "<span class=\"text-danger\">Ungespeicherte Änderungen!</span>");
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        // Must sit inside the EditForm so data annotation rules on the DTO feed the
        // ValidationMessage components added per field.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayout>(1);
        builder.AddComponentParameter(2, "CaptionPosition", CaptionPosition.Horizontal);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderLayout);
        builder.CloseComponent();
    }

    private void RenderLayout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutTabPages>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderTabPages);
        builder.CloseComponent();

        // A caller that hides the buttons can still save by calling Submit itself.
        if (ShowButtons)
        {
            builder.OpenComponent<DxFormLayoutItem>(2);
            builder.AddComponentParameter(3, "ColSpanMd", 12);
            builder.AddAttribute(4, "Template", (RenderFragment<object>)(_ => RenderButtons));
            builder.CloseComponent();
        }
    }

    private void RenderTabPages(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutTabPage>(0);
        builder.AddComponentParameter(1, "Caption", "Allgemein");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderGeneralTab);
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutTabPage>(3);
        builder.AddComponentParameter(4, "Caption", "Dokumente");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderDocumentsTab);
        builder.CloseComponent();

        // The access tab is handed to LicenseView as child content for the SaltoConnect module, so
        // whether it appears is decided by LicenseView.
        builder.OpenComponent<LicenseView>(6);
        builder.AddComponentParameter(7, "Module", ApplicationModule.SaltoConnect);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderAccessTab);
        builder.CloseComponent();
    }

    private void RenderGeneralTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "Caption", "Name");
        builder.AddComponentParameter(2, "ColSpanSm", 4);
        builder.AddAttribute(3, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<DxTextBox>(0);
            b.AddComponentParameter(1, "Text", _value.Name);
            b.AddComponentParameter(2, "TextChanged", EventCallback.Factory.Create<string>(this, v => _value.Name = v));
            b.AddComponentParameter(3, "TextExpression", (Expression<Func<string>>)(() => _value.Name));
            b.CloseComponent();
            // The helper takes two sequence numbers, 4 and 5 here, following the text box's 0 to 3
            // within this fragment.
            AddValidationMessage(b, 4, () => _value.Name);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(4);
        builder.AddComponentParameter(5, "Caption", "Ausweislayout");
        builder.AddComponentParameter(6, "ColSpanMd", 4);
        builder.AddAttribute(7, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<PrintLayoutSelector>(0);
            b.AddComponentParameter(1, "Value", _value.DefaultLayoutId);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<int>(this, v => _value.DefaultLayoutId = v));
            b.CloseComponent();
            AddValidationMessage(b, 3, () => _value.DefaultLayoutId);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(8);
        builder.AddComponentParameter(9, "ColSpanMd", 4);
        // A CaptionTemplate replaces the plain Caption so that an info popup can stand beside the
        // label text.
        builder.AddAttribute(10, "CaptionTemplate", (RenderFragment)(b =>
        {
            b.AddMarkupContent(0, "<label class=\"dxbl-fl-cpt dxbl-text\">Standort</label>");
            b.OpenComponent<InfoPopup>(1);
            b.AddComponentParameter(2, "Hint", "Infos");
            b.AddAttribute(3, "ChildContent", (RenderFragment)(p =>
            {
                p.AddMarkupContent(0, "<p>Wenn Sie einen Standort angeben, dann ist der Besuchertyp nur für diesen Standort verfügbar.</p>");
                p.AddMarkupContent(1, "<p>Das betrifft aber nur die Auswahl des Besuchertyps beim manuellen Anlegen eines Termins. In der Konfiguration der Geräte wird diese Einschränkung nicht berücksichtigt.</p>");
            }));
            b.CloseComponent();
        }));
        builder.AddAttribute(11, "Template", (RenderFragment<object>)(_ => b =>
        {
            // The selector works on a nullable id, and null leaves the attendee type free of any
            // location.
            b.OpenComponent<LocationNullSelector>(0);
            b.AddComponentParameter(1, "Value", _value.LocationId);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _value.LocationId = v));
            b.CloseComponent();
            AddValidationMessage(b, 3, () => _value.LocationId);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(12);
        builder.AddComponentParameter(13, "Caption", "Gesperrt");
        builder.AddComponentParameter(14, "ColSpanSm", 4);
        builder.AddAttribute(15, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<DxCheckBox<bool>>(0);
            b.AddComponentParameter(1, "CheckType", CheckType.Checkbox);
            b.AddComponentParameter(2, "Checked", _value.IsBlocked);
            b.AddComponentParameter(3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _value.IsBlocked = v));
            b.AddComponentParameter(4, "CheckedExpression", (Expression<Func<bool>>)(() => _value.IsBlocked));
            b.CloseComponent();
            AddValidationMessage(b, 5, () => _value.IsBlocked);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(16);
        builder.AddComponentParameter(17, "Caption", "Standard");
        builder.AddComponentParameter(18, "ColSpanSm", 4);
        builder.AddAttribute(19, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<DxCheckBox<bool>>(0);
            b.AddComponentParameter(1, "CheckType", CheckType.Checkbox);
            b.AddComponentParameter(2, "Checked", _value.IsDefault);
            b.AddComponentParameter(3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _value.IsDefault = v));
            b.AddComponentParameter(4, "CheckedExpression", (Expression<Func<bool>>)(() => _value.IsDefault));
            b.CloseComponent();
            AddValidationMessage(b, 5, () => _value.IsDefault);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(20);
        builder.AddComponentParameter(21, "Caption", "Standard Termin Startzeit");
        builder.AddComponentParameter(22, "ColSpanSm", 3);
        builder.AddComponentParameter(23, "BeginRow", true);
        builder.AddAttribute(24, "Template", (RenderFragment<object>)(_ => b =>
        {
            // The nullable TimeSpan, together with the clear button, lets the default start time
            // be left empty.
            b.OpenComponent<DxTimeEdit<TimeSpan?>>(0);
            b.AddComponentParameter(1, "DisplayFormat", "t");
            b.AddComponentParameter(2, "ScrollPickerFormat", "H|m");
            b.AddComponentParameter(3, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            b.AddComponentParameter(4, "Time", _value.DefaultStartDate);
            b.AddComponentParameter(5, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, v => _value.DefaultStartDate = v));
            b.AddComponentParameter(6, "TimeExpression", (Expression<Func<TimeSpan?>>)(() => _value.DefaultStartDate));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(25);
        builder.AddComponentParameter(26, "Caption", "Standard Termin Endezeit");
        builder.AddComponentParameter(27, "ColSpanSm", 3);
        builder.AddAttribute(28, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<DxTimeEdit<TimeSpan?>>(0);
            b.AddComponentParameter(1, "DisplayFormat", "t");
            b.AddComponentParameter(2, "ScrollPickerFormat", "H|m");
            b.AddComponentParameter(3, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            b.AddComponentParameter(4, "Time", _value.DefaultEndDate);
            b.AddComponentParameter(5, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, v => _value.DefaultEndDate = v));
            b.AddComponentParameter(6, "TimeExpression", (Expression<Func<TimeSpan?>>)(() => _value.DefaultEndDate));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(29);
        builder.AddComponentParameter(30, "ColSpanSm", 6);
        builder.AddAttribute(31, "CaptionTemplate", (RenderFragment)(b =>
        {
            b.AddMarkupContent(0, "<label class=\"dxbl-fl-cpt dxbl-text\">Standard Ansprechpartner</label>");
            b.OpenComponent<InfoPopup>(1);
            b.AddComponentParameter(2, "Hint", "Infos");
            b.AddAttribute(3, "ChildContent", (RenderFragment)(p =>
            {
                p.AddMarkupContent(0, "<p>Wenn Sie einen Standard Ansprechpartner für diesen Besuchertyp definieren, dann wird dieser automatisch vorausgewählt, wenn manuell ein Termin angelegt wird.</p>");
                p.AddMarkupContent(1, "<p>Meldet sich ein Besucher selber über ein Terminal oder Ähnliches an, dann wird die Auswahl des Ansprechpartners übersprungen.</p>");
            }));
            b.CloseComponent();
        }));
        builder.AddAttribute(32, "Template", (RenderFragment<object>)(_ => b =>
        {
            // Like the location, the default contact person is optional; this item has no
            // validation message attached.
            b.OpenComponent<ContactPersonNullSelector>(0);
            b.AddComponentParameter(1, "Value", _value.DefaultContactPersonId);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _value.DefaultContactPersonId = v));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDocumentsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "Caption", "Dokumente");
        builder.AddComponentParameter(2, "ColSpanMd", 12);
        builder.AddAttribute(3, "Template", (RenderFragment<object>)(_ => b =>
        {
            b.OpenComponent<Alert>(0);
            b.AddComponentParameter(1, "Level", Alert.AlertLevel.Info);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(a =>
                a.AddMarkupContent(0, "Wählen Sie hier die Belehrungen aus, die für diesen Besuchertyp verpflichtend sein sollen.")));
            b.CloseComponent();

            // Data is the full list fetched at initialization, while Documents is the current
            // selection that the setter above keeps in sync with the EditContext.
            b.OpenComponent<DocumentSelector>(3);
            b.AddComponentParameter(4, "Data", _allDocuments);
            b.AddComponentParameter(5, "Documents", Documents);
            b.AddComponentParameter(6, "DocumentsChanged", EventCallback.Factory.Create<List<Document>>(this, v => Documents = v));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAccessTab(RenderTreeBuilder builder)
    {
        // This method opens its own tab page because LicenseView wraps the whole page, so without
        // a license the tab itself disappears, not just its content.
        builder.OpenComponent<DxFormLayoutTabPage>(0);
        builder.AddComponentParameter(1, "Caption", "Zutritt");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<DxFormLayoutItem>(0);
            page.AddComponentParameter(1, "Caption", "Zutrittsbereiche");
            page.AddComponentParameter(2, "ColSpanMd", 12);
            page.AddAttribute(3, "Template", (RenderFragment<object>)(_ => b =>
            {
                b.OpenComponent<AccessSelector>(0);
                // AccessSelector gets the loaded list itself. This depends on _allAccesses having
                // been loaded in OnInitializedAsync.
                b.AddComponentParameter(1, "Items", _allAccesses);
                b.AddComponentParameter(2, "SelectedItems", Accesses);
                b.AddComponentParameter(3, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<SelectAccessDto>>(this, v => Accesses = v));
                b.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-right");
        builder.OpenComponent<DxButton>(2);
        // Saving is offered only when something changed and the whole model validates; Validate
        // runs during every render of the buttons.
        builder.AddComponentParameter(3, "Enabled", Ctx.IsModified() && Ctx.Validate());
        builder.AddComponentParameter(4, "RenderStyle", ButtonRenderStyle.Primary);
        // The button does not call Submit directly; it submits the surrounding EditForm, whose
        // valid submit callback does.
        builder.AddComponentParameter(5, "SubmitFormOnClick", true);
        builder.AddComponentParameter(6, "Text", "Speichern");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses two consecutive sequence numbers, sequence and sequence plus one, and T is inferred
    /// from the field expression, so for example a nullable int field yields a ValidationMessage of
    /// nullable int.
    /// </summary>
    private static void AddValidationMessage<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field)
    {
        builder.OpenComponent<ValidationMessage<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }
}
