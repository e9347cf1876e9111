/*
 * Renders a scan screen with title and text headings, a large text box that collects a code, an
 * optional self-registration button, an optional error alert and an abort button in the footer.
 * The box is bound both ways to Code. Enter empties the box and passes its previous nonblank
 * content to CodeScanned. Escape schedules a reset through the injected TimerService that clears
 * and refocuses the box after 3 seconds. After the first render and after each reset, focus moves
 * to the box through the JavaScript function focusEditor. Results go back to the parent through
 * the Action parameters.
 */
using System.Linq.Expressions;
using System.Timers;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public class DeviceCodeScan : ComponentBase
    {
        [CascadingParameter]
        private DeviceProcessItem ProcessItem { get; set; } = default!;

        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; } = default!;

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public string? Text { get; set; }

        [Inject]
        protected IJSRuntime Js { get; set; } = default!;

        [Inject]
        protected TimerService Timer { get; set; } = default!;

        [Parameter]
        public string? NullText { get; set; }

        [Parameter]
        public string? Error { get; set; }

        [Parameter]
        public Action? Abort { get; set; }

        [Parameter]
        public Action<string>? CodeScanned { get; set; }

        [Parameter]
        public Action? CheckInClick { get; set; }

        /// <summary>
        /// Current content of the text box, updated on each TextChanged and cleared on Enter or by
        /// the reset.
        /// </summary>
        private string? Code { get; set; }

        /// <summary>
        /// Sets the TimerService to 3000 ms and subscribes TimerElapsedHandler, so the input is
        /// cleared and refocused when it elapses.
        /// </summary>
        private void StartResetTimer()
        {
            Timer.SetTimer(3000);
            Timer.OnElapsed += TimerElapsedHandler;
        }

        private void TimerElapsedHandler(ElapsedEventArgs e)
        {
            ResetInput();
        }

        /// <summary>
        /// Focus is set only after the first render, when the text box element exists in the
        /// browser for focusEditor to find.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Focus("focusinput");
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Calls the page's focusEditor JavaScript function with a CSS class name; the returned
        /// string is ignored.
        /// </summary>
        private async Task Focus(string cssClass)
        {
            await Js.InvokeAsync<string>("focusEditor", cssClass);
        }

        /// <summary>
        /// This can run from the timer's callback, so the re-render and the JavaScript call are
        /// dispatched through InvokeAsync onto the component's context; neither is awaited.
        /// </summary>
        private void ResetInput()
        {
            Code = string.Empty;
            InvokeAsync(StateHasChanged);
            InvokeAsync(() => Focus("focusinput"));
        }

        /// <summary>
        /// Handles key-up from the text box. On Enter the value is copied out before Code is
        /// cleared, so the box re-renders empty and the copy, if not blank, goes to CodeScanned.
        /// For example, "4711" yields CodeScanned("4711") and an empty box, while "  " only clears
        /// it. Escape, under either name a browser may report, starts the reset timer. Other keys
        /// do nothing here.
        /// </summary>
        private async Task Check4Enter(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                var code = Code;
                Code = "";
                await InvokeAsync(StateHasChanged);
                if (string.IsNullOrWhiteSpace(code))
                {
                    return;
                }
                this.CodeScanned?.Invoke(code);
            }
            else if (e.Key == "Escape" || e.Key == "Esc")
            {
                StartResetTimer();
            }
        }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "text-center mt-3");
            __builder.OpenElement(2, "h1");
            __builder.AddContent(3, Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(4, "\r\n    ");
            __builder.OpenElement(5, "h2");
            __builder.AddAttribute(6, "class", "mt-2");
            __builder.AddContent(7, Text);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n\r\n<div class=\"w-100 mt-5\"></div>\r\n\r\n");
            __builder.OpenComponent<DxTextBox>(9);
            __builder.AddComponentParameter(10, "SizeMode", SizeMode.Large);
            // The focusinput class is the one Focus hands to focusEditor, which is how the script
            // finds this box.
            __builder.AddComponentParameter(11, "CssClass", "fs-3 focusinput");
            __builder.AddComponentParameter(12, "NullText", NullText);
            __builder.AddComponentParameter(13, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, Check4Enter));
            // Text and TextChanged bind the box to Code, so clearing Code empties the box on the
            // next render.
            __builder.AddComponentParameter(14, "Text", Code);
            __builder.AddComponentParameter(15, "TextChanged", EventCallback.Factory.Create(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Code = __value, Code)));
            __builder.AddComponentParameter(16, "TextExpression", (System.Linq.Expressions.Expression<System.Func<string?>>)(() => Code));
            __builder.CloseComponent();
            // The no-badge button appears only for check-in on a device whose UseSelfRegistration
            // is true; a false or null value hides it. A click calls CheckInClick.
            if (ProcessItem.TargetAction == DeviceTargetAction.CheckIn)
            {
                if (ProcessItem.Device.UseSelfRegistration == true)
                {
                    __builder.AddMarkupContent(17, "<div class=\"w-100 mt-5\"></div>\r\n    ");
                    __builder.OpenComponent<DxButton>(18);
                    __builder.AddComponentParameter(19, "CssClass", "device-btn m-4 touch-none");
                    __builder.AddComponentParameter(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CheckInClick));
                    __builder.AddComponentParameter(21, "Text", (string)Locale["device_register_i_have_no_badge", ProcessItem.UiCulture]);
                    __builder.AddComponentParameter(22, "SizeMode", SizeMode.Large);
                    __builder.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Success);
                    __builder.CloseComponent();
                }
            }
            // The danger alert is rendered only when Error holds non-whitespace text, which
            // becomes its heading.
            if (!string.IsNullOrWhiteSpace(Error))
            {
                __builder.AddMarkupContent(24, "<div class=\"w-100 mt-5\"></div>\r\n    ");
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "mt-2");
                __builder.OpenComponent<Alert>(27);
                __builder.AddComponentParameter(28, "Level", Alert.AlertLevel.Danger);
                __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(30, "h1");
                    __builder2.AddAttribute(31, "class", "display-5 text-center");
                    __builder2.AddContent(32, Error);
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // The footer button calls the parent's Abort action; its label is the localized abort
            // text.
            __builder.OpenComponent<DeviceFooter>(33);
            __builder.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<DxButton>(35);
                __builder2.AddComponentParameter(36, "CssClass", "device-btn");
                __builder2.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs __closure) =>
                {
                    Abort!.Invoke();
                }));
                __builder2.AddComponentParameter(38, "RenderStyle", ButtonRenderStyle.Success);
                __builder2.AddComponentParameter(39, "SizeMode", SizeMode.Large);
                __builder2.AddComponentParameter(40, "Text", (string)Locale["abort", ProcessItem.UiCulture]);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
