/*
 * Shows the current license in three tabs: who holds and who supports it with its numbers and
 * dates, the usage limits, and the licensed modules. License data and the device id come from the
 * LicenseState parameter, which must be set before rendering, while the counts on the limits tab
 * are fetched from the injected LicenseService as that tab's content renders. The markup is built
 * by hand with RenderTreeBuilder, so each sequence number belongs to one position and must stay
 * unique within its fragment when elements are added.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.States;

namespace SyveTor.Components.Shared
{
    public class LicenseInfo : ComponentBase
    {
        /// <summary>
        /// Treated as non-null; every tab dereferences License or DeviceId on it without a check.
        /// </summary>
        [Parameter]
        public LicenseStateProvider LicenseState { get; set; } = null!;

        /// <summary>
        /// Supplies the current and maximum counts of persons and devices for the limits tab.
        /// </summary>
        [Inject]
        LicenseService LicenseService { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenComponent<DxTabs>(2);
            // DxTabs takes its pages as ChildContent, so each DxTabPage below is opened inside
            // this fragment with its own nested content fragment.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<DxTabPage>(4);
                tabs.AddComponentParameter(5, "Text", "Lizenznehmer");
                tabs.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
                {
                    // First tab: a row holding two half-width cards, holder and supporter,
                    // followed by a full-width card with numbers and dates.
                    page.OpenElement(7, "div");
                    page.AddAttribute(8, "class", "row mt-3");

                    page.OpenElement(9, "div");
                    page.AddAttribute(10, "class", "col-6");
                    page.OpenElement(11, "div");
                    page.AddAttribute(12, "class", "card shadow-sm");
                    page.AddMarkupContent(13, "<div class=\"card-header\">Endkunde</div>");
                    page.OpenElement(14, "div");
                    page.AddAttribute(15, "class", "card-body");
                    // Static intro text is written as raw markup, so it is not encoded.
                    page.AddMarkupContent(16, "<p>Diese Version von <b>SMARTentry Visit</b> ist auf den folgenden Endbenutzer lizenziert:</p>");
                    // The holder card receives License.Holder as a parameter and does its own
                    // rendering.
                    page.OpenComponent<_LicenseHolderCard>(17);
                    page.AddComponentParameter(18, "Holder", LicenseState.License.Holder);
                    page.CloseComponent();
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(20, "div");
                    page.AddAttribute(21, "class", "col-6 mb-3");
                    page.OpenElement(22, "div");
                    page.AddAttribute(23, "class", "card shadow-sm");
                    page.AddMarkupContent(24, "<div class=\"card-header\">Händler</div>");
                    page.OpenElement(25, "div");
                    page.AddAttribute(26, "class", "card-body");
                    // Same pattern as the holder card, fed with License.Supporter.
                    page.OpenComponent<_LicenseSupporterCard>(27);
                    page.AddComponentParameter(28, "Supporter", LicenseState.License.Supporter);
                    page.CloseComponent();
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(30, "div");
                    page.AddAttribute(31, "class", "col-12 mb-3");
                    page.OpenElement(32, "div");
                    page.AddAttribute(33, "class", "card shadow-sm");
                    page.OpenElement(34, "div");
                    page.AddAttribute(35, "class", "card-body row");

                    // Serial, license and hardware numbers go through TextInputCopy, each in a
                    // full-width column.
                    page.OpenElement(36, "div");
                    page.AddAttribute(37, "class", "col-12");
                    page.AddMarkupContent(38, "<label class=\"col-form-label col-form-label-sm\">Serien Nr.:</label>");
                    page.OpenComponent<TextInputCopy>(39);
                    page.AddComponentParameter(40, "Value", LicenseState.License.SerialNumber);
                    page.CloseComponent();
                    page.CloseElement();

                    page.OpenElement(42, "div");
                    page.AddAttribute(43, "class", "col-12");
                    page.AddMarkupContent(44, "<label class=\"col-form-label col-form-label-sm\">Lizenz Nr.:</label>");
                    page.OpenComponent<TextInputCopy>(45);
                    page.AddComponentParameter(46, "Value", LicenseState.License.LicenseNumber);
                    page.CloseComponent();
                    page.CloseElement();

                    page.OpenElement(48, "div");
                    page.AddAttribute(49, "class", "col-12");
                    page.AddMarkupContent(50, "<label class=\"col-form-label col-form-label-sm\">Hardware Nr.:</label>");
                    page.OpenComponent<TextInputCopy>(51);
                    // The hardware number is the DeviceId from the state provider rather than a
                    // field of the license itself.
                    page.AddComponentParameter(52, "Value", LicenseState.DeviceId);
                    page.CloseComponent();
                    page.CloseElement();

                    // Edition, version and the two dates are plain read-only inputs, two per row,
                    // each label tied to its input by a fixed id.
                    page.OpenElement(54, "div");
                    page.AddAttribute(55, "class", "col-6");
                    page.AddMarkupContent(56, "<label for=\"LE\" class=\"col-form-label col-form-label-sm\">Edition:</label>");
                    page.OpenElement(57, "input");
                    page.AddAttribute(58, "id", "LE");
                    page.AddAttribute(59, "class", "form-control form-control-sm");
                    page.AddAttribute(60, "type", "text");
                    // The cast to object selects the object overload of AddAttribute for this
                    // value.
                    page.AddAttribute(61, "value", (object)LicenseState.License.Edition);
                    // Passing only a name adds readonly as a boolean attribute that is present on
                    // the element.
                    page.AddAttribute(62, "readonly");
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(64, "div");
                    page.AddAttribute(65, "class", "col-6");
                    page.AddMarkupContent(66, "<label for=\"LV\" class=\"col-form-label col-form-label-sm\">Version:</label>");
                    page.OpenElement(67, "input");
                    page.AddAttribute(68, "id", "LV");
                    page.AddAttribute(69, "class", "form-control form-control-sm");
                    page.AddAttribute(70, "type", "text");
                    // Version is passed as is, without the object cast used for Edition.
                    page.AddAttribute(71, "value", LicenseState.License.Version);
                    page.AddAttribute(72, "readonly");
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(74, "div");
                    page.AddAttribute(75, "class", "col-6");
                    page.AddMarkupContent(76, "<label for=\"ED\" class=\"col-form-label col-form-label-sm\">Gültig bis:</label>");
                    page.OpenElement(77, "input");
                    page.AddAttribute(78, "id", "ED");
                    page.AddAttribute(79, "class", "form-control form-control-sm");
                    page.AddAttribute(80, "type", "text");
                    // Dates are shown as two-digit day, two-digit month and four-digit year
                    // separated by dots, independent of the culture's own date format.
                    page.AddAttribute(81, "value", LicenseState.License.ExpirationDate.ToString("dd.MM.yyyy"));
                    page.AddAttribute(82, "readonly");
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(84, "div");
                    page.AddAttribute(85, "class", "col-6");
                    page.AddMarkupContent(86, "<label for=\"SD\" class=\"col-form-label col-form-label-sm\">Subscription bis:</label>");
                    page.OpenElement(87, "input");
                    page.AddAttribute(88, "id", "SD");
                    page.AddAttribute(89, "class", "form-control form-control-sm");
                    page.AddAttribute(90, "type", "text");
                    page.AddAttribute(91, "value", LicenseState.License.SubscriptionDate.ToString("dd.MM.yyyy"));
                    page.AddAttribute(92, "readonly");
                    page.CloseElement();
                    page.CloseElement();

                    // These four closes end the inner card-body row, the card, the full-width
                    // column and the outer row, in that order.
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                }));
                tabs.CloseComponent();

                // Second tab shows used against maximum for persons and devices.
                tabs.OpenComponent<DxTabPage>(94);
                tabs.AddComponentParameter(95, "Text", "Begrenzungen");
                tabs.AddAttribute(96, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenElement(97, "div");
                    page.AddAttribute(98, "class", "card");
                    page.OpenElement(99, "div");
                    page.AddAttribute(100, "class", "card-body");
                    page.OpenElement(101, "div");
                    page.AddAttribute(102, "class", "row");

                    // The four counts are read on each render of this tab, so the figures follow
                    // the service's current state.
                    var maxPersons = LicenseService.GetMaxPersons();
                    var usedPersons = LicenseService.GetUsedPersons();
                    var maxDevices = LicenseService.GetMaxDevices();
                    var usedDevices = LicenseService.GetUsedDevices();

                    page.AddMarkupContent(103, "<div class=\"col-6\">Personen:</div>");
                    page.OpenElement(104, "div");
                    page.AddAttribute(105, "class", "col-6");
                    page.AddContent(106, usedPersons);
                    page.AddContent(107, " / ");
                    // A maximum of -1 is shown as a dash: with 12 used and a maximum of -1 the
                    // cell reads "12 / -", with a maximum of 50 it reads "12 / 50".
                    page.AddContent(108, maxPersons == -1 ? "-" : $"{maxPersons}");
                    page.CloseElement();

                    page.AddMarkupContent(110, "<div class=\"col-6\">Geräte:</div>");
                    page.OpenElement(111, "div");
                    page.AddAttribute(112, "class", "col-6");
                    page.AddContent(113, usedDevices);
                    page.AddContent(114, " / ");
                    // Same -1 rule as for persons.
                    page.AddContent(115, maxDevices == -1 ? "-" : $"{maxDevices}");
                    page.CloseElement();

                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                }));
                tabs.CloseComponent();

                // Third tab lists the modules contained in the license.
                tabs.OpenComponent<DxTabPage>(117);
                tabs.AddComponentParameter(118, "Text", "Module");
                tabs.AddAttribute(119, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenElement(120, "div");
                    page.AddAttribute(121, "class", "card");
                    page.OpenElement(122, "div");
                    page.AddAttribute(123, "class", "card-body");
                    page.AddMarkupContent(124, "<p>Folgende Module sind lizenziert.</p>");
                    page.OpenElement(125, "ul");
                    // Walking every enum value instead of the license's own list keeps the output
                    // in enum declaration order and lists each module at most once, even if
                    // Modules holds duplicates.
                    foreach (var module in Enum.GetValues<ApplicationModule>())
                    {
                        var moduleName = module.ToString();
                        if (LicenseState.License.Modules.Contains(module))
                        {
                            // Reusing the same sequence numbers on every pass of the loop is what
                            // the render tree expects for elements emitted from one source
                            // position.
                            page.OpenElement(126, "li");
                            page.AddContent(127, moduleName);
                            page.CloseElement();
                        }
                    }
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                }));
                tabs.CloseComponent();
            }));
            // Closes the DxTabs component and then the outer margin div.
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
