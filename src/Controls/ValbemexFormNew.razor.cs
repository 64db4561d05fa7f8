/*
 * Renders a record-maintenance frame: a gradient toolbar with search, print, help, add, edit and
 * delete buttons, a centred title and save/cancel buttons, then a Bootstrap offcanvas search
 * panel, a Bootstrap modal value picker, the caller's page content and an inline style block.
 * Search and print clicks go straight to the parent's callbacks. Add, edit, delete, save and
 * cancel pass through private handlers that first set or clear the entryMode and deleteMode flags
 * and then raise the matching callback. Those two flags drive the hidden attributes, so the browse
 * buttons show until add, edit or delete is clicked, and the save/cancel pair shows until save or
 * cancel is clicked. The picker shares ListOfValues with SearchContent through a named cascading
 * value and hands the list back through onSearchClosed when the picker is closed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    /// <summary>
    /// The markup is built in code rather than in a template. The only state of its own is the two
    /// private flags: the add, edit and delete handlers set them, and only save or cancel clears
    /// them.
    /// </summary>
    public class ValbemexFormNew : ComponentBase
    {
        /// <summary>
        /// True from an add, edit or delete click until save or cancel. While true it hides both
        /// browse button lists and shows the save/cancel list.
        /// </summary>
        private bool entryMode;
        /// <summary>
        /// Set only by DeleteClick and cleared together with entryMode. It shows the question icon
        /// beside save/cancel, so a delete confirmation looks different from ordinary entry.
        /// </summary>
        private bool deleteMode;

        #region Parameters
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? Pagination { get; set; }
        [Parameter] public RenderFragment? SearchContent { get; set; }
        [Parameter] public string Title { get; set; } = "";
        [Parameter] public string Width { get; set; } = "100%";
        [Parameter] public string Height { get; set; } = "100%";
        [Parameter] public EventCallback onAddClick { get; set; }
        [Parameter] public EventCallback onEditClick { get; set; }
        [Parameter] public EventCallback onDeleteClick { get; set; }
        [Parameter] public EventCallback onPrintClick { get; set; }
        [Parameter] public EventCallback onSaveClick { get; set; }
        [Parameter] public EventCallback onCancelClick { get; set; }
        [Parameter] public EventCallback onSearchClick { get; set; }
        /// <summary>
        /// Receives the ListOfValues object itself; after a cancel it is that same list, emptied.
        /// </summary>
        [Parameter] public EventCallback<List<string>> onSearchClosed { get; set; }
        /// <summary>
        /// A reference type, so the list object the parent passes is the one cascaded to
        /// SearchContent and the one ModelClose may clear; the parent sees those changes through
        /// its own reference.
        /// </summary>
        [Parameter] public List<string> ListOfValues { get; set; } = new();
        [Parameter] public int SearchWidth { get; set; } = 400;
        [Parameter] public string SearchLeft { get; set; } = "100px";

        [Inject] private IJSRuntime js { get; set; } = null!;
        #endregion

        #region Layout
        /// <summary>
        /// Shared by both modal buttons so they sit inline with no border and almost no padding.
        /// </summary>
        private const string ModalButtonStyle = "display: inline-block;line-height: 22px; margin:2px; padding:0px; padding-bottom:2px; border: none;";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This div stays open until after the page content, so the toolbar, search panel,
            // modal and content are all its children; only the style element follows it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "CenterCol mt-0 p-0");

            // Toolbar
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "estilo round-border ml-0");
            builder.AddAttribute(4, "style", "background-image:linear-gradient(to right, #66ccff 30%, #2e2eb8 70%);");
            builder.OpenElement(5, "nav");
            builder.AddAttribute(6, "class", "navbar navbar-expand InvBanner ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "collapse navbar-collapse");
            builder.AddAttribute(9, "style", "height: 40px;");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "mt-0");
            builder.AddAttribute(12, "style", "height:38px;width:auto;");
            builder.OpenElement(13, "ul");
            builder.AddAttribute(14, "class", "navbar-nav");
            // Hides search, print and help during entry. The title list next to it has no hidden
            // attribute and stays visible in both modes.
            builder.AddAttribute(15, "hidden", entryMode);
            // The href must match the offcanvas id further down. Bootstrap's data attributes open
            // the panel; the click is also raised as onSearchClick.
            AddToolButton(builder, 16, "q", onSearchClick, "<i class=\"bi bi-search\" style=\"font-size: 1.3rem; color: white\"></i>", true);
            // Print passes false, so it gets no offcanvas toggle attributes and only raises
            // onPrintClick. Both buttons attach the parent's callback unchanged, so a click
            // re-renders the parent, not this component, and the flags are left as they are.
            AddToolButton(builder, 17, "p", onPrintClick, "<i class=\"bi bi-printer\" style=\"font-size: 1.3rem; color: white\"></i>", false);
            builder.AddMarkupContent(18, "<li class=\"nav-item\"><button class=\"btn mx-1 ValbemexFrmBtn\"><i class=\"bi bi-question-lg\" style=\"font-size: 1.3rem; color: white\"></i></button></li>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n\r\n                ");

            builder.OpenElement(20, "ul");
            builder.AddAttribute(21, "class", "navbar-nav mx-auto mb-xl-0");
            builder.OpenElement(22, "li");
            builder.AddAttribute(23, "class", "nav-item");
            builder.OpenElement(24, "strong");
            builder.AddAttribute(25, "style", "font-size: 1.4em; text-shadow: -3px 3px 4px darkblue;");
            builder.AddContent(26, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n                ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mt-0");
            builder.AddAttribute(30, "style", "height:38px;width:auto;");

            builder.OpenElement(31, "ul");
            builder.AddAttribute(32, "class", "navbar-nav");
            builder.AddAttribute(33, "hidden", entryMode);
            builder.OpenElement(34, "li");
            builder.AddAttribute(35, "class", "nav-item");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(38, "accesskey", "a");
            // Creating the callback with this component as receiver makes Blazor re-render it
            // after AddClick runs, which applies the new entryMode to the hidden attributes.
            // AddClick returns at its first await, so that render can happen while the parent's
            // handler is still running.
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddClick));
            builder.AddMarkupContent(40, "<i class=\"bi bi-plus-lg\" style=\"font-size: 1.3rem; color: white\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n                        ");
            builder.OpenElement(42, "li");
            builder.AddAttribute(43, "class", "nav-item");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(46, "accesskey", "e");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditClick));
            builder.AddMarkupContent(48, "<i class=\"bi bi-pencil\" style=\"font-size: 1.3rem; color: white\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n                        ");
            builder.OpenElement(50, "li");
            builder.AddAttribute(51, "class", "nav-item");
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(54, "accesskey", "d");
            // Same pattern as add and edit, but DeleteClick also turns on deleteMode.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteClick));
            builder.AddMarkupContent(56, "<i class=\"bi bi-trash\" style=\"font-size: 1.3rem; color: lightcoral\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n                    ");

            builder.OpenElement(58, "ul");
            builder.AddAttribute(59, "class", "navbar-nav");
            // The inverse of the browse lists: shown only while entryMode is true. Example: after
            // a delete click both flags are true, so the lists at 61 and 89 are hidden and this
            // list shows with the question icon; after save or cancel both flags are false and the
            // layout returns to browse.
            builder.AddAttribute(60, "hidden", !entryMode);
            builder.OpenElement(61, "li");
            builder.AddAttribute(62, "class", "nav-item");
            builder.AddAttribute(63, "hidden", !deleteMode);
            builder.AddMarkupContent(64, "<i class=\"bi bi-patch-question-fill\" style=\"font-size: 1.6rem; color: lightcoral\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                        ");
            builder.OpenElement(66, "li");
            builder.AddAttribute(67, "class", "nav-item");
            builder.OpenElement(68, "button");
            builder.AddAttribute(69, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(70, "accesskey", "s");
            // Save and cancel both clear the two flags before raising the parent's callback,
            // whatever that callback then does.
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveClick));
            builder.AddMarkupContent(72, "<i class=\"bi bi-check-lg\" style=\"font-size: 1.4rem; color: greenyellow\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(73, "\r\n                        ");
            builder.OpenElement(74, "li");
            builder.AddAttribute(75, "class", "nav-item px-2");
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(78, "accesskey", "c");
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
            builder.AddMarkupContent(80, "<i class=\"bi bi-x-lg\" style=\"font-size: 1.4rem; color: darkorange\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes, in order, the right-hand div, the collapse div, the nav and the toolbar div.
            // The outer div opened first stays open.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n\r\n\r\n    ");

            // Search panel
            builder.OpenElement(82, "div");
            // The search button's data attributes open this offcanvas. data-bs-backdrop false and
            // data-bs-scroll true leave the page visible and scrollable while it is open.
            builder.AddAttribute(83, "class", "offcanvas offcanvas-bottom");
            builder.AddAttribute(84, "tabindex", "-1");
            builder.AddAttribute(85, "id", "offcanvasExample");
            builder.AddAttribute(86, "data-bs-scroll", "true");
            builder.AddAttribute(87, "data-bs-backdrop", "false");
            builder.AddAttribute(88, "aria-labelledby", "offcanvasExampleLabel");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "offcanvas-header");
            builder.AddAttribute(91, "style", "height:20px;background-color:lightsteelblue;");
            builder.OpenElement(92, "h5");
            builder.AddAttribute(93, "class", "offcanvas-title");
            builder.AddAttribute(94, "id", "offcanvasExampleLabel");
            builder.AddContent(95, "Search ");
            builder.AddContent(96, Title);
            builder.CloseElement();
            // This close button relies only on Bootstrap's data-bs-dismiss; no .NET callback is
            // attached, so closing the panel raises nothing.
            builder.AddMarkupContent(97, "\r\n            <button type=\"button\" class=\"btn-close text-reset\" data-bs-dismiss=\"offcanvas\" aria-label=\"Close\"></button>");
            builder.CloseElement();
            builder.AddMarkupContent(98, "\r\n        ");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "offcanvas-body p-0 px-1");
            // SearchContent is rendered here directly, without the ListOfVal cascade, and rendered
            // again inside the modal with it.
            builder.AddContent(101, SearchContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(102, "\r\n\r\n    \r\n    ");

            // Value picker dialog
            builder.OpenElement(103, "div");
            // Bootstrap shows and hides this modal from data attributes. Both header buttons carry
            // data-bs-dismiss, and each also calls ModelClose.
            builder.AddAttribute(104, "class", "modal fade");
            builder.AddAttribute(105, "id", "exampleModal");
            builder.AddAttribute(106, "tabindex", "-1");
            builder.AddAttribute(107, "aria-labelledby", "exampleModalLabel");
            builder.AddAttribute(108, "aria-hidden", "true");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "modal-dialog modal-dialog-scrollable");
            // SearchLeft is concatenated unchanged, so it must include its unit. Example: "100px"
            // gives "margin-left:100px".
            builder.AddAttribute(111, "style", "margin-left:" + SearchLeft);
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "modal-content");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "modal-header");
            builder.AddAttribute(116, "style", "padding:5px");
            builder.OpenElement(117, "h5");
            builder.AddAttribute(118, "class", "modal-title");
            builder.AddAttribute(119, "id", "exampleModalLabel");
            builder.AddContent(120, Title);
            builder.CloseElement();
            builder.AddMarkupContent(121, "\r\n                    ");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "row-cols-3");
            builder.OpenElement(124, "button");
            builder.AddAttribute(125, "type", "button");
            builder.AddAttribute(126, "class", "btn");
            // The check button calls ModelClose(false), which keeps the list as chosen and hands
            // it to onSearchClosed.
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModelClose(false)));
            builder.AddAttribute(128, "accesskey", "s");
            builder.AddAttribute(129, "data-bs-dismiss", "modal");
            builder.AddAttribute(130, "style", ModalButtonStyle);
            builder.AddMarkupContent(131, "<i class=\"bi bi-check-square-fill\" style=\"font-size: 2.1rem; color: dodgerblue\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(132, "\r\n                        ");
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "type", "button");
            builder.AddAttribute(135, "class", "btn");
            // The cross button calls ModelClose(true), which empties the list first, so
            // onSearchClosed receives an empty list.
            builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModelClose(true)));
            builder.AddAttribute(137, "accesskey", "c");
            builder.AddAttribute(138, "data-bs-dismiss", "modal");
            builder.AddAttribute(139, "style", ModalButtonStyle);
            builder.AddMarkupContent(140, "<i class=\"bi bi-x-square-fill\" style=\"font-size: 2.1rem; color: gray\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(141, "\r\n                ");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "modal-body p-1");
            // Components inside SearchContent can receive ListOfValues through a cascading
            // parameter named ListOfVal. It is the same list object, so changes made to it through
            // that parameter are what ModelClose later passes on.
            builder.OpenComponent<CascadingValue<List<string>>>(144);
            builder.AddAttribute(145, "Value", ListOfValues);
            builder.AddAttribute(146, "Name", "ListOfVal");
            builder.AddAttribute(147, "ChildContent", (RenderFragment)(inner => inner.AddContent(148, SearchContent)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(149, "\r\n\r\n    ");

            // Page content
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "id", "ChildContent");
            builder.AddAttribute(152, "class", "estilo mb-2");
            builder.AddAttribute(153, "style", "text-align:center; box-shadow: 3px 3px 9px gray;");
            // Sits in a div with the estilo class, so the page content takes the same Width as the
            // toolbar.
            builder.AddContent(154, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(155, "\r\n\r\n");

            // The style element is emitted on every render, after the outer div, and its rules
            // apply to the whole document. Width is spliced into the .estilo rule: for example,
            // "80%" gives ".estilo { width: 80%; }", which sizes both the toolbar div and the
            // content div because both carry estilo.
            builder.OpenElement(156, "style");
            builder.AddMarkupContent(157, "\r\n    .h70 {\r\n        height: 70%;\r\n    }\r\n\r\n    .modal-content {\r\n        width: max-content;\r\n    }\r\n\r\n    .control-sidebar {\r\n        width: 50% !important;\r\n    }\r\n\r\n\r\n    h3 {\r\n        font-family: 'Verdana', 'Geneva', 'Tahoma', 'sans-serif';\r\n        font-size: 1.2em;\r\n    }\r\n\r\n    .offcanvas.offcanvas-bottom {\r\n        height: 50% !important;\r\n        background-color: lightgray;\r\n    }\r\n\r\n    .estilo {\r\n        width: ");
            builder.AddContent(158, Width);
            builder.AddMarkupContent(159, ";\r\n    }\r\n\r\n    .fadeBorder {\r\n        border-left: solid 2px dodgerblue;\r\n        border-right: solid 2px dodgerblue;\r\n        border-bottom: solid 2px dodgerblue;\r\n        border-top: none;\r\n    }\r\n\r\n    .fadein {\r\n        height: 0px;\r\n        transition: height;\r\n        transition-delay: 100ms;\r\n        transition-duration: 800ms;\r\n        border-bottom: none;\r\n    }\r\n\r\n    .fadeout {\r\n        height: 68px;\r\n        transition: height;\r\n        transition-delay: 100ms;\r\n        transition-duration: 1000ms;\r\n        border-bottom: solid 2px dodgerblue;\r\n    }\r\n\r\n    .StartRow {\r\n        display: flex;\r\n        flex-direction: row;\r\n        align-items: center;\r\n        justify-content: start;\r\n    }\r\n\r\n    .CenterRow {\r\n        display: flex;\r\n        flex-direction: row;\r\n        align-items: center;\r\n        justify-content: space-around;\r\n    }\r\n\r\n    table {\r\n        margin-bottom: 0px !important;\r\n    }\r\n\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives each button its own sequence space, so the inner numbers can restart at
        /// 0 on every call without clashing with outer numbers. The region itself sits at the
        /// sequence passed in: 16 for search, 17 for print.
        /// </summary>
        private void AddToolButton(RenderTreeBuilder builder, int sequence, string accessKey, EventCallback onClick, string icon, bool opensSearch)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn mx-1 ValbemexFrmBtn");
            builder.AddAttribute(4, "accesskey", accessKey);
            // When opensSearch is false, numbers 5–7 are skipped and the sequence jumps from 4 to
            // 8. That is fine, because sequence numbers only identify positions in the code.
            if (opensSearch)
            {
                builder.AddAttribute(5, "data-bs-toggle", "offcanvas");
                builder.AddAttribute(6, "href", "#offcanvasExample");
                builder.AddAttribute(7, "aria-controls", "offcanvasExample");
            }
            // The parent's EventCallback is attached directly, so its receiver, not this
            // component, is re-rendered after the click.
            builder.AddAttribute(8, "onclick", onClick);
            builder.AddMarkupContent(9, icon);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion

        #region Functions
        /// <summary>
        /// The flag is set before the await, so it is already true when the render that follows the
        /// event runs.
        /// </summary>
        private async void AddClick()
        {
            entryMode = true;
            await onAddClick.InvokeAsync();
        }
        private async void EditClick()
        {
            entryMode = true;
            await onEditClick.InvokeAsync();
        }
        /// <summary>
        /// The only place deleteMode becomes true.
        /// </summary>
        private async void DeleteClick()
        {
            entryMode = true;
            deleteMode = true;
            await onDeleteClick.InvokeAsync();
        }
        private async void SaveClick()
        {
            entryMode = false;
            deleteMode = false;
            await onSaveClick.InvokeAsync();
        }
        private async void CancelClick()
        {

            entryMode = false;
            deleteMode = false;
            await onCancelClick.InvokeAsync();
        }

        /// <summary>
        /// Public, so a parent holding a reference can call it too. Example: with the list holding
        /// "A" and "B", ModelClose(true) clears it and the callback gets an empty list, which also
        /// stays empty afterwards; ModelClose(false) passes "A" and "B" unchanged.
        /// </summary>
        public void ModelClose(bool isCancel)
        {
            if (isCancel)
            {
                ListOfValues.Clear();
            }
            onSearchClosed.InvokeAsync(ListOfValues);
        }
        #endregion
    }
}
