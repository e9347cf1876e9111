/*
 * Backs a Blazor settings page with three tabs: outgoing SMTP, the IMAP mailbox used for ICS
 * import, and recipient addresses. OnInitialized loads both settings wrappers once, every editor
 * writes straight into their Value objects, and Save persists both; starting or stopping the ICS
 * service persists the IMAP settings at once. The markup is built by hand in BuildRenderTree from
 * small RenderFragment helpers, each wrapped in its own region so its sequence numbers can restart
 * at 0. The three test handlers share IsBusy and keep the last exception message so ErrorAlert can
 * show it under the matching button.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using MailKit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Services.MailSender;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;

namespace SyveTor.Components.Pages;

public class EmailSettings : ComponentBase
{
    /// <summary>
    /// Each of these holds the last failure text of one test button; an empty or whitespace value
    /// makes ErrorAlert render nothing, so a handler clears its field at the start to hide the old
    /// alert.
    /// </summary>
    private string? _lastSmtpConnTestErrorMessage;
    private string? _lastSmtpSendTestErrorMessage;
    private string? _lastImapConnTestErrorMessage;
    /// <summary>
    /// Both wrappers are null until OnInitialized runs, so every property and builder that reads
    /// their Value depends on initialization happening before the first render.
    /// </summary>
    private Settings<SmtpSettings>? _smtpSettings;
    private Settings<ImapSettings>? _icsSettings;

    /// <summary>
    /// Wraps the SMTP footer so the memo editor can bind to a plain property with its own value
    /// expression instead of a nested path.
    /// </summary>
    private string Footer
    {
        get => _smtpSettings.Value.Footer;
        set
        {
            _smtpSettings.Value.Footer = value;
            // Requests a re-render through the component's dispatcher so the page shows the new
            // footer after the value is stored.
            InvokeAsync(StateHasChanged);
        }
    }

    [Inject] private SettingsService SettingsService { get; set; }
    [Inject] private MailSenderService MailSenderService { get; set; }
    [Inject] private EmailService EmailService { get; set; }
    [Inject] private ToastService Toast { get; set; }
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
    [Inject] private LicenseService LicenseService { get; set; }

    private bool IsBusy { get; set; }
    private string? TestEMailAddress { get; set; }

    /// <summary>
    /// The checkbox shows the inverse of the stored NoAuth flag: ticking it stores NoAuth = false.
    /// The user and password boxes read this same property, so they are enabled only when
    /// authentication is ticked.
    /// </summary>
    public bool SmtpAuth
    {
        get => !_smtpSettings.Value.NoAuth;
        set => _smtpSettings.Value.NoAuth = !value;
    }
    /// <summary>
    /// Same inversion as SmtpAuth, over IcsNoAuth; the IMAP user and password boxes read !IcsNoAuth
    /// directly, which gives the same result.
    /// </summary>
    public bool ImapAuth
    {
        get => !_icsSettings.Value.IcsNoAuth;
        set => _icsSettings.Value.IcsNoAuth = !value;
    }

    /// <summary>
    /// Loads each settings object once per component instance; later edits change these objects in
    /// place and are not stored until Save or SetServiceState.
    /// </summary>
    protected override void OnInitialized()
    {
        _icsSettings = SettingsService.GetSettings<ImapSettings>();
        _smtpSettings = SettingsService.GetSettings<SmtpSettings>();
    }

    private async Task SendTestMail()
    {
        // IsBusy disables both test buttons and the recipient box while a test runs; the first
        // StateHasChanged pushes that disabled state and the cleared error before the await.
        IsBusy = true;
        _lastSmtpSendTestErrorMessage = "";
        StateHasChanged();

        try
        {
            // The button that calls this is enabled only when TestEMailAddress is not null or
            // whitespace, which the null-forgiving operator relies on.
            await MailSenderService.SendTestEmailAsync(TestEMailAddress!);

            Toast.ShowSuccess("Test E-Mail wurde gesendet.");
        }
        catch (Exception ex)
        {
            Toast.ShowError("Test E-Mail konnte nicht gesendet werden.");
            // The message is kept for the ErrorAlert below the send button, while the toast only
            // reports that sending failed.
            _lastSmtpSendTestErrorMessage = ex.Message;
        }

        // The catch takes any Exception, so these lines run whether sending worked or not and the
        // buttons are enabled again.
        IsBusy = false;
        StateHasChanged();
    }

    private async Task TestSmtpConnection()
    {
        IsBusy = true;
        _lastSmtpConnTestErrorMessage = "";
        StateHasChanged();

        try
        {
            // Opens the SMTP connection through the shared EmailService, passing the default value
            // for its one argument; the test counts as passed if this and the disconnect both
            // finish without throwing.
            await EmailService.ConnectSmtpClientAsync(default);
            // MailKit's DisconnectAsync(true) sends QUIT before closing, so the connection is not
            // left open on the shared client.
            await EmailService.SmtpClient.DisconnectAsync(true);

            Toast.ShowSuccess("SMTP Verbindung erfolgreich getestet.");
        }
        catch (Exception ex)
        {
            Toast.ShowError("Die SMTP Verbindung ist fehlgeschlagen.");
            _lastSmtpConnTestErrorMessage = ex.Message;
        }

        IsBusy = false;
        StateHasChanged();
    }

    private async Task TestImapConnection()
    {
        IsBusy = true;
        _lastImapConnTestErrorMessage = "";
        StateHasChanged();

        try
        {
            // Same connect-then-disconnect check as the SMTP test, on EmailService's IMAP client;
            // any exception is shown as an error alert.
            await EmailService.ConnectImapClientAsync(default);
            await EmailService.ImapClient.DisconnectAsync(true);

            Toast.ShowSuccess("IMAP Verbindung erfolgreich getestet.");
        }
        catch (Exception ex)
        {
            Toast.ShowError("Die IMAP Verbindung ist fehlgeschlagen.");
            _lastImapConnTestErrorMessage = ex.Message;
        }

        IsBusy = false;
        StateHasChanged();
    }

    /// <summary>
    /// Runs from the Start and Stop buttons. It saves the whole IMAP settings object, so any
    /// unsaved edits on the IMAP tab are stored along with the new RunIcsService value.
    /// </summary>
    private async Task SetServiceState(bool run)
    {
        _icsSettings.Value.RunIcsService = run;

        await SettingsService.UpdateSettingsAsync(_icsSettings);
        // Re-renders so the Start and Stop buttons swap their enabled states, since each reads
        // RunIcsService.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Stores the IMAP settings and then the SMTP settings; if the first update throws, the second
    /// is not attempted and the exception message is shown as a toast.
    /// </summary>
    private void Save()
    {
        try
        {
            SettingsService.UpdateSettings(_icsSettings);
            SettingsService.UpdateSettings(_smtpSettings);
            Toast.ShowSuccess("Einstellungen gespeichert!");
        }
        catch (Exception ex)
        {
            Toast.ShowError(ex.Message);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tab strip takes sequences 0 to 2, and the save section after it continues from 3 to
        // 8, so no two frames at this level share a number.
        builder.OpenComponent<DxTabs>(0);
        builder.AddComponentParameter(1, "TabsPosition", TabsPosition.Left);
        // ChildContent is passed as an explicit RenderFragment so the three tab pages are emitted
        // into the DxTabs builder.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(tabs =>
        {
            // The SMTP and IMAP tabs are each wrapped in a LicenseView given a module; the
            // recipients tab is added directly, and only its Covid item is licensed.
            AddLicensed(tabs, 0, ApplicationModule.Notification,
                TabPage("SMTP", "fas fw fa-envelope", CardBody(null, CaptionPosition.Vertical, BuildSmtpItems)));
            AddLicensed(tabs, 1, ApplicationModule.IcsImport,
                TabPage("IMAP", "fas fw fa-inbox", CardBody(null, CaptionPosition.Vertical, BuildImapItems)));
            // The recipients tab uses horizontal captions and an intro paragraph; the other two
            // tabs pass null intro markup and vertical captions.
            tabs.AddContent(2, TabPage("Empfänger", "fas fw fa-at",
                CardBody("<p>Empfänger für verschiedene Ereignisse. Mehrere Empfänger können per Komma getrennt angegeben werden.</p>",
                    CaptionPosition.Horizontal, BuildRecipientItems)));
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "<hr>");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "mt-3");
        builder.OpenComponent<DxButton>(6);
        // The save button sits outside the tabs, so one click stores the SMTP and IMAP settings
        // together, whichever tab is open.
        builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(8, "Text", "Speichern");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Each editor gets the current value, a setter that writes into _smtpSettings.Value, and an
    /// expression naming the same member; rows are numbered 0 to 16 within this builder.
    /// </summary>
    private void BuildSmtpItems(RenderTreeBuilder items)
    {
        AddItem(items, 0, "Host",
            TextBox(_smtpSettings.Value.SmtpServer, v => _smtpSettings.Value.SmtpServer = v, () => _smtpSettings.Value.SmtpServer),
            "Hostname oder IP-Adresse des Servers, welcher die SMTP Anfragen bearbeiten soll.");
        AddItem(items, 1, "Port",
            SpinEdit(_smtpSettings.Value.SmtpPort, v => _smtpSettings.Value.SmtpPort = v, () => _smtpSettings.Value.SmtpPort),
            "Port für die SMTP Anfragen. Standard Port '23' ist für unverschlüsselte Erstkommunkation, Port '465' für SSL Verschlüsselte Erstkommunikation.");
        AddItem(items, 2, "SSL",
            CheckBox(_smtpSettings.Value.EnableSsl, v => _smtpSettings.Value.EnableSsl = v, () => _smtpSettings.Value.EnableSsl),
            "Benutze SSL für die Erstkommunikation. Auch wenn die Option nicht gesetzt ist, wird mit dem Server eine Auto TLS Verschlüsselung ausgehandelt, sofernt der Server dies unterstützt.");
        // Binds to SmtpAuth rather than NoAuth so the checkbox reads as "authentication required".
        AddItem(items, 3, "Authentifzierung",
            CheckBox(SmtpAuth, v => SmtpAuth = v, () => SmtpAuth),
            "Es wird eine Authentifizierung für den Server benötigt.");
        // enabled is evaluated when the fragment is built, so toggling authentication takes effect
        // on the next render, which the EventCallback from the checkbox triggers.
        AddItem(items, 4, "Benutzername",
            TextBox(_smtpSettings.Value.User, v => _smtpSettings.Value.User = v, () => _smtpSettings.Value.User, enabled: SmtpAuth),
            "Benutzername für die Authentifizierung.");
        AddItem(items, 5, "Passwort",
            TextBox(_smtpSettings.Value.Pass, v => _smtpSettings.Value.Pass = v, () => _smtpSettings.Value.Pass, enabled: SmtpAuth, password: true),
            "Passwort für die Authentifizierung.");
        AddItem(items, 6, "Absender E-Mail",
            TextBox(_smtpSettings.Value.From, v => _smtpSettings.Value.From = v, () => _smtpSettings.Value.From),
            "E-Mail Adresse des Absenders. Kann eine andere sein, als die tatsächliche, falls der Server dies zulässt.");
        AddItem(items, 7, "Absender Name",
            TextBox(_smtpSettings.Value.FromName, v => _smtpSettings.Value.FromName = v, () => _smtpSettings.Value.FromName),
            "Klartextname des Absenders.");
        AddItem(items, 8, "Kopie E-Mail (Bcc)",
            TextBox(_smtpSettings.Value.Bcc, v => _smtpSettings.Value.Bcc = v, () => _smtpSettings.Value.Bcc),
            "Alle! E-Mails werden als BCC mit an diese Adresse gesendet.");

        // The footer uses a DxMemo built inline instead of a helper because it needs Rows and
        // binds through the Footer property.
        RenderFragment footerMemo = memo =>
        {
            memo.OpenComponent<DxMemo>(0);
            memo.AddComponentParameter(1, "Rows", 4);
            memo.AddComponentParameter(2, "Text", Footer);
            // Writing through Footer runs its setter, which stores the value and requests a
            // render.
            memo.AddComponentParameter(3, "TextChanged", EventCallback.Factory.Create<string>(this, v => Footer = v));
            // The expression points at Footer, not at the settings member, matching the property
            // the memo actually binds.
            memo.AddComponentParameter(4, "TextExpression", (Expression<Func<string>>)(() => Footer));
            memo.CloseComponent();
        };
        AddItem(items, 9, "Footer (HTML)", footerMemo, "HTML Code für Fußzeile aller internen E-Mails");

        // Enabled only while no test is running and a host is entered; a column span of 3 out of
        // 12 keeps the button narrow.
        AddPlainItem(items, 10, 3,
            Button("Verbindung testen", EventCallback.Factory.Create<MouseEventArgs>(this, TestSmtpConnection),
                !IsBusy && !string.IsNullOrWhiteSpace(_smtpSettings.Value.SmtpServer),
                ButtonRenderStyle.Secondary, ButtonRenderStyleMode.Outline, "fas fa-plug btn-icon"));
        // Full-width row that is empty unless the last connection test stored an error message.
        AddPlainItem(items, 11, 12, ErrorAlert(_lastSmtpConnTestErrorMessage));

        // Collapsible group, collapsed at first, holding the test-mail recipient, the send button
        // and its error alert; it uses sequences 12 to 16 directly instead of a region.
        items.OpenComponent<DxFormLayoutGroup>(12);
        items.AddComponentParameter(13, "Caption", "E-Mail Test");
        items.AddComponentParameter(14, "Expanded", false);
        items.AddComponentParameter(15, "ExpandButtonDisplayMode", GroupExpandButtonDisplayMode.Start);
        items.AddComponentParameter(16, "ChildContent", (RenderFragment)(group =>
        {
            // Recipient box for the test mail; it is disabled while any test runs and shows
            // "Empfänger" as placeholder when empty.
            AddPlainItem(group, 0, 6,
                TextBox(TestEMailAddress, v => TestEMailAddress = v, () => TestEMailAddress, enabled: !IsBusy, nullText: "Empfänger"));
            AddPlainItem(group, 1, 3,
                Button("Test E-Mail senden", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestMail),
                    !IsBusy && !string.IsNullOrWhiteSpace(TestEMailAddress),
                    ButtonRenderStyle.Secondary, ButtonRenderStyleMode.Outline, "fas fa-envelope btn-icon"));
            AddPlainItem(group, 2, 12, ErrorAlert(_lastSmtpSendTestErrorMessage));
        }));
        items.CloseComponent();
    }

    private void BuildImapItems(RenderTreeBuilder items)
    {
        // Start is enabled only while the service flag is off and Stop only while it is on, so at
        // any moment exactly one of the two can be clicked.
        RenderFragment serviceButtons = buttons =>
        {
            // Each click calls SetServiceState, which saves the IMAP settings immediately rather
            // than waiting for Save.
            buttons.AddContent(0, Button("Starten", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetServiceState(true)),
                !_icsSettings.Value.RunIcsService, ButtonRenderStyle.Success));
            buttons.AddContent(1, Button("Stoppen", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetServiceState(false)),
                _icsSettings.Value.RunIcsService, ButtonRenderStyle.Danger));
        };
        AddItem(items, 0, "ICS Dienst ausführen", serviceButtons,
            "Wenn aktiv, wird im Hintergrund der ICS Dienst ausgeführt, der das Postfach überwacht.");

        AddItem(items, 1, "Host",
            TextBox(_icsSettings.Value.IcsImapServer, v => _icsSettings.Value.IcsImapServer = v, () => _icsSettings.Value.IcsImapServer),
            "Hostname oder IP-Adresse des Servers, welcher die IMAP Anfragen bearbeiten soll.");
        AddItem(items, 2, "Port",
            SpinEdit(_icsSettings.Value.IcsImapPort, v => _icsSettings.Value.IcsImapPort = v, () => _icsSettings.Value.IcsImapPort),
            "Port für die IMAP Anfragen. Standard Port '143' ist für unverschlüsselte Erstkommunkation, Port '993' für SSL Verschlüsselte Erstkommunikation.");
        AddItem(items, 3, "SSL",
            CheckBox(_icsSettings.Value.IcsEnableSsl, v => _icsSettings.Value.IcsEnableSsl = v, () => _icsSettings.Value.IcsEnableSsl),
            "Benutze SSL für die Erstkommunikation. Auch wenn die Option nicht gesetzt ist, wird mit dem Server eine Auto TLS Verschlüsselung ausgehandelt, sofernt der Server dies unterstützt.");
        AddItem(items, 4, "Authentifzierung",
            CheckBox(ImapAuth, v => ImapAuth = v, () => ImapAuth),
            "Es wird eine Authentifizierung für den Server benötigt.");
        // Reads !IcsNoAuth, the same value ImapAuth returns, so these boxes follow the
        // authentication checkbox.
        AddItem(items, 5, "Benutzer",
            TextBox(_icsSettings.Value.IcsUser, v => _icsSettings.Value.IcsUser = v, () => _icsSettings.Value.IcsUser, enabled: !_icsSettings.Value.IcsNoAuth),
            "Benutzername für die Authentifizierung.");
        AddItem(items, 6, "Passwort",
            TextBox(_icsSettings.Value.IcsPass, v => _icsSettings.Value.IcsPass = v, () => _icsSettings.Value.IcsPass, enabled: !_icsSettings.Value.IcsNoAuth, password: true),
            "Passwort für die Authentifizierung.");
        AddItem(items, 7, "Postfach E-Mail",
            TextBox(_icsSettings.Value.IcsMailAddress, v => _icsSettings.Value.IcsMailAddress = v, () => _icsSettings.Value.IcsMailAddress),
            "E-Mail Addresse des zu überwachenden Postfachs.", beginRow: true);
        // The spin editor limits the interval to 1 through 60 minutes; values outside that range
        // cannot be entered here.
        AddItem(items, 8, "Abfrageintervall (in Minuten)",
            SpinEdit(_icsSettings.Value.CheckInterval, v => _icsSettings.Value.CheckInterval = v, () => _icsSettings.Value.CheckInterval, 1, 60),
            "Abfrage Intervall für neue E-Mail in Minuten. Wenn der Server Notifications unterstützt, dann werden neue E-Mails sofort erkannt.");
        AddItem(items, 9, "Lösche E-Mails nach Bearbeitung",
            CheckBox(_icsSettings.Value.DeleteMailsAfterProcessing, v => _icsSettings.Value.DeleteMailsAfterProcessing = v, () => _icsSettings.Value.DeleteMailsAfterProcessing),
            "E-Mails, die erfolgreich abgearbeitet wurden, werden automatisch gelöscht. Sosnt werden diese nur als gelesen makiert.");
        AddItem(items, 10, "Erlaube alle Absender",
            CheckBox(_icsSettings.Value.AllowAllSenders, v => _icsSettings.Value.AllowAllSenders = v, () => _icsSettings.Value.AllowAllSenders),
            "Verarbeite alle E-Mail von jedem Absender. Sonst werden nur E-Mails verarbeitet, für die ein Ansprechpartner in der Software mit der selben E-Mail Addresse definiert wurde.");

        // Unlike the SMTP test button this one spans the full width, with its error alert in the
        // row below.
        AddPlainItem(items, 11, 12,
            Button("Verbindung testen", EventCallback.Factory.Create<MouseEventArgs>(this, TestImapConnection),
                !IsBusy && !string.IsNullOrWhiteSpace(_icsSettings.Value.IcsImapServer),
                ButtonRenderStyle.Secondary, ButtonRenderStyleMode.Outline, "fas fa-plug btn-icon"));
        AddPlainItem(items, 12, 12, ErrorAlert(_lastImapConnTestErrorMessage));
    }

    /// <summary>
    /// Both addresses are stored on the SMTP settings, so they are saved with the SMTP tab's
    /// values.
    /// </summary>
    private void BuildRecipientItems(RenderTreeBuilder items)
    {
        AddItem(items, 0, "Evakuierungsliste",
            TextBox(_smtpSettings.Value.EvacuateMailAddress, v => _smtpSettings.Value.EvacuateMailAddress = v, () => _smtpSettings.Value.EvacuateMailAddress),
            colSpan: 6, beginRow: true);

        // The Covid item is wrapped in a LicenseView for the CovidCheck module, and its text box
        // is also enabled only when LicenseService.CheckModule returns true for that module.
        AddLicensed(items, 1, ApplicationModule.CovidCheck, covid =>
            AddItem(covid, 0, "Covid-Check",
                TextBox(_smtpSettings.Value.CovidMailAddress, v => _smtpSettings.Value.CovidMailAddress = v, () => _smtpSettings.Value.CovidMailAddress,
                    enabled: LicenseService.CheckModule(ApplicationModule.CovidCheck)),
                colSpan: 6, beginRow: true));
    }

    /// <summary>
    /// Static because it emits no callbacks; the returned fragment captures its arguments and runs
    /// each time DxTabs renders its content.
    /// </summary>
    private static RenderFragment TabPage(string text, string iconCssClass, RenderFragment content) => builder =>
    {
        builder.OpenComponent<DxTabPage>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "TabIconCssClass", iconCssClass);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
    };

    private static RenderFragment CardBody(string? introMarkup, CaptionPosition captionPosition, RenderFragment items) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-body");
        // The intro is added as raw markup when present; sequence 2 is simply skipped when it is
        // null, which keeps the sequence numbers stable between renders.
        if (introMarkup != null)
            builder.AddMarkupContent(2, introMarkup);
        builder.OpenComponent<DxFormLayout>(3);
        builder.AddComponentParameter(4, "CaptionPosition", captionPosition);
        builder.AddComponentParameter(5, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Wraps content in a region so LicenseView and its parameters can use sequence numbers from 0
    /// without clashing with the caller's numbering.
    /// </summary>
    private static void AddLicensed(RenderTreeBuilder builder, int sequence, ApplicationModule module, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<LicenseView>(0);
        builder.AddComponentParameter(1, "Module", module);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one captioned form row. colSpan defaults to 12, a full row, and beginRow forces the
    /// item onto a new line, for example the mailbox address on the IMAP tab.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, string caption, RenderFragment editor,
        string? hint = null, int colSpan = 12, bool beginRow = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "Caption", caption);
        // BeginRow is added only when true; otherwise the parameter is left out and the layout's
        // own default applies.
        if (beginRow)
            builder.AddComponentParameter(2, "BeginRow", true);
        builder.AddComponentParameter(3, "ColSpanSm", colSpan);
        // The Template argument is ignored; the row always renders the given editor followed by
        // the hint, if one was passed.
        builder.AddComponentParameter(4, "Template", (RenderFragment<object>)(_ => item =>
        {
            item.AddContent(0, editor);
            // The hint is inserted as markup, so any HTML in the hint text is rendered rather than
            // escaped.
            if (hint != null)
                item.AddMarkupContent(1, $"<p class=\"mt-3 small\">{hint}</p>");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Like AddItem but with no caption or hint, used for buttons and error alerts that fill a
    /// column span on their own.
    /// </summary>
    private static void AddPlainItem(RenderTreeBuilder builder, int sequence, int colSpan, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "ColSpanSm", colSpan);
        // Uses ChildContent as a RenderFragment of object whose argument is ignored, so the same
        // content renders whatever context the item passes.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment<object>)(_ => content));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// An instance method because EventCallback.Factory.Create needs this component as receiver;
    /// that makes Blazor re-render the page after each change, which refreshes fields enabled by
    /// other fields.
    /// </summary>
    private RenderFragment TextBox(string? text, Action<string> setText, Expression<Func<string>> textExpression,
        bool enabled = true, bool password = false, string? nullText = null) => builder =>
    {
        builder.OpenComponent<DxTextBox>(0);
        // NullText and Password are added only when requested, so the text box keeps its own
        // defaults otherwise.
        if (nullText != null)
            builder.AddComponentParameter(1, "NullText", nullText);
        if (password)
            builder.AddComponentParameter(2, "Password", true);
        builder.AddComponentParameter(3, "Enabled", enabled);
        builder.AddComponentParameter(4, "Text", text);
        builder.AddComponentParameter(5, "TextChanged", EventCallback.Factory.Create(this, setText));
        // The expression tells the editor which member it is bound to, as @bind-Text would supply
        // it in Razor markup.
        builder.AddComponentParameter(6, "TextExpression", textExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Works like TextBox for integers; MinValue and MaxValue are passed only when given, so ports
    /// have no limit here while the check interval has 1 and 60.
    /// </summary>
    private RenderFragment SpinEdit(int value, Action<int> setValue, Expression<Func<int>> valueExpression,
        int? minValue = null, int? maxValue = null) => builder =>
    {
        builder.OpenComponent<DxSpinEdit<int>>(0);
        if (minValue.HasValue)
            builder.AddComponentParameter(1, "MinValue", minValue.Value);
        if (maxValue.HasValue)
            builder.AddComponentParameter(2, "MaxValue", maxValue.Value);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Binds a bool editor by value, change callback and expression, the same pattern TextBox and
    /// SpinEdit use.
    /// </summary>
    private RenderFragment CheckBox(bool isChecked, Action<bool> setChecked, Expression<Func<bool>> checkedExpression) => builder =>
    {
        builder.OpenComponent<DxCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Checked", isChecked);
        builder.AddComponentParameter(2, "CheckedChanged", EventCallback.Factory.Create(this, setChecked));
        builder.AddComponentParameter(3, "CheckedExpression", checkedExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Static because the click callback is already created by the caller with this component as
    /// receiver.
    /// </summary>
    private static RenderFragment Button(string text, EventCallback<MouseEventArgs> onClick, bool enabled,
        ButtonRenderStyle renderStyle, ButtonRenderStyleMode renderStyleMode = ButtonRenderStyleMode.Contained,
        string? iconCssClass = null) => builder =>
    {
        builder.OpenComponent<DxButton>(0);
        builder.AddComponentParameter(1, "Click", onClick);
        if (iconCssClass != null)
            builder.AddComponentParameter(2, "IconCssClass", iconCssClass);
        builder.AddComponentParameter(3, "Text", text);
        builder.AddComponentParameter(4, "RenderStyle", renderStyle);
        builder.AddComponentParameter(5, "RenderStyleMode", renderStyleMode);
        builder.AddComponentParameter(6, "Enabled", enabled);
        builder.CloseComponent();
    };

    private static RenderFragment ErrorAlert(string? message) => builder =>
    {
        // Renders nothing for null, empty or whitespace messages, which is how each handler hides
        // its alert at the start of a new test.
        if (string.IsNullOrWhiteSpace(message))
            return;

        builder.OpenComponent<Alert>(0);
        builder.AddComponentParameter(1, "Level", Alert.AlertLevel.Danger);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, message)));
        builder.CloseComponent();
    };
}
