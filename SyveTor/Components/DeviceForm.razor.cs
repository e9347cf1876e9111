/*
 * Renders and submits an edit form for a single device, built directly in C# through a
 * RenderTreeBuilder. On initialization it reads the license's open-device count, loads all
 * languages, then loads an edit DTO for `Id` and wraps it in an EditContext. BuildRenderTree shows
 * a loading placeholder until that context exists, then gates the form on the license count. The
 * form's fields write straight into `_value`, so `_value` and `Ctx` form the shared state that
 * every render method, validator and Submit work on. Submit saves the DTO, resets the modified
 * flag and navigates to the saved device's edit route.
 */
using Blazored.FluentValidation;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SyveTor.Components;

public class DeviceForm : ComponentBase
{
    /// <summary>
    /// Open device slots reported by the license service, read once at initialization.
    /// BuildRenderTree uses it to decide whether a new device may be created and whether a license
    /// warning is shown.
    /// </summary>
    private int _openItems;

    [Parameter]
    public int Id { get; set; }

    [Inject]
    private Services.ToastService Toaster { get; set; }

    [Inject]
    private Services.DeviceService Service { get; set; }

    [Inject]
    private Services.LanguageService LanguageService { get; set; }

    [Inject]
    private Services.LicenseService LicenseService { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; }

    [Parameter]
    public bool ShowButtons { get; set; } = true;

    /// <summary>
    /// Passed to each editor's Enabled parameter. The self-check-in editors additionally require
    /// the SelfCheckin role.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Stays null until LoadValue succeeds; BuildRenderTree treats null as "still loading". It must
    /// be rebuilt whenever `_value` is replaced, because validation and the modified flag are
    /// tracked against that exact model instance.
    /// </summary>
    private EditContext Ctx { get; set; }

    /// <summary>
    /// Items for the role combo box; their DisplayText and Type members are bound as the combo's
    /// text and value fields.
    /// </summary>
    IList<EnumWrapper<DeviceRole>> DeviceRoleValues { get; } = EnumWrapper<DeviceRole>.GetValues(false);

    private IReadOnlyCollection<ListLanguageDto> _languages = new List<ListLanguageDto>();

    private EditDeviceDto _value;

    /// <summary>
    /// Adapts the DTO's language list to the IEnumerable the tag box binds to. The getter returns
    /// the DTO list as is. The setter copies the incoming sequence into a new list and turns null
    /// into an empty list, so `_value.Languages` is not set to null from here.
    /// </summary>
    private IEnumerable<ListLanguageDto> SelectedLanguages
    {
        get => _value.Languages;
        set => _value.Languages = value?.ToList()
                                  ?? new List<ListLanguageDto>() ;
    }
    
    public bool TextHelpPopupVisible { get; set; }

