/*
 * Renders the root HTML document of the app: the head with stylesheets, an inline theme script and
 * a HeadOutlet, then a body holding the reconnect overlay, the routed pages, the framework error
 * bar and the script tags. Texts in the overlays and the error bar come from the injected
 * localizer, while the surrounding markup is fixed. HeadOutlet and Routes both run in interactive
 * server mode, so everything below them is driven over a live server connection, and the overlay
 * reports when that connection is lost.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SyveTor.Helpers;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class App : ComponentBase
{
	[Inject] private IStringLocalizer<Localization.App> Locale { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Sequence numbers are fixed literals so the renderer can match frames between renders;
		// keep them unique and in source order within this method when elements are added or
		// moved.
		builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
		builder.OpenElement(1, "html");
		builder.AddAttribute(2, "lang", "de");
		builder.AddAttribute(3, "translate", "no");
		builder.AddAttribute(4, "data-bs-theme", "auto");

		builder.OpenElement(5, "head");
		builder.AddMarkupContent(6, "<title>SMARTentry</title>\r\n    <meta charset=\"utf-8\">\r\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n    <base href=\"/\">\r\n    <link rel=\"icon\" type=\"image/png\" href=\"favicon.png\">\r\n    <link rel=\"stylesheet\" href=\"_content/DevExpress.Blazor.Themes/bootstrap-external.bs5.min.css\">\r\n    <link rel=\"stylesheet\" href=\"lib/font-awesome/css/all.min.css\">\r\n    ");
		builder.OpenElement(7, "link");
		builder.AddAttribute(8, "rel", "stylesheet");
		// The theme stylesheet path comes from ThemeUtils and sits after the base theme and icon
		// links and before the app's own styles, so where rules collide it overrides the former
		// and is overridden by the latter.
		builder.AddAttribute(9, "href", ThemeUtils.GetThemeFile());
		builder.CloseElement();
		builder.AddMarkupContent(10, "\r\n    <link rel=\"stylesheet\" href=\"SyveTor.styles.css\">\r\n    <link rel=\"stylesheet\" href=\"css/site.css\">\r\n\r\n    \r\n    ");
		builder.AddMarkupContent(11, "<style>\r\n        html[data-bs-theme='dark'] { background-color: #212529; color: #ffffff; }\r\n        html[data-bs-theme='light'] { background-color: #ffffff; color: #000000; }\r\n    </style>\r\n    ");
		// Runs synchronously in the head before the body is parsed, setting data-bs-theme from the
		// stored 'theme' value or, if there is none, from the OS dark-mode preference, so the
		// first paint already uses the right colors instead of the 'auto' value set above.
		builder.AddMarkupContent(12, "<script>\r\n        const theme = localStorage.getItem('theme') || (window.matchMedia('(prefers-color-scheme: dark)').matches ? 'dark' : 'light');\r\n        document.documentElement.setAttribute('data-bs-theme', theme);\r\n    </script>\r\n\r\n    ");
		// HeadOutlet lets routed pages contribute title and head content, and interactive mode
		// keeps that content current as the user navigates.
		builder.OpenComponent<HeadOutlet>(13);
		builder.AddComponentRenderMode(RenderMode.InteractiveServer);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(14, "\r\n");

		builder.OpenElement(15, "body");

		builder.OpenElement(16, "div");
		// The framework's reconnection handler finds this id and switches its CSS classes by
		// connection state; which of the show, failed and rejected child panels is visible depends
		// on the stylesheet rules for those classes.
		builder.AddAttribute(17, "id", "components-reconnect-modal");
		builder.AddAttribute(18, "class", "reconnect-modal components-reconnect-hide");

		builder.OpenElement(19, "div");
		builder.AddAttribute(20, "class", "show");
		builder.OpenElement(21, "div");
		builder.AddAttribute(22, "class", "row h-100 w-100 justify-content-center align-items-center m-0");
		builder.OpenElement(23, "div");
		builder.AddAttribute(24, "class", "p-3");
		builder.OpenElement(25, "p");
		builder.AddContent(26, Locale["error_connection_to_server_lost"]);
		builder.CloseElement();
		builder.AddMarkupContent(27, "\r\n                ");
		builder.OpenElement(28, "div");
		builder.AddAttribute(29, "class", "spinner-border");
		builder.AddAttribute(30, "role", "status");
		builder.OpenElement(31, "span");
		builder.AddAttribute(32, "class", "sr-only");
		builder.AddContent(33, Locale["loading"]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(34, "\r\n    ");

		builder.OpenElement(35, "div");
		builder.AddAttribute(36, "class", "failed");
		builder.OpenElement(37, "div");
		builder.AddAttribute(38, "class", "row h-100 w-100 justify-content-center align-items-center m-0");
		builder.OpenElement(39, "div");
		builder.AddAttribute(40, "class", "p-3");
		builder.OpenElement(41, "p");
		builder.AddContent(42, Locale["error_connection_attempt_failed"]);
		builder.CloseElement();
		builder.AddMarkupContent(43, "\r\n                ");
		builder.OpenElement(44, "a");
		// Reloading the whole page starts a fresh connection once the reconnect attempts have run
		// out.
		builder.AddAttribute(45, "onclick", "location.reload()");
		builder.AddAttribute(46, "class", "btn btn-danger");
		builder.AddContent(47, Locale["reload"]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(48, "\r\n    ");

		builder.OpenElement(49, "div");
		builder.AddAttribute(50, "class", "rejected");
		builder.OpenElement(51, "div");
		builder.AddAttribute(52, "class", "row h-100 w-100 justify-content-center align-items-center m-0");
		builder.OpenElement(53, "div");
		builder.AddAttribute(54, "class", "p-3");
		builder.OpenElement(55, "p");
		builder.AddContent(56, Locale["error_connection_attempt_was_rejected"]);
		builder.CloseElement();
		builder.AddMarkupContent(57, "\r\n                ");
		builder.OpenElement(58, "a");
		builder.AddAttribute(59, "onclick", "location.reload()");
		builder.AddAttribute(60, "class", "btn btn-danger");
		builder.AddContent(61, Locale["reload"]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.AddMarkupContent(62, "\r\n\r\n");

		// Routes renders the matched page; in interactive server mode its events and updates
		// travel over the connection that the overlay above watches.
		builder.OpenComponent<Routes>(63);
		builder.AddComponentRenderMode(RenderMode.InteractiveServer);
		builder.CloseComponent();
		builder.AddMarkupContent(64, "\r\n<script src=\"_framework/blazor.web.js\"></script>\r\n\r\n");

		builder.OpenElement(65, "div");
		// The framework reveals the element with this id when an unhandled error occurs; its link
		// is given an href attribute with no URL, which points at the current page, so following
		// it reloads.
		builder.AddAttribute(66, "id", "blazor-error-ui");
		builder.OpenElement(67, "div");
		builder.AddAttribute(68, "class", "d-flex justify-content-between align-items-center");
		builder.AddContent(69, Locale["error_application_error_browser"]);
		builder.AddMarkupContent(70, "\r\n        ");
		builder.OpenElement(71, "a");
		builder.AddAttribute(72, "href");
		builder.AddAttribute(73, "class", "btn btn-danger reload");
		builder.AddAttribute(74, "id", "reload");
		builder.AddContent(75, Locale["reload"]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		// Popper loads before Bootstrap's JavaScript, which uses it for dropdowns and tooltips.
		builder.AddMarkupContent(76, "\r\n\r\n<script src=\"lib/jquery/jquery.min.js\"></script>\r\n<script src=\"lib/popper.js/umd/popper.js\"></script>\r\n<script src=\"lib/bootstrap/js/bootstrap.min.js\"></script>\r\n<script src=\"js/bs-theme.js\"></script>\r\n<script src=\"js/site.js\"></script>");

		builder.CloseElement();
		builder.CloseElement();
	}
}
