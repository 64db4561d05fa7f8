/*
 * Frames a page with a gradient title bar, an optional pagination fragment, a loading indicator, a
 * bottom offcanvas search panel and the child content area. Nothing but a paragraph showing
 * PageNotFound is rendered until that text is empty. After the first render, the component reads
 * USER_ID and UM_LIST through Common.GetValue over JS interop and decodes the form list. It then
 * checks whether the last URL segment is in that list, and it clears PageNotFound only when the
 * page is listed and the user check passed. ModelClose hands ListOfValues to onSearchClosed,
 * emptying it first on cancel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    public class SwfForm : ComponentBase
    {
        #region Properties

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        [Inject]
        private NavigationManager navManager { get; set; }

        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string Width { get; set; } = "100%";

        [Parameter]
        public string Height { get; set; } = "100%";

        /// <summary>
        /// Filled by search content elsewhere and passed out through onSearchClosed when the search
        /// panel closes.
        /// </summary>
        public List<string> ListOfValues { get; set; } = new List<string>();

        /// <summary>
        /// Non-empty text means access is not yet granted and is shown instead of the form; the
        /// initial value covers the time before the async checks finish.
        /// </summary>
        private string PageNotFound = "Please Wait..!";

        [Parameter]
        public bool Loading { get; set; }
        #endregion Properties

        #region Parameters

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment Pagination { get; set; }

        [Parameter]
        public RenderFragment SearchContent { get; set; }

        [Parameter]
        public EventCallback<List<string>> onSearchClosed { get; set; }

        #endregion Parameters

        #region Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This gate returns before any layout is built, so ChildContent is not rendered at all
            // while a message is pending.
            if (!AllExtension.isEmpty(PageNotFound))
            {
                builder.OpenElement(0, "p");
                builder.AddContent(1, PageNotFound);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "CenterCol mt-0 p-0");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "estilo round-border ml-0");
            builder.AddAttribute(6, "style", "width:" + Width + ";background-image:linear-gradient(to right, #66ccff 30%, #2e2eb8 70%);");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "width:100%;height:35px;");

            builder.OpenElement(9, "div");
            // The title is absolutely positioned at z-index 1 beneath the pagination at z-index 2,
            // so both share the same 35px header row.
            builder.AddAttribute(10, "style", "position: absolute;z-index:1; text-align:center; width:" + Width);
            builder.OpenElement(11, "strong");
            builder.AddAttribute(12, "style", "color:white; font-size: 1.4em; text-shadow: -3px 3px 4px darkblue;");
            builder.AddContent(13, Title);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n                ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "style", "position: relative;z-index:2;");
            builder.AddContent(17, Pagination);
            builder.CloseElement();

            // The loading indicator is shown only while the Loading parameter is true and uses a
            // localized "Please Wait..." text.
            if (Loading)
            {
                builder.OpenElement(18, "ul");
                builder.AddAttribute(19, "class", "ml-auto");
                builder.AddAttribute(20, "style", "height:35px;margin-bottom:0px;display:flex;list-style:none;padding-right: 0px;");
                builder.OpenElement(21, "li");
                builder.AddAttribute(22, "class", "page-item");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "text-primary");
                builder.OpenComponent<ValbemexLoading>(25);
                builder.AddComponentParameter(26, "LoadingText", (string)localizer["Please Wait..."]);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(27, "\r\n\r\n        ");

            // Bootstrap offcanvas panel sliding from the bottom; the fixed id lets the markup
            // button and data-bs-dismiss close it.
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "offcanvas offcanvas-bottom");
            builder.AddAttribute(30, "style", "height:65%;opacity:95%;");
            builder.AddAttribute(31, "tabindex", "-1");
            builder.AddAttribute(32, "id", "offcanvasExample");
            builder.AddAttribute(33, "data-bs-scroll", "true");
            builder.AddAttribute(34, "data-bs-backdrop", "false");
            builder.AddAttribute(35, "aria-labelledby", "offcanvasExampleLabel");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "offcanvas-header");
            builder.AddAttribute(38, "style", "height:20px;background-color:lightsteelblue;");
            builder.OpenElement(39, "h5");
            builder.AddAttribute(40, "class", "offcanvas-title");
            builder.AddAttribute(41, "id", "offcanvasExampleLabel");
            builder.AddContent(42, Title);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                <button type=\"button\" class=\"btn-close text-reset\" data-bs-dismiss=\"offcanvas\" aria-label=\"Close\"></button>");
            builder.CloseElement();

            builder.AddMarkupContent(44, "\r\n            ");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "offcanvas-body p-0 px-1");
            builder.AddContent(47, SearchContent);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(48, "\r\n        ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "id", "ChildContent");
            builder.AddAttribute(51, "class", "estilo mb-2");
            builder.AddAttribute(52, "style", "width:" + Width + ";text-align:center; box-shadow: 3px 3px 9px gray;");
            builder.AddContent(53, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion Render

        #region Events

        /// <summary>
        /// Runs as async void after the first render, so the awaited JS calls complete after the
        /// initial "Please Wait" paragraph is already shown, and StateHasChanged at the end is what
        /// displays the outcome.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // A missing or non-numeric USER_ID that converts below 1 sets the invalid-user
                // message, which the later access branches can overwrite but not clear.
                if (AllExtension.toInteger(await Common.GetValue("USER_ID",js,"")) < 1)
                {
                    PageNotFound = "Invalid User : Please Login Application.";
                }
            
                string user_forms = await Common.GetValue("UM_LIST", js, "");

                if (!AllExtension.isEmpty(AllExtension.toString(user_forms)))
                {
                    string[] forms = (Common.StringDecode(AllExtension.toString(user_forms))).Split("°");

                    if (forms.Length > 0)
                    {
                        // The current page is the text after the last slash with any fragment or
                        // query removed, e.g. a URI ending in "/app/orders?id=3" yields "orders".
                        string[] s = (navManager.Uri.Split('/'));
                        string currentpage = (s[s.Length - 1].Split('#', '?')[0]);

                        // An unlisted page replaces any earlier message, including the
                        // invalid-user one, with the not-found text.
                        if (!forms.Contains(currentpage))
                        {
                            PageNotFound = "Swift : Sorry, there's nothing at this address.";
                        }
                        else if (!PageNotFound.StartsWith("Invalid User"))
                        {
                            PageNotFound = "";
                        }
                    }
                }
                else
                {
                    // An empty UM_LIST overrides the earlier messages with the no-rights text.
                    PageNotFound = "Invalid User : No rights found.";
                }

                StateHasChanged();
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// With isCancel true the list is cleared before the callback, so subscribers receive an
        /// empty list; the callback is not awaited.
        /// </summary>
        public void ModelClose(bool isCancel)
        {
            if (isCancel)
            {
                ListOfValues.Clear();
            }

            onSearchClosed.InvokeAsync(ListOfValues);
        }

        #endregion Events
    }
}
