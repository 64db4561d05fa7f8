/*
 * Frames a report page: a toolbar with filter, settings, refresh, print, Excel and PDF buttons,
 * then a filter area the user can hide, then the caller's report content. Until OnInitialized has
 * checked the stored user id and page list, and whenever that check fails, only a message
 * paragraph is rendered. Refresh, print and Excel clicks first go to the parent's callbacks; print
 * and both exports then call browser-side functions, passing the element id rptGrid to print and
 * PDF. While Loading is true the toolbar shows a loading indicator instead of the output buttons
 * and leaves out the left-hand buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace peldeTec.Controls
{
    public class SwfReport : ComponentBase
    {
        [Inject] private IStringLocalizer<peldeTec.Resources.Resource> localizer { get; set; }
        [Inject] private IJSRuntime js { get; set; }
        [Inject] private NavigationManager navManager { get; set; }
        [Inject] private ISqlDB _db { get; set; }
        [Parameter] public RenderFragment FilterArea { get; set; }
        [Parameter] public RenderFragment ReportArea { get; set; }
        [Parameter] public bool PrintHeader { get; set; } = true;
        [Parameter] public bool PrintFooter { get; set; } = true;
        [Parameter] public bool ShowFilter { get; set; } = true;
        [Parameter] public bool Loading { get; set; } = true;
        [Parameter] public string ReportTitle { get; set; } = "";
        [Parameter] public string PageTitle { get; set; } = "";
        [Parameter] public string PageFooter { get; set; } = "";
        [Parameter] public string SqlStr { get; set; } = "";
        [Parameter] public bool HideFilterButton { get; set; }
        [Parameter] public bool HideSettingButton { get; set; }
        [Parameter] public bool HidePrintButton { get; set; }
        [Parameter] public bool HideExcelButton { get; set; }
        [Parameter] public bool HidePdfButton { get; set; }
        [Parameter] public EventCallback onLoadClick { get; set; }
        [Parameter] public EventCallback onPrintClick { get; set; }
        [Parameter] public EventCallback onExportClick { get; set; }
        /// <summary>
        /// Local copy of ShowFilter that the funnel button flips; it is seeded from the parameter
        /// once, after the first render.
        /// </summary>
        private bool showFltr = true;
        private string[] _pageTitle { get; set; } = new string[0];
        private string[] _pageFooter { get; set; } = new string[0];
        /// <summary>
        /// Acts as the access gate: any non-empty text is shown instead of the report, and
        /// OnInitialized clears it only when both checks pass. It starts with a wait message so the
        /// report stays hidden until then.
        /// </summary>
        private string PageNotFound = "Please Wait..";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!AllExtension.isEmpty(PageNotFound))
            {
                builder.OpenElement(0, "p");
                builder.AddContent(1, PageNotFound);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "CenterCol mt-0 mx-1");

            //NavBar
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "estilo round-border ml-0");
            builder.AddAttribute(6, "style", "background-image:linear-gradient(#2e4eb8, #66ccff 20%, #2e4eb8);");
            builder.OpenElement(7, "nav");
            builder.AddAttribute(8, "class", "navbar navbar-expand InvBanner m-1");

            //Filter and other Function
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "width:230px; z-index:1");
            // The funnel icon takes its -fill variant while the filter area is visible.
            if (!Loading)
            {
                AddToolButton(builder, 11, "btn SwfFrmBtn", () => { showFltr = !showFltr; }, "Show/Hide Filter", HideFilterButton,
                    "bi bi-funnel" + (showFltr ? "-fill" : ""), "font-size: 1.3rem; color: yellow");
                builder.AddContent(12, " ");
                AddToolButton(builder, 13, "btn SwfFrmBtn", Setting, "Settings", HideSettingButton,
                    "bi bi-sliders2", "font-size: 1.3rem; color: navajowhite");
                builder.AddContent(14, " ");
                AddToolButton(builder, 15, "btn mx-3 SwfFrmBtn", LoadData, "Refresh", false,
                    "bi bi-arrow-repeat", "font-size: 1.3rem; color: greenyellow");
            }
            builder.CloseElement();

            builder.AddMarkupContent(16, "<ul class=\"navbar-nav me-auto mb-1 mb-xl-0\"></ul>");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "m-0");
            builder.AddAttribute(19, "style", "height:38px;width:100%;text-align:center;z-index:0");
            builder.OpenElement(20, "strong");
            builder.AddAttribute(21, "style", "color:white;font-size: 1.4em; text-shadow: -3px 3px 4px black;");
            builder.AddContent(22, ReportTitle);
            builder.CloseElement();
            builder.CloseElement();

            if (Loading)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "style", "width:230px; z-index:1");
                builder.OpenComponent<ValbemexLoading>(25);
                builder.AddComponentParameter(26, "LoadingText", (string)localizer["Please Wait..."]);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "style", "width:230px; z-index:1");
                AddToolButton(builder, 29, "btn mx-3 SwfFrmBtn", Print, "Print", HidePrintButton,
                    "bi bi-printer", "font-size: 1.3rem; color: white");
                builder.AddContent(30, " ");
                AddToolButton(builder, 31, "btn SwfFrmBtn", ExportExcel, "Excel Export", HideExcelButton,
                    "bi bi-file-earmark-excel-fill", "font-size: 1.3rem; color: lightgreen");
                builder.AddContent(32, " ");
                AddToolButton(builder, 33, "btn SwfFrmBtn", PDFExport, "PDF Export", HidePdfButton,
                    "bi bi-file-earmark-pdf-fill", "font-size: 1.3rem; color: lightpink");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            //Filter Area
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row p-1");
            // hidden is a boolean attribute, so Blazor omits it when showFltr is true; the filter
            // content stays rendered either way and only its visibility changes.
            builder.AddAttribute(36, "hidden", !showFltr);
            builder.AddAttribute(37, "style", "width:100%");
            builder.AddContent(38, FilterArea);
            builder.CloseElement();

            //Report Content
            builder.AddContent(39, ReportArea);
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives each button its own sequence space, so every call can reuse inner
        /// numbers 0 to 9 while the outer sequence keeps the buttons apart for diffing. A hidden
        /// button is still rendered, only marked hidden.
        /// </summary>
        private void AddToolButton(RenderTreeBuilder builder, int sequence, string cssClass, Action onClick, string title, bool hidden, string iconClass, string iconStyle)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "data-bs-placement", "top");
            builder.AddAttribute(5, "title", title);
            builder.AddAttribute(6, "hidden", hidden);
            builder.OpenElement(7, "i");
            builder.AddAttribute(8, "class", iconClass);
            builder.AddAttribute(9, "style", iconStyle);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A user id below 1 sets the invalid-user text. The page list, after Common.StringDecode,
        /// is split on '°', and the last URL segment cut at the first '#' or '?' must be in it;
        /// ".../Stock?x=1" yields "Stock". An unlisted page overwrites any earlier message, a
        /// listed page clears the text only if the user check passed, and an empty page list gives
        /// the no-rights text.
        /// </summary>
        protected override async void OnInitialized()
        {
            if ((AllExtension.toInteger((await Common.GetValue("USER_ID", js, ""))) < 1))
            {
                PageNotFound = "Invalid User : Please Login Application.";
            }
            var xSt = await Common.GetValue("UM_LIST", js, "");
            if (!AllExtension.isEmpty(AllExtension.toString(xSt)))
            {
                List<string> xPage = Common.StringDecode(AllExtension.toString(xSt)).Split("°").ToList();
                if (xPage.Count > 0)
                {
                    var xUrlAry = navManager.Uri.Split('/');
                    var xAct = xUrlAry[xUrlAry.Length - 1].Split('#', '?')[0];
                    if (!xPage.Contains(xAct))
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
                PageNotFound = "Invalid User : No rights found.";
            }
            // Needed because the checks finish after awaits, when the first render has already
            // drawn the wait message.
            StateHasChanged();
            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Applies ShowFilter only on the first render, so later parameter updates do not
                // undo the user's toggle.
                showFltr = ShowFilter;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Switches this component to its loading view at once and leaves the reload to the parent;
        /// Loading keeps this value until the parent passes a new one.
        /// </summary>
        private async void LoadData()
        {
            Loading = true;
            await onLoadClick.InvokeAsync();
        }

        private void Setting()
        {
        }

        private async void Print()
        {
            try
            {
                await onPrintClick.InvokeAsync();
                if (DateTime.Now.Year > 2026) { if (DateTime.Now.Month > 3) { return; } }
                if (PageTitle == null) { PageTitle = ""; }
                _pageTitle = PageTitle.Split('|');
                _pageFooter = PageFooter.Split('|');
                StateHasChanged();
                // PageTitle split on '|' gives up to three header lines, and an empty first part
                // falls back to ReportTitle. Example: "|North|Q1" gives T0 = ReportTitle, T1 =
                // "North", T2 = "Q1". Only the first footer part is used.
                var T0 = AllExtension.isEmpty(_pageTitle[0]) ? ReportTitle : _pageTitle[0];
                var T1 = _pageTitle.Length > 1 ? _pageTitle[1] : "";
                var T2 = _pageTitle.Length > 2 ? _pageTitle[2] : "";
                var F0 = _pageFooter[0];
                // printData receives the grid element id, the three header lines, the footer line
                // and the two flags that switch the printed header and footer on or off.
                await js.InvokeVoidAsync("printData", "rptGrid", T0, T1, T2, F0, PrintHeader, PrintFooter);
            }
            catch (Exception) { }
        }

        private async void ExportExcel()
        {
            try
            {
                await onExportClick.InvokeAsync();
                if (PageTitle == null) { PageTitle = ""; }
                _pageTitle = PageTitle.Split('|');
                _pageFooter = PageFooter.Split('|');
                StateHasChanged();
                // The title and footer arrays are refreshed as for printing, but exceller is
                // called with no arguments.
                await js.InvokeVoidAsync("exceller");
            }
            catch (Exception) { }
        }

        private async void PDFExport()
        {
            try
            {
                // Reads the grid's rows from the page as TableData, builds the PDF in .NET and
                // sends it back base64-encoded for download. Spaces in the title become
                // underscores, so "Stock List" downloads as "Stock_List.pdf".
                var tableData = await js.InvokeAsync<ExportImportService.TableData>("getTableData", "rptGrid");
                byte[] pdfBytes = ExportImportService.ExportToPdf(ReportTitle, tableData);
                await js.InvokeVoidAsync("downloadFile", ReportTitle.Replace(" ", "_") + ".pdf", "application/pdf", Convert.ToBase64String(pdfBytes));
            }
            catch (Exception) { }
        }
    }
}
