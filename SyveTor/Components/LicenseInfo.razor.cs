/*
 * Renders a read-only license view as three tabs. The first tab shows the holder and supporter
 * cards, the serial and license numbers, the device id, the edition, the version and the two end
 * dates. The second tab compares used and maximum counts for users, persons, events and devices.
 * The third tab lists every ApplicationModule value as a disabled checkbox, ticked when the
 * license contains it. License data comes from the LicenseState parameter, while the counts come
 * from the injected LicenseService while the second tab's content renders. Inputs are readonly and
 * checkboxes are disabled, so nothing here edits the license.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SyveTor.License;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.States;
using System;
using System.Linq;

namespace SyveTor.Components;

/// <summary>
/// The parent must pass a LicenseState whose License is not null before the first render.
/// BuildRenderTree dereferences LicenseState.License for holder, supporter, numbers, dates and
/// modules with no null check, so a missing value throws during rendering.
/// </summary>
public class LicenseInfo : ComponentBase
{
    #region Properties
    /// <summary>
    /// Supplied by the parent rather than injected, so the view shows whichever state object the
    /// parent hands over. Its License and DeviceId members are read afresh on every render.
    /// </summary>
    [Parameter] public LicenseStateProvider LicenseState { get; set; }

    /// <summary>
    /// Resolved from dependency injection. Only the Begrenzungen tab uses it, reading a maximum and
    /// a used count for each of four record kinds.
    /// </summary>
    [Inject] private LicenseService LicenseService { get; set; }
    #endregion

    /// <summary>
    /// Builds the whole tree in one pass. The integer arguments are sequence numbers that Blazor's
    /// diffing uses to match frames between renders. They must be constants that increase in source
    /// order, and reusing one for a different frame makes the diff pair the wrong frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <div>
        // Outer wrapper with a bottom margin. Every Open call below is matched by a later Close,
        // and the pairs must nest exactly like the HTML tags they stand for, or the tree comes out
        // malformed.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-3");
        {
            #region <DxTabs>
            // DxTabs receives its pages through a ChildContent RenderFragment. Each nested lambda
            // gets its own builder (__builder2 for the tab list, __builder3 for a page body) and
            // must write only to that builder.
            __builder.OpenComponent(2, typeof(DevExpress.Blazor.DxTabs));
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 => {
                {
                    #region <DxTabPage>
                    __builder2.OpenComponent(4, typeof(DevExpress.Blazor.DxTabPage));
                    // The tab caption is passed as a plain string parameter, and the page body
                    // follows as another RenderFragment.
                    __builder2.AddComponentParameter(5, "Text", "Lizenznehmer");
                    __builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 => {
                        {
                            #region <div>
                            __builder3.OpenElement(7, "div");
                            // Bootstrap grid row. The holder and supporter cards take col-6 each,
                            // half of the twelve columns, so they sit side by side; the details
                            // card further down takes col-12 and wraps onto its own line.
                            __builder3.AddAttribute(8, "class", "row mt-3");
                            {
                                #region <div>
                                __builder3.OpenElement(9, "div");
                                __builder3.AddAttribute(10, "class", "col-6");
                                {
                                    #region <div>
                                    __builder3.OpenElement(11, "div");
                                    __builder3.AddAttribute(12, "class", "card shadow-sm");
                                    {
                                        #region <div>
                                        // Static card header inserted as raw HTML by
                                        // AddMarkupContent. The literal line breaks and
                                        // indentation inside the string end up as whitespace text
                                        // in the page.
                                        __builder3.AddMarkupContent(13, "<div class=\"card-header\">\r\n                            Endkunde\r\n                        </div>\r\n                        ");
                                        __builder3.OpenElement(14, "div");
                                        __builder3.AddAttribute(15, "class", "card-body");
                                        {
                                            __builder3.AddMarkupContent(16, "<p>Diese Version von <b>AlviNia Visit</b> ist auf den folgenden Endbenutzer lizenziert:</p>\r\n                            ");
                                            {
                                                #region <LicenseHolderCard>
                                                __builder3.OpenComponent(17, typeof(_LicenseHolderCard));
                                                // Parameters are passed by name as strings, so
                                                // "Holder" must match a [Parameter] property on the
                                                // child exactly; a mismatch only shows up at
                                                // runtime, when the child's parameters are set.
                                                __builder3.AddComponentParameter(18, "Holder", LicenseState.License.Holder);
                                                __builder3.CloseComponent();
                                                #endregion
                                            }
                                        }
                                        __builder3.CloseElement();
                                        #endregion
                                    }
                                    __builder3.CloseElement();
                                    #endregion
                                }
                                __builder3.CloseElement();
                                #endregion
                            }
                            // Whitespace text between the two column divs, kept as its own frame
                            // with its own sequence number.
                            __builder3.AddMarkupContent(19, "\r\n\r\n                ");
                            {
                                #region <div>
                                __builder3.OpenElement(20, "div");
                                __builder3.AddAttribute(21, "class", "col-6 mb-3");
                                {
                                    #region <div>
                                    __builder3.OpenElement(22, "div");
                                    __builder3.AddAttribute(23, "class", "card shadow-sm");
                                    {
                                        #region <div>
                                        __builder3.AddMarkupContent(24, "<div class=\"card-header\">\r\n                            Händler\r\n                        </div>\r\n                        ");
                                        __builder3.OpenElement(25, "div");
                                        __builder3.AddAttribute(26, "class", "card-body");
                                        {
                                            #region <LicenseSupporterCard>
                                            __builder3.OpenComponent(27, typeof(_LicenseSupporterCard));
                                            // The supporter card gets License.Supporter in the
                                            // same way the holder card gets Holder, and the same
                                            // name-matching rule applies to "Supporter".
                                            __builder3.AddComponentParameter(28, "Supporter", LicenseState.License.Supporter);
                                            __builder3.CloseComponent();
                                            #endregion
                                        }
                                        __builder3.CloseElement();
                                        #endregion
                                    }
                                    __builder3.CloseElement();
                                    #endregion
                                }
                                __builder3.CloseElement();
                                #endregion
                            }
                            __builder3.AddMarkupContent(29, "\r\n\r\n                ");
                            {
                                #region <div>
                                __builder3.OpenElement(30, "div");
                                // col-12 puts the details card on a full-width line beneath the
                                // two half-width cards.
                                __builder3.AddAttribute(31, "class", "col-12 mb-3");
                                {
                                    #region <div>
                                    __builder3.OpenElement(32, "div");
                                    __builder3.AddAttribute(33, "class", "card shadow-sm");
                                    {
                                        #region <div>
                                        __builder3.OpenElement(34, "div");
                                        // The card body is itself a grid row, so the children
                                        // below lay out as three full-width lines (serial,
                                        // license, hardware) followed by two pairs of half-width
                                        // fields (edition and version, then the two end dates).
                                        __builder3.AddAttribute(35, "class", "card-body row");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(36, "div");
                                            __builder3.AddAttribute(37, "class", "col-12");
                                            {
                                                __builder3.AddMarkupContent(38, "<label class=\"col-form-label col-form-label-sm\">Serien Nr.:</label>\r\n                                ");
                                                {
                                                    #region <TextInputCopy>
                                                    // TextInputCopy shows the value read-only next to a
                                                    // copy button. No CopyValue is passed, so the button
                                                    // copies exactly the serial number shown.
                                                    __builder3.OpenComponent(39, typeof(TextInputCopy));
                                                    __builder3.AddComponentParameter(40, "Value", LicenseState.License.SerialNumber);
                                                    __builder3.CloseComponent();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(41, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(42, "div");
                                            __builder3.AddAttribute(43, "class", "col-12");
                                            {
                                                __builder3.AddMarkupContent(44, "<label class=\"col-form-label col-form-label-sm\">Lizenz Nr.:</label>\r\n                                ");
                                                {
                                                    #region <TextInputCopy>
                                                    __builder3.OpenComponent(45, typeof(TextInputCopy));
                                                    __builder3.AddComponentParameter(46, "Value", LicenseState.License.LicenseNumber);
                                                    __builder3.CloseComponent();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(47, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(48, "div");
                                            __builder3.AddAttribute(49, "class", "col-12");
                                            {
                                                __builder3.AddMarkupContent(50, "<label class=\"col-form-label col-form-label-sm\">Hardware Nr.:</label>\r\n                                ");
                                                {
                                                    #region <TextInputCopy>
                                                    __builder3.OpenComponent(51, typeof(TextInputCopy));
                                                    // Unlike the neighbouring fields, the hardware
                                                    // number is read from LicenseState itself rather
                                                    // than from LicenseState.License.
                                                    __builder3.AddComponentParameter(52, "Value", LicenseState.DeviceId);
                                                    __builder3.CloseComponent();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(53, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(54, "div");
                                            __builder3.AddAttribute(55, "class", "col-6");
                                            {
                                                __builder3.AddMarkupContent(56, "<label for=\"LE\" class=\"col-form-label col-form-label-sm\">Edition:</label>\r\n                                ");
                                                {
                                                    #region <input>
                                                    // Edition uses a plain input instead of
                                                    // TextInputCopy, so it has no copy button. Its value
                                                    // attribute is set on each render with no binding,
                                                    // so nothing in the field can flow back into the
                                                    // license.
                                                    __builder3.OpenElement(57, "input");
                                                    // The label's for attribute above must equal this
                                                    // id, so that clicking the label focuses the input.
                                                    // The same pairing holds for LV, ED and SD below,
                                                    // and each pair has to change together.
                                                    __builder3.AddAttribute(58, "id", "LE");
                                                    __builder3.AddAttribute(59, "class", "form-control form-control-sm");
                                                    __builder3.AddAttribute(60, "type", "text");
                                                    __builder3.AddAttribute(61, "value", LicenseState.License.Edition);
                                                    // The two-argument AddAttribute adds a boolean
                                                    // attribute with the value true. It renders as a
                                                    // bare readonly attribute, so the browser blocks
                                                    // edits to the field.
                                                    __builder3.AddAttribute(62, "readonly");
                                                    __builder3.CloseElement();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(63, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(64, "div");
                                            __builder3.AddAttribute(65, "class", "col-6");
                                            {
                                                __builder3.AddMarkupContent(66, "<label for=\"LV\" class=\"col-form-label col-form-label-sm\">Version:</label>\r\n                                ");
                                                {
                                                    #region <input>
                                                    __builder3.OpenElement(67, "input");
                                                    __builder3.AddAttribute(68, "id", "LV");
                                                    __builder3.AddAttribute(69, "class", "form-control form-control-sm");
                                                    __builder3.AddAttribute(70, "type", "text");
                                                    // Version follows the same read-only pattern as
                                                    // Edition.
                                                    __builder3.AddAttribute(71, "value", LicenseState.License.Version);
                                                    __builder3.AddAttribute(72, "readonly");
                                                    __builder3.CloseElement();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(73, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(74, "div");
                                            __builder3.AddAttribute(75, "class", "col-6");
                                            {
                                                __builder3.AddMarkupContent(76, "<label for=\"ED\" class=\"col-form-label col-form-label-sm\">Gültig bis:</label>\r\n                                ");
                                                {
                                                    #region <input>
                                                    __builder3.OpenElement(77, "input");
                                                    __builder3.AddAttribute(78, "id", "ED");
                                                    __builder3.AddAttribute(79, "class", "form-control form-control-sm");
                                                    __builder3.AddAttribute(80, "type", "text");
                                                    // Formatted with the fixed pattern dd.MM.yyyy. Day
                                                    // and month are zero-padded to two digits and joined
                                                    // by literal dots, so day 5 of month 3 shows as
                                                    // 05.03 followed by the four-digit year.
                                                    __builder3.AddAttribute(81, "value", LicenseState.License.ExpirationDate.ToString("dd.MM.yyyy"));
                                                    __builder3.AddAttribute(82, "readonly");
                                                    __builder3.CloseElement();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.AddMarkupContent(83, "\r\n                            ");
                                        {
                                            #region <div>
                                            __builder3.OpenElement(84, "div");
                                            __builder3.AddAttribute(85, "class", "col-6");
                                            {
                                                __builder3.AddMarkupContent(86, "<label for=\"SD\" class=\"col-form-label col-form-label-sm\">Subscription bis:</label>\r\n                                ");
                                                {
                                                    #region <input>
                                                    __builder3.OpenElement(87, "input");
                                                    __builder3.AddAttribute(88, "id", "SD");
                                                    __builder3.AddAttribute(89, "class", "form-control form-control-sm");
                                                    __builder3.AddAttribute(90, "type", "text");
                                                    // Same pattern as the expiry date. The same
                                                    // License.SubscriptionDate property drives the two
                                                    // notices in SubscriptionBanner.
                                                    __builder3.AddAttribute(91, "value", LicenseState.License.SubscriptionDate.ToString("dd.MM.yyyy"));
                                                    __builder3.AddAttribute(92, "readonly");
                                                    __builder3.CloseElement();
                                                    #endregion
                                                }
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                        __builder3.CloseElement();
                                        #endregion
                                    }
                                    __builder3.CloseElement();
                                    #endregion
                                }
                                __builder3.CloseElement();
                                #endregion
                            }
                            __builder3.CloseElement();
                            #endregion
                        }
                    }));
                    // The page component is closed on __builder2, the builder of the DxTabs
                    // content, not on __builder3, which belongs to the page body.
                    __builder2.CloseComponent();
                    #endregion
                }
                __builder2.AddMarkupContent(93, "\r\n\r\n        ");
                {
                    #region <DxTabPage>
                    __builder2.OpenComponent(94, typeof(DevExpress.Blazor.DxTabPage));
                    // Second tab, showing usage against limits.
                    __builder2.AddComponentParameter(95, "Text", "Begrenzungen");
                    __builder2.AddAttribute(96, "ChildContent", (RenderFragment)(__builder3 => {
                        {
                            #region <div>
                            __builder3.OpenElement(97, "div");
                            __builder3.AddAttribute(98, "class", "card");
                            {
                                #region <div>
                                __builder3.OpenElement(99, "div");
                                __builder3.AddAttribute(100, "class", "card-body");
                                {
                                    #region <div>
                                    __builder3.OpenElement(101, "div");
                                    __builder3.AddAttribute(102, "class", "row");
                                    {
                                        // All eight counts are fetched before any frame of the
                                        // rows is written, once per render of this tab's content.
                                        // Each count is a separate LicenseService call.
                                        int maxUsers = LicenseService.GetMaxUsers();
                                        int usedUsers = LicenseService.GetUsedUsers();
                                        int maxPersons = LicenseService.GetMaxPersons();
                                        int usedPersons = LicenseService.GetUsedPersons();
                                        int maxEvents = LicenseService.GetMaxEvents();
                                        int usedEvents = LicenseService.GetUsedEvents();
                                        int maxDevices = LicenseService.GetMaxDevices();
                                        int usedDevices = LicenseService.GetUsedDevices();
                                        // Each limit takes two col-6 cells in the row, a static
                                        // label cell and a value cell. The four limits therefore
                                        // form four lines of the form "label | used / max".
                                        __builder3.AddMarkupContent(103, "<div class=\"col-6\">Benutzer:</div>\r\n                        ");
                                        {
                                            __builder3.OpenElement(104, "div");
                                            __builder3.AddAttribute(105, "class", "col-6");
                                            // An int passed to AddContent is rendered as text. The
                                            // used count is always shown, whatever the maximum is.
                                            __builder3.AddContent(106, usedUsers);
                                            __builder3.AddContent(107, " / ");
                                            // A maximum of -1 is shown as a dash, and any other
                                            // value, 0 included, is printed. For example,
                                            // usedUsers 3 with maxUsers 10 renders "3 / 10", and
                                            // with maxUsers -1 it renders "3 / -".
                                            __builder3.AddContent(108, maxUsers == -1 ? "-" : $"{maxUsers}");
                                            __builder3.CloseElement();
                                        }
                                        __builder3.AddMarkupContent(109, "\r\n                        ");
                                        __builder3.AddMarkupContent(110, "<div class=\"col-6\">Personen:</div>\r\n                        ");
                                        {
                                            __builder3.OpenElement(111, "div");
                                            __builder3.AddAttribute(112, "class", "col-6");
                                            __builder3.AddContent(113, usedPersons);
                                            __builder3.AddContent(114, " / ");
                                            // Same dash rule for persons, and likewise for events
                                            // and devices below.
                                            __builder3.AddContent(115, maxPersons == -1 ? "-" : $"{maxPersons}");
                                            __builder3.CloseElement();
                                        }
                                        __builder3.AddMarkupContent(116, "\r\n                        ");
                                        __builder3.AddMarkupContent(117, "<div class=\"col-6\">Termine:</div>\r\n                        ");
                                        {
                                            __builder3.OpenElement(118, "div");
                                            __builder3.AddAttribute(119, "class", "col-6");
                                            __builder3.AddContent(120, usedEvents);
                                            __builder3.AddContent(121, " / ");
                                            __builder3.AddContent(122, maxEvents == -1 ? "-" : $"{maxEvents}");
                                            __builder3.CloseElement();
                                        }
                                        __builder3.AddMarkupContent(123, "\r\n                        ");
                                        __builder3.AddMarkupContent(124, "<div class=\"col-6\">Geräte:</div>\r\n                        ");
                                        {
                                            __builder3.OpenElement(125, "div");
                                            __builder3.AddAttribute(126, "class", "col-6");
                                            __builder3.AddContent(127, usedDevices);
                                            __builder3.AddContent(128, " / ");
                                            __builder3.AddContent(129, maxDevices == -1 ? "-" : $"{maxDevices}");
                                            __builder3.CloseElement();
                                        }
                                    }
                                    __builder3.CloseElement();
                                    #endregion
                                }
                                __builder3.CloseElement();
                                #endregion
                            }
                            __builder3.CloseElement();
                            #endregion
                        }
                    }));
                    __builder2.CloseComponent();
                    #endregion
                }
                __builder2.AddMarkupContent(130, "\r\n\r\n        ");
                {
                    #region <DxTabPage>
                    __builder2.OpenComponent(131, typeof(DevExpress.Blazor.DxTabPage));
                    // Third tab, with one checkbox per module.
                    __builder2.AddComponentParameter(132, "Text", "Module");
                    __builder2.AddAttribute(133, "ChildContent", (RenderFragment)(__builder3 => {
                        {
                            #region <div>
                            __builder3.OpenElement(134, "div");
                            __builder3.AddAttribute(135, "class", "card");
                            {
                                #region <div>
                                __builder3.OpenElement(136, "div");
                                __builder3.AddAttribute(137, "class", "card-body");
                                {
                                    #region <div>
                                    __builder3.OpenElement(138, "div");
                                    __builder3.AddAttribute(139, "class", "row");
                                    {
                                        // Enum.GetValues<ApplicationModule>() yields the defined
                                        // members in order of their underlying values. Adding a
                                        // member to the enum therefore adds a checkbox here
                                        // without any change to this component.
                                        foreach (ApplicationModule module in Enum.GetValues<ApplicationModule>())
                                        {
                                            // The label is the member's identifier text exactly as
                                            // declared; no localization is applied to it.
                                            var name = module.ToString();
                                            // This is LINQ Contains over License.Modules. It uses
                                            // the collection's own Contains when the collection
                                            // implements ICollection<T>, and otherwise scans it. A
                                            // module listed twice in the license still ticks only
                                            // one box.
                                            bool isAvailable = LicenseState.License.Modules.Contains(module);
                                            #region <div>
                                            // Sequence numbers 140 to 146 repeat on every loop
                                            // iteration. Blazor allows this inside loops, and
                                            // because no key is set it matches the checkboxes by
                                            // position.
                                            __builder3.OpenElement(140, "div");
                                            __builder3.AddAttribute(141, "class", "col");
                                            {
                                                #region <DxCheckBox>
                                                __builder3.OpenComponent<DevExpress.Blazor.DxCheckBox<bool>>(142);
                                                __builder3.AddComponentParameter(143, "Checked", isAvailable);
                                                // Enabled false makes the checkbox display-only.
                                                // Checked is passed without a change callback, so
                                                // the tick always reflects what the license says.
                                                __builder3.AddComponentParameter(144, "Enabled", false);
                                                __builder3.AddComponentParameter(145, "ChildContent", (RenderFragment)(__builder4 => {
                                                    // The lambda captures the per-iteration local name,
                                                    // so each checkbox label shows its own module.
                                                    __builder4.AddContent(146, name);
                                                }));
                                                __builder3.CloseComponent();
                                                #endregion
                                            }
                                            __builder3.CloseElement();
                                            #endregion
                                        }
                                    }
                                    __builder3.CloseElement();
                                    #endregion
                                }
                                __builder3.CloseElement();
                                #endregion
                            }
                            __builder3.CloseElement();
                            #endregion
                        }
                    }));
                    __builder2.CloseComponent();
                    #endregion
                }
            }));
            // Closes DxTabs after its ChildContent attribute. The three pages are built only when
            // DxTabs invokes that fragment.
            __builder.CloseComponent();
            #endregion
        }
        // Closes the outer wrapper div opened first, completing the nesting.
        __builder.CloseElement();
        #endregion
    }
}