    /// <summary>
    /// Order matters: the license count and languages are ready before LoadValue assigns `Ctx`, and
    /// `Ctx` is what ends the loading state. While these awaits are pending, Blazor renders with
    /// `Ctx` still null, so only the Loading component appears.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _openItems = LicenseService.GetOpenDevices();
        _languages = await LanguageService.LoadAllAsync();
        await LoadValue(Id);
    }

    /// <summary>
    /// Asks the device service for an edit DTO for the component's `Id` parameter, then builds the
    /// EditContext around it.
    /// </summary>
    private async Task LoadValue(int id)
    {
        try
        {
            _value = await Service.CreateEditDto(Id);
            // The context is created only after the DTO arrives, so field expressions such as `()
            // => _value.Name` resolve against the same model the context tracks.
            Ctx = new EditContext(_value);
        }
        catch (Exception e)
        {
            // On failure `Ctx` is never assigned on the first load, so the component keeps
            // rendering the Loading placeholder and the error appears only as a toast.
            Toaster.ShowError(e.Message);
        }
    }

    /// <summary>
    /// Runs as the EditForm's OnValidSubmit handler, so it is reached only after the form's
    /// validators pass. It returns the id from SaveEditDto on success and 0 when saving throws.
    /// </summary>
    public async Task<int> Submit()
    {
        try
        {
            var id = await Service.SaveEditDto(Id, _value);
            // Clears the modified state so the Save button, enabled only while the context is
            // modified and valid, turns off again until the next edit.
            Ctx.MarkAsUnmodified();
            Toaster.ShowInfo("Gerät erfolgreich gespeichert.");
            // Navigates to the edit route of the returned id. After creating a new device (`Id`
            // 0), the URL then points at the stored record.
            Nav.NavigateTo($"edit/device/{id}");
            return id;
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.Message);
        }

        // Reached only after an exception was toasted; callers can treat 0 as "not saved".
        return 0;
    }

    /// <summary>
    /// Chooses what to show from `Ctx`, `_value.Id` and `_openItems`. For example, a new device
    /// with `_openItems` 1 gets the warning and the form. With 0 it gets only the warning. An
    /// existing device always gets the form, plus the warning only if its Id is 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null means LoadValue has not finished or has failed; nothing below may touch `_value` in
        // that state.
        if (Ctx == null)
        {
            builder.OpenComponent<Loading>(249);
            builder.CloseComponent();
            return;
        }

        // Shown only when creating (`_value.Id` 0) and at most one open slot remains. The count
        // goes into the warning's Count parameter.
        if (_value.Id == 0 && _openItems <= 1)
        {
            builder.OpenComponent<LicenseWarning>(0);
            builder.AddComponentParameter(1, "Count", _openItems);
            builder.CloseComponent();
        }

        // An existing device is always editable. A new one needs at least one open slot, so with
        // `_openItems` 0 no form is rendered.
        if (_value.Id > 0 || _openItems > 0)
        {
            builder.OpenComponent<EditForm>(2);
            builder.AddComponentParameter(3, "EditContext", Ctx);
            // Submit is wrapped as an EventCallback whose receiver is this component, so the
            // component re-renders after the save completes.
            builder.AddComponentParameter(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            // The EditForm passes its context to the fragment, but the lambda ignores it; the
            // content reads `Ctx` directly, which is the same context given to the form.
            builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(editFormContext => RenderFormContent));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Registers two validators on the form's context, then the DevExpress layout holding all
    /// fields. Both validators feed the same validation message store read by the ValidationMessage
    /// components.
    /// </summary>
    private void RenderFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(6);
        builder.CloseComponent();
        // Runs alongside the data-annotation validator. Messages from either one show up under the
        // matching field.
        builder.OpenComponent<FluentValidationValidator>(8);
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayout>(10);
        builder.AddComponentParameter(11, "CaptionPosition", CaptionPosition.Vertical);
        // Cast to RenderFragment so the method group can be passed as the layout's child content.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)RenderLayoutContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the two tab pages and the optional Save row. The tab pages use separate ranges of
    /// sequence numbers, keeping each call site's number fixed across renders as Blazor's diffing
    /// needs.
    /// </summary>
    private void RenderLayoutContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutTabPages>(13);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<DxFormLayoutTabPage>(15);
            tabs.AddComponentParameter(16, "Caption", "Basis");
            tabs.AddAttribute(17, "ChildContent", (RenderFragment)RenderBasePage);
            tabs.CloseComponent();

            tabs.OpenComponent<DxFormLayoutTabPage>(173);
            tabs.AddComponentParameter(174, "Caption", "Texte");
            tabs.AddAttribute(175, "ChildContent", (RenderFragment)RenderTextPage);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();

        // Lets a host embed the form without its own Save button.
        if (ShowButtons)
        {
            builder.OpenComponent<DxFormLayoutItem>(239);
            builder.AddComponentParameter(240, "ColSpanMd", 12);
            // The template ignores the layout context argument and builds the button row from
            // component state.
            builder.AddAttribute(241, "Template", (RenderFragment<object>)(formLayoutContext => item =>
            {
                item.OpenElement(242, "div");
                item.AddAttribute(243, "class", "text-right");
                item.OpenComponent<DxButton>(244);
                // Evaluated on every render of this row. Validate runs all registered validators,
                // so an edited field can show validation messages before the user presses Save.
                item.AddComponentParameter(245, "Enabled", Ctx.IsModified() && Ctx.Validate());
                item.AddComponentParameter(246, "RenderStyle", ButtonRenderStyle.Primary);
                // The button submits the enclosing EditForm, which routes through validation to
                // OnValidSubmit and Submit.
                item.AddComponentParameter(247, "SubmitFormOnClick", true);
                item.AddComponentParameter(248, "Text", "Speichern");
                item.CloseComponent();
                item.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders the basic settings. Each editor pushes changes into `_value` through an
    /// EventCallback tied to this component, so the component re-renders afterwards and
    /// role-dependent Enabled flags are recomputed. For example, switching the role to SelfCheckin
    /// enables the badge, printer and timeout editors on the next render.
    /// </summary>
    private void RenderBasePage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutItem>(18);
        builder.AddComponentParameter(19, "Caption", "Name");
        builder.AddComponentParameter(20, "ColSpanMd", 6);
        AddTemplate(builder, 21, item =>
        {
            item.OpenComponent<DxTextBox>(22);
            item.AddComponentParameter(23, "Enabled", Enabled);
            item.AddComponentParameter(24, "Text", _value.Name);
            item.AddComponentParameter(25, "TextChanged", EventCallback.Factory.Create<string>(this, value => _value.Name = value));
            // The expression identifies the Name field to the EditContext so that validation state
            // and the modified flag attach to the right property.
            item.AddComponentParameter(26, "TextExpression", (Expression<Func<string>>)(() => _value.Name));
            item.CloseComponent();
            // AddValidationMessage uses this number and the next one, so 28 and 29 are both taken
            // here; the same two-number reservation applies to every AddValidationMessage call.
            AddValidationMessage(item, 28, () => _value.Name);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(31);
        builder.AddComponentParameter(32, "Caption", "Typ");
        builder.AddComponentParameter(33, "ColSpanMd", 6);
        AddTemplate(builder, 34, item =>
        {
            // Generic over the item type EnumWrapper<DeviceRole> and the bound value type
            // DeviceRole.
            item.OpenComponent<DxComboBox<EnumWrapper<DeviceRole>, DeviceRole>>(35);
            item.AddComponentParameter(36, "TextFieldName", "DisplayText");
            item.AddComponentParameter(37, "ValueFieldName", "Type");
            item.AddComponentParameter(38, "Data", DeviceRoleValues);
            item.AddComponentParameter(39, "Enabled", Enabled);
            item.AddComponentParameter(40, "Value", _value.Role);
            item.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<DeviceRole>(this, value => _value.Role = value));
            item.AddComponentParameter(42, "ValueExpression", (Expression<Func<DeviceRole>>)(() => _value.Role));
            item.CloseComponent();
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(44);
        builder.AddComponentParameter(45, "Caption", "Selbst-Registierung erlauben");
        builder.AddComponentParameter(46, "ColSpanMd", 6);
        AddTemplate(builder, 47, item =>
        {
            item.OpenComponent<DxCheckBox<bool>>(48);
            item.AddComponentParameter(49, "CheckType", CheckType.Checkbox);
            // Self-registration can be changed only when the form is enabled and the device role
            // is SelfCheckin; for other roles the stored value stays as it is.
            item.AddComponentParameter(50, "Enabled", Enabled && _value.Role == DeviceRole.SelfCheckin);
            item.AddComponentParameter(51, "Checked", _value.UseSelfRegistration);
            item.AddComponentParameter(52, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _value.UseSelfRegistration = value));
            item.AddComponentParameter(53, "CheckedExpression", (Expression<Func<bool>>)(() => _value.UseSelfRegistration));
            item.CloseComponent();
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(55);
        builder.AddComponentParameter(56, "Caption", "Besuchsertyp");
        builder.AddComponentParameter(57, "ColSpanMd", 6);
        AddTemplate(builder, 58, item =>
        {
            // Receives the currently selected LocationId, so after the location changes this
            // selector is rendered again with the new id.
            item.OpenComponent<AttendeeTypeNullSelector>(59);
            item.AddComponentParameter(60, "LocationId", _value.LocationId);
            item.AddComponentParameter(61, "Value", _value.AttendeeTypeId);
            item.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _value.AttendeeTypeId = value));
            item.CloseComponent();
            AddValidationMessage(item, 64, () => _value.AttendeeTypeId);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(67);
        builder.AddComponentParameter(68, "Caption", "Standort");
        builder.AddComponentParameter(69, "ColSpanMd", 6);
        AddTemplate(builder, 70, item =>
        {
            item.OpenComponent<LocationSelector>(71);
            item.AddComponentParameter(72, "Enabled", Enabled);
            item.AddComponentParameter(73, "Value", _value.LocationId);
            item.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _value.LocationId = value));
            item.CloseComponent();
            AddValidationMessage(item, 76, () => _value.LocationId);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(79);
        builder.AddComponentParameter(80, "Caption", "Ausweis drucken");
        builder.AddComponentParameter(81, "ColSpanMd", 6);
        // BeginRow starts a new layout row here even though the previous item only spans half the
        // width.
        builder.AddComponentParameter(82, "BeginRow", true);
        AddTemplate(builder, 83, item =>
        {
            item.OpenComponent<DxCheckBox<bool>>(84);
            item.AddComponentParameter(85, "Enabled", Enabled && _value.Role == DeviceRole.SelfCheckin);
            item.AddComponentParameter(86, "Checked", _value.EnableBadgePrinting);
            item.AddComponentParameter(87, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _value.EnableBadgePrinting = value));
            item.AddComponentParameter(88, "CheckedExpression", (Expression<Func<bool>>)(() => _value.EnableBadgePrinting));
            item.CloseComponent();
            AddValidationMessage(item, 90, () => _value.EnableBadgePrinting);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(93);
        builder.AddComponentParameter(94, "Caption", "Ausweisdrucker");
        builder.AddComponentParameter(95, "ColSpanMd", 6);
        // The role check is applied to the layout item as well as to the printer selector inside
        // it.
        builder.AddComponentParameter(96, "Enabled", _value.Role == DeviceRole.SelfCheckin);
        AddTemplate(builder, 97, item =>
        {
            item.OpenComponent<PrinterSelector>(98);
            item.AddComponentParameter(99, "Enabled", Enabled && _value.Role == DeviceRole.SelfCheckin);
            item.AddComponentParameter(100, "Value", _value.BadgePrinterId);
            item.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _value.BadgePrinterId = value));
            item.CloseComponent();
            AddValidationMessage(item, 103, () => _value.BadgePrinterId);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(106);
        builder.AddComponentParameter(107, "Caption", "Timeout");
        builder.AddComponentParameter(108, "ColSpanMd", 6);
        builder.AddComponentParameter(109, "BeginRow", true);
        builder.AddComponentParameter(110, "Enabled", _value.Role == DeviceRole.SelfCheckin);
        AddTemplate(builder, 111, item =>
        {
            item.OpenComponent<DxCheckBox<bool>>(112);
            item.AddComponentParameter(113, "Enabled", Enabled && _value.Role == DeviceRole.SelfCheckin);
            item.AddComponentParameter(114, "Checked", _value.EnableTimeout);
            item.AddComponentParameter(115, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _value.EnableTimeout = value));
            item.AddComponentParameter(116, "CheckedExpression", (Expression<Func<bool>>)(() => _value.EnableTimeout));
            item.CloseComponent();
            AddValidationMessage(item, 118, () => _value.EnableTimeout);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(121);
        builder.AddComponentParameter(122, "Caption", "Timeout Zeit in Sek.");
        builder.AddComponentParameter(123, "ColSpanMd", 6);
        builder.AddComponentParameter(124, "Enabled", _value.Role == DeviceRole.SelfCheckin);
        AddTemplate(builder, 125, item =>
        {
            item.OpenComponent<DxSpinEdit<int>>(126);
            // MinValue 0 keeps the spin editor from offering negative seconds.
            item.AddComponentParameter(127, "MinValue", 0);
            item.AddComponentParameter(128, "Enabled", Enabled && _value.Role == DeviceRole.SelfCheckin);
            item.AddComponentParameter(129, "Value", _value.TimeoutInSeconds);
            item.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _value.TimeoutInSeconds = value));
            item.AddComponentParameter(131, "ValueExpression", (Expression<Func<int>>)(() => _value.TimeoutInSeconds));
            item.CloseComponent();
            AddValidationMessage(item, 133, () => _value.TimeoutInSeconds);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(136);
        // An empty caption keeps the item aligned in the layout while it shows only explanatory
        // text.
        builder.AddComponentParameter(137, "Caption", "");
        builder.AddComponentParameter(138, "ColSpanMd", 12);
        builder.AddComponentParameter(139, "BeginRow", true);
        AddTemplate(builder, 140, item =>
        {
            // Static markup, inserted as-is without encoding.
            item.AddMarkupContent(141, "<span>Wird der Timeout aktiviert, dann springt das Gerät automatisch auf die Startseite zurück, wenn für die definierte Zeit, keine Benutzereingaben stattfinden.</span>");
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(143);
        builder.AddComponentParameter(144, "Caption", "Dokument-Ansicht Seiten-Wartezeit");
        builder.AddComponentParameter(145, "ColSpanMd", 6);
        AddTemplate(builder, 146, item =>
        {
            item.OpenComponent<DxSpinEdit<int>>(147);
            item.AddComponentParameter(148, "MinValue", 0);
            item.AddComponentParameter(149, "Value", _value.DocumentTimeoutInSeconds);
            item.AddComponentParameter(150, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _value.DocumentTimeoutInSeconds = value));
            item.AddComponentParameter(151, "ValueExpression", (Expression<Func<int>>)(() => _value.DocumentTimeoutInSeconds));
            item.CloseComponent();
            AddValidationMessage(item, 153, () => _value.DocumentTimeoutInSeconds);
        });
        builder.CloseComponent();

        // Groups the language tag box under its own caption; the inner item spans the full width
        // of twelve columns.
        builder.OpenComponent<DxFormLayoutGroup>(156);
        builder.AddComponentParameter(157, "Caption", "Sprachen");
        builder.AddAttribute(158, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<DxFormLayoutItem>(159);
            group.AddComponentParameter(160, "Caption", "");
            group.AddComponentParameter(161, "ColSpanMd", 12);
            group.AddComponentParameter(162, "BeginRow", true);
            AddTemplate(group, 163, item =>
            {
                // `_languages` supplies every choice, and SelectedLanguages supplies and receives
                // the current selection.
                item.OpenComponent<LanguageTagBox>(164);
                item.AddComponentParameter(165, "Data", _languages);
                item.AddComponentParameter(166, "Enabled", Enabled);
                item.AddComponentParameter(167, "Values", SelectedLanguages);
                // Goes through the SelectedLanguages setter, so a null selection from the tag box
                // becomes an empty list.
                item.AddComponentParameter(168, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<ListLanguageDto>>(this, value => SelectedLanguages = value));
                item.CloseComponent();
                // Validation targets `_value.Languages` directly, the field the setter writes.
                AddValidationMessage(item, 170, () => _value.Languages);
            });
            group.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the text tab: welcome title and subtitle, plus two multi-line texts. The first of
    /// those gets a hand-built label carrying an info popup.
    /// </summary>
    private void RenderTextPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutItem>(176);
        builder.AddComponentParameter(177, "Caption", "Willkommen Titel");
        builder.AddComponentParameter(178, "ColSpanMd", 6);
        builder.AddComponentParameter(179, "BeginRow", true);
        AddTemplate(builder, 180, item =>
        {
            item.OpenComponent<DxTextBox>(181);
            item.AddComponentParameter(182, "Enabled", Enabled);
            item.AddComponentParameter(183, "Text", _value.WelcomeTitle);
            item.AddComponentParameter(184, "TextChanged", EventCallback.Factory.Create<string>(this, value => _value.WelcomeTitle = value));
            item.AddComponentParameter(185, "TextExpression", (Expression<Func<string>>)(() => _value.WelcomeTitle));
            item.CloseComponent();
            AddValidationMessage(item, 187, () => _value.WelcomeTitle);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(190);
        builder.AddComponentParameter(191, "Caption", "Willkommen Untertitel");
        builder.AddComponentParameter(192, "ColSpanMd", 6);
        AddTemplate(builder, 193, item =>
        {
            item.OpenComponent<DxTextBox>(194);
            item.AddComponentParameter(195, "Enabled", Enabled);
            item.AddComponentParameter(196, "Text", _value.WelcomeSubtitles);
            item.AddComponentParameter(197, "TextChanged", EventCallback.Factory.Create<string>(this, value => _value.WelcomeSubtitles = value));
            item.AddComponentParameter(198, "TextExpression", (Expression<Func<string>>)(() => _value.WelcomeSubtitles));
            item.CloseComponent();
            AddValidationMessage(item, 200, () => _value.WelcomeSubtitles);
        });
        builder.CloseComponent();

        // No Caption is passed here. The label element built inside the template takes its place
        // so the popup can sit beside the label text.
        builder.OpenComponent<DxFormLayoutItem>(203);
        builder.AddComponentParameter(204, "ColSpanMd", 12);
        AddTemplate(builder, 205, item =>
        {
            item.OpenElement(206, "label");
            item.AddAttribute(207, "class", "col-form-label col-form-label-sm dxbs-fl-cpt");
            // Raw markup containing line breaks and indentation around the label text.
            item.AddMarkupContent(208, "\r\n                                    Anmeldungstext\r\n                                    ");
            item.OpenComponent<InfoPopup>(209);
            item.AddComponentParameter(210, "Hint", "Variabeln");
            item.AddComponentParameter(211, "PopupHeader", "Verfügbare Variabeln");
            item.AddAttribute(212, "ChildContent", (RenderFragment)(popup =>
            {
                // Emitted as an element named PopupContent inside the popup's child content, not
                // as a component.
                popup.OpenElement(213, "PopupContent");
                // Lists the placeholder names, each in braces, that the popup presents as
                // available for the text.
                popup.AddMarkupContent(214, "<ul class=\"list-group list-group-flush \"><li class=\"list-group-item flex-fill\"><strong>{ContactFirstName}</strong> => Vorname des Ansprechpartners\r\n                                                </li>\r\n                                                <li class=\"list-group-item flex-fill\"><strong>{ContactLastName}</strong> => Nachname des Ansprechpartners\r\n                                                </li>\r\n                                                <li class=\"list-group-item flex-fill\"><strong>{ContactPhone}</strong> => Telefonnummer des\r\n                                                    Ansprechpartners\r\n                                                </li>\r\n                                                <li class=\"list-group-item flex-fill\"><strong>{ContactMail}</strong> => E-Mail Addresse des\r\n                                                    Ansprechpartners\r\n                                                </li></ul>");
                popup.CloseElement();
            }));
            item.CloseComponent();
            item.CloseElement();

            // Three-row memo bound to AfterInBookingText with the same TextChanged and
            // TextExpression pattern as the single-line boxes.
            item.OpenComponent<DxMemo>(216);
            item.AddComponentParameter(217, "Rows", 3);
            item.AddComponentParameter(218, "Enabled", Enabled);
            item.AddComponentParameter(219, "Text", _value.AfterInBookingText);
            item.AddComponentParameter(220, "TextChanged", EventCallback.Factory.Create<string>(this, value => _value.AfterInBookingText = value));
            item.AddComponentParameter(221, "TextExpression", (Expression<Func<string>>)(() => _value.AfterInBookingText));
            item.CloseComponent();
            AddValidationMessage(item, 223, () => _value.AfterInBookingText);
        });
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayoutItem>(226);
        builder.AddComponentParameter(227, "Caption", "Abmeldungstext");
        builder.AddComponentParameter(228, "ColSpanMd", 12);
        AddTemplate(builder, 229, item =>
        {
            item.OpenComponent<DxMemo>(230);
            item.AddComponentParameter(231, "Rows", 3);
            item.AddComponentParameter(232, "Enabled", Enabled);
            item.AddComponentParameter(233, "Text", _value.AfterOutBookingText);
            item.AddComponentParameter(234, "TextChanged", EventCallback.Factory.Create<string>(this, value => _value.AfterOutBookingText = value));
            item.AddComponentParameter(235, "TextExpression", (Expression<Func<string>>)(() => _value.AfterOutBookingText));
            item.CloseComponent();
            AddValidationMessage(item, 237, () => _value.AfterOutBookingText);
        });
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a plain fragment as a DxFormLayoutItem Template. The template's context argument is
    /// ignored and the same content is returned for any context.
    /// </summary>
    private static void AddTemplate(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.AddAttribute(sequence, "Template", (RenderFragment<object>)(context => content));
    }

    /// <summary>
    /// Adds a ValidationMessage for the field the expression names. It takes `sequence` for the
    /// component and `sequence + 1` for its For parameter, so callers must leave the following
    /// number unused.
    /// </summary>
    private static void AddValidationMessage<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field)
    {
        builder.OpenComponent<ValidationMessage<T>>(sequence);
        // For has to be an expression, not a value, because ValidationMessage derives the field
        // identifier from it to look up messages in the cascaded EditContext.
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }
}
