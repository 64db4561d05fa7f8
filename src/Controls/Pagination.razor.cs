/*
 * Renders a toolbar for a data-entry grid or form: page navigation, page-size choice and item
 * info, plus Add, Edit, Delete, Search, Print, Save and Cancel buttons, each shown only when the
 * rights in Paging.UserCan and the current Paging.PageStatus allow it. The render tree is built by
 * hand. Each click handler writes the new status into the shared Paging object before raising the
 * matching callback, so the parent sees it and can undo it by setting Cancel. Page moves go
 * through CurrentPageNo, whose getter clamps the stored number to the last page and whose setter
 * reports [page, max page] through onPageChange. On first render the component loads the user's
 * rights for the menu named by Paging.PageName from the database, subscribes to
 * Paging.UpdatePageNo and jumps to the last page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;

namespace peldeTec.Controls;

/// <summary>
/// Generic over the item type of DataItems, but the items themselves are never read here; only
/// their count is used.
/// </summary>
public class Pagination<TItem> : ComponentBase
{
    // Properties of Pagination Control

        [Parameter]
        public int SearchWidth { get; set; } = 400;

        [Parameter]
        public string SearchLeft { get; set; } = "100px";

        [Parameter]
        public string Style { get; set; } = "";

        /// <summary>
        /// Only Count is used: it sizes the page range, the item info label and the "All" page
        /// size. While this is null, the paging controls, Edit and Delete are not rendered, and the
        /// previous, next and last page moves return at once.
        /// </summary>
        [Parameter]
        public List<TItem> DataItems { get; set; }
        /// <summary>
        /// Shared state object: this component reads and writes its PageStatus, PageSize, UserCan,
        /// MenuID and UserOptions, and the parent sees those writes. While it is null, only the
        /// empty nav and the style block are rendered.
        /// </summary>
        [Parameter]
        public DGPaging Paging { get; set; }
        [Parameter]
        public bool ShowInfo { get; set; }

        /// <summary>
        /// When true, the whole toolbar is replaced by one loading indicator, whatever the Paging
        /// state.
        /// </summary>
        [Parameter]
        public bool Loading { get; set; }
    
        /// <summary>
        /// When true, Add and Search are hidden in single-record mode (PageSize 1).
        /// </summary>
        [Parameter]
        public bool OnLineView { get; set; }

        /// <summary>
        /// Starting rights, copied into Paging.UserCan on first render only; rendering reads
        /// Paging.UserCan, so later changes to this parameter have no effect.
        /// </summary>
        [Parameter]
        public GridViewStatus GVStatus { get; set; } = GridViewStatus.AllowAddEditDeleteView;
    
        /// <summary>
        /// Receives a two-element array: the clamped current page number and the last page number,
        /// e.g. [3, 5].
        /// </summary>
        [Parameter]
        public EventCallback<int[]> onPageChange { set; get; }

        /// <summary>
        /// The handler gets an sEventArgs with Cancel false; setting Cancel to true makes AddClick,
        /// EditClick or DeleteClick put PageStatus back to View.
        /// </summary>
        [Parameter]
        public EventCallback<sEventArgs> onAddClick { set; get; }

        [Parameter]
        public EventCallback<sEventArgs> onEditClick { set; get; }

        [Parameter]
        public EventCallback<sEventArgs> onDeleteClick { set; get; }

        /// <summary>
        /// SearchClick does not read the Cancel flag afterwards.
        /// </summary>
        [Parameter]
        public EventCallback<sEventArgs> onSearchClick { set; get; }

        /// <summary>
        /// PageStatus is Print only while this callback runs and is View again after it.
        /// </summary>
        [Parameter]
        public EventCallback<sEventArgs> onPrintClick { set; get; }
        /// <summary>
        /// Setting Cancel restores the status that was current before Save, for example Edit.
        /// </summary>
        [Parameter]

        public EventCallback<sEventArgs> onSaveClick { set; get; }
        /// <summary>
        /// Invoked without being awaited; PageStatus is set to View as soon as the handler returns
        /// or first yields.
        /// </summary>
        [Parameter]

        public EventCallback<sEventArgs> onCancelClick { set; get; }

        /// <summary>
        /// Used only on first render, to look up the menu ID and the user's rights string.
        /// </summary>
        [Inject]
        ISqlDB _db { get; set; }

        /// <summary>
        /// Used to read the USER_ID and ROLL_ID values through Common.GetValue and to call the
        /// setFocus script function.
        /// </summary>
        [Inject]
        IJSRuntime js { get; set; }

        /// <summary>
        /// Supplies the loading text and the AskDelete prompt.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// Base style for every toolbar list; the left-hand lists append their own padding.
        /// </summary>
        private const string ListStyle = "height:35px;margin-bottom:0px;display:flex;list-style:none;";
        private const string WhiteIcon = "font-size: 1.3rem; color: white";

        /// <summary>
        /// Emitted as raw markup after the nav on every render, so these rules apply to the whole
        /// page while the toolbar is shown, not just inside it.
        /// </summary>
        private const string PagerStyles = @"<style>

    label.col-form-label {
    margin-left: .625rem !important;
    margin-right: .625rem !important;
    }

    li.page-item > a.page-link {
    margin-left: .0625rem !important;
    margin-right: .0625rem !important;
    border-radius: 50% !important;
    }

    .ValbemexFrmBtn {
    text-shadow: -2px 2px 4px black;
    line-height: 18px;
    padding: 4px;
    margin: 3px;
    border: solid;
    border-color: white;
    border-width: 3px;
    border-radius: 25px;
    }

    a.dropdown-item {
    padding: .25rem .5rem;
    font-size: .875rem;
    line-height: 1.5;
    }

    div.dropdown-menu {
    min-width: 4.625rem;
    }
</style>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position and distinct across branches (3–11
            // loading, 20–90 browsing, 91–101 editing, 102 styles), so the renderer can match
            // elements between renders; new elements need numbers not used yet.
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand InvBanner");
            builder.AddAttribute(2, "style", Style);
            // Loading takes precedence: no buttons, not even Save or Cancel, are rendered while it
            // is true.
            if (Loading)
            {
                builder.OpenElement(3, "ul");
                builder.AddAttribute(4, "class", "ml-auto");
                builder.AddAttribute(5, "style", ListStyle + "padding-left: 0px;");
                builder.OpenElement(6, "li");
                builder.AddAttribute(7, "class", "page-item");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "text-primary");
                builder.OpenComponent<ValbemexLoading>(10);
                builder.AddComponentParameter(11, "LoadingText", localizer["Please Wait..."].Value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (Paging != null)
            {
                // Browsing states: navigation, Print, and in single-record mode the Add, Search,
                // Edit and Delete buttons. Every other status falls to the editing branch below.
                if (Paging.PageStatus == AEDVStatus.View || Paging.PageStatus == AEDVStatus.Search)
                {
                    builder.OpenElement(20, "ul");
                    builder.AddAttribute(21, "style", ListStyle + "padding-left: 0px;");
                    // Rights are tested with a mask, so UserCan can hold several at once;
                    // AllowPaging | AllowPrint passes both this test and the print test.
                    if ((Paging.UserCan & GridViewStatus.AllowPaging) == GridViewStatus.AllowPaging && DataItems != null)
                    {
                        // Navigation and info need at least two items; with 0 or 1 item only Print
                        // and the single-record buttons can appear.
                        if (DataItems.Count > 1)
                        {
                            // A page size of 0 or less hides the first, previous, next and last
                            // buttons and the page inputs, but not the info block.
                            if (Paging.PageSize > 0)
                            {
                                // Access keys "/", "-", "+" and "*" drive first, previous, next
                                // and last page from the keyboard.
                                AddToolButton(builder, 22, "pbtnFirst", "btn m-0 ValbemexFrmBtn", "/", GoToFirstPage, "bi bi-caret-left-fill", WhiteIcon);
                                AddToolButton(builder, 23, "pbtnPrev", "btn m-0 ValbemexFrmBtn", "-", GoToPrevPage, "bi bi-caret-left", WhiteIcon);

                                builder.OpenElement(24, "li");
                                builder.AddAttribute(25, "class", "nav-item");
                                builder.OpenElement(26, "a");
                                builder.AddAttribute(27, "style", "padding-right:1px");
                                builder.OpenElement(28, "input");
                                builder.AddAttribute(29, "id", "ptxtCurrPgNo");
                                builder.AddAttribute(30, "type", "text");
                                // MaxPageNo is -1 when items or Paging are missing, but this
                                // branch runs only when both exist.
                                builder.AddAttribute(31, "max", MaxPageNo);
                                builder.AddAttribute(32, "min", "1");
                                builder.AddAttribute(33, "class", "border-0");
                                builder.AddAttribute(34, "style", "width:50px; margin-top:4px; height:24px; text-align:right; border-top-left-radius:10px; border-bottom-left-radius:10px;");
                                // Shows the clamped CurrentPageNo: typing 99 with 5 pages stores
                                // 99, displays 5, and onPageChange reports [5, 5].
                                builder.AddAttribute(35, "value", BindConverter.FormatValue(CurrentPageNo));
                                builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder<int>(this, value => CurrentPageNo = value, CurrentPageNo));
                                builder.SetUpdatesAttributeName("value");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();

                                builder.OpenElement(37, "li");
                                builder.AddAttribute(38, "class", "nav-item");
                                builder.OpenElement(39, "a");
                                builder.OpenElement(40, "input");
                                builder.AddAttribute(41, "id", "ptxtTotPg");
                                builder.AddAttribute(42, "type", "text");
                                // Read-only display of the page count.
                                builder.AddAttribute(43, "readonly");
                                builder.AddAttribute(44, "max", MaxPageNo);
                                builder.AddAttribute(45, "min", "1");
                                builder.AddAttribute(46, "value", MaxPageNo);
                                builder.AddAttribute(47, "class", "border-0");
                                builder.AddAttribute(48, "style", "width:50px; margin-top:4px; height:24px; border-top-right-radius:10px; border-bottom-right-radius:10px;");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();

                                AddToolButton(builder, 49, "pbtnNext", "btn m-0 ValbemexFrmBtn", "+", GoToNextPage, "bi bi-caret-right", WhiteIcon);
                                AddToolButton(builder, 50, "pbtnLast", "btn m-0 ValbemexFrmBtn", "*", GoToLastPage, "bi bi-caret-right-fill", WhiteIcon);
                            }
                            // The page-size and info block sits inside the two-item check, so it
                            // still shows when PageSize is 0.
                            if (ShowInfo)
                            {
                                builder.OpenElement(51, "li");
                                builder.AddAttribute(52, "class", "page-item mt-1");
                                builder.OpenElement(53, "div");
                                builder.AddAttribute(54, "class", "input-group input-group-sm");
                                builder.AddMarkupContent(55, "<label class=\"col-form-label col-form-label-sm\">Page size</label>");
                                builder.OpenElement(56, "input");
                                builder.AddAttribute(57, "type", "text");
                                builder.AddAttribute(58, "class", "form-control rounded-start");
                                builder.AddAttribute(59, "aria-label", "Text input with dropdown button");
                                builder.AddAttribute(60, "value", BindConverter.FormatValue(Paging.PageSize));
                                // Typed text goes through PageSizeSelect just like a dropdown
                                // choice, so any entry moves to the last page.
                                builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder<string>(this, PageSizeSelect, Paging.PageSize.ToString()));
                                builder.SetUpdatesAttributeName("value");
                                builder.CloseElement();
                                builder.OpenElement(62, "div");
                                builder.AddAttribute(63, "class", "input-group-append");
                                builder.AddMarkupContent(64, "<button class=\"btn btn-outline-secondary dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\"></button>");
                                builder.OpenElement(65, "div");
                                builder.AddAttribute(66, "class", "dropdown-menu dropdown-menu-right");
                                // All four fixed sizes share sequence 67; the region in
                                // AddPageSizeItem gives each item its own inner numbering.
                                foreach (var size in new[] { "5", "10", "20", "50" })
                                {
                                    AddPageSizeItem(builder, 67, size);
                                }
                                builder.AddMarkupContent(68, "<div role=\"separator\" class=\"dropdown-divider\"></div>");
                                // "All" sets PageSize to the current item count, e.g. 37 items
                                // gives PageSize 37.
                                AddPageSizeItem(builder, 69, "All");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                // Shows the one-based position of the first item on the current
                                // page against the total; if NumOfItemsToSkip returns 20 with 37
                                // items, it reads "21 of 37 items".
                                builder.AddMarkupContent(70, "<li class=\"page-item m-lg-auto\"><label class=\"col-form-label col-form-label-sm\">" + (Paging.NumOfItemsToSkip(CurrentPageNo) + 1) + " of " + DataItems.Count + " items </label></li>");
                                builder.AddMarkupContent(71, "<li class=\"page-item\"><a class=\"page-link\" href=\"#\" area-lable=\"Refresh\" title=\"Refresh the page\"><span><i class=\"bi bi-arrow-clockwise\"></i></span></a></li>");
                            }
                        }
                    }
                    // Print is offered in both browsing states, whatever the item count.
                    if ((Paging.UserCan & GridViewStatus.AllowPrint) == GridViewStatus.AllowPrint)
                        AddToolButton(builder, 72, "pbtnPrint", "btn my-0 mx-1 ValbemexFrmBtn", null, PrintClick, "bi bi-printer", WhiteIcon);
                    builder.CloseElement();

                    // Empty list with auto side margins that pushes the following buttons to the
                    // right in the flex navbar.
                    builder.AddMarkupContent(73, "<ul class=\"mx-auto\" style=\"" + ListStyle + "\"><li class=\"nav-item\"></li></ul>");

                    // Record buttons appear only when one item is shown per page, i.e. when a
                    // single record is viewed as a form.
                    if (Paging.PageSize == 1)
                    {
                        builder.OpenElement(74, "ul");
                        builder.AddAttribute(75, "style", ListStyle);
                        if ((Paging.UserCan & GridViewStatus.AllowAdd) == GridViewStatus.AllowAdd && !OnLineView)
                            AddToolButton(builder, 76, "pbtnAdd", "btn my-0 mx-1 ValbemexFrmBtn", null, AddClick, "bi bi-plus-lg", WhiteIcon);
                        // Search is gated by AllowPaging, the same right that enables navigation.
                        if ((Paging.UserCan & GridViewStatus.AllowPaging) == GridViewStatus.AllowPaging && !OnLineView)
                        {
                            builder.OpenElement(77, "li");
                            builder.AddAttribute(78, "class", "nav-item");
                            builder.OpenElement(79, "button");
                            builder.AddAttribute(80, "id", "pbtnSearch");
                            builder.AddAttribute(81, "class", "btn my-0 mx-1 ValbemexFrmBtn");
                            builder.AddAttribute(82, "type", "button");
                            builder.AddAttribute(83, "accesskey", "q");
                            // Built inline, unlike the other buttons, since it also needs the
                            // Bootstrap offcanvas attributes that open the #offcanvasExample
                            // panel.
                            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchClick));
                            builder.AddAttribute(85, "data-bs-toggle", "offcanvas");
                            builder.AddAttribute(86, "href", "#offcanvasExample");
                            builder.AddAttribute(87, "aria-controls", "offcanvasExample");
                            builder.AddMarkupContent(88, "<i class=\"bi bi-search\" style=\"" + WhiteIcon + "\"></i>");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        // Edit and Delete need a record to act on, so they are hidden when
                        // DataItems is null or empty.
                        if (DataItems != null && DataItems.Count > 0)
                        {
                            if ((Paging.UserCan & GridViewStatus.AllowEdit) == GridViewStatus.AllowEdit)
                                AddToolButton(builder, 89, "pbtnEdit", "btn my-0 mx-1 ValbemexFrmBtn", null, EditClick, "bi bi-pencil", WhiteIcon);
                            if ((Paging.UserCan & GridViewStatus.AllowDelete) == GridViewStatus.AllowDelete)
                                AddToolButton(builder, 90, "pbtnDelete", "btn my-0 mx-1 ValbemexFrmBtn", null, DeleteClick, "bi bi-trash", "font-size: 1.3rem; color: lightcoral");
                        }
                        builder.CloseElement();
                    }
                }
                else if ((Paging.UserCan & GridViewStatus.AllowAdd) == GridViewStatus.AllowAdd
                    || (Paging.UserCan & GridViewStatus.AllowEdit) == GridViewStatus.AllowEdit
                    || (Paging.UserCan & GridViewStatus.AllowDelete) == GridViewStatus.AllowDelete)
                {
                    builder.AddMarkupContent(91, "<ul class=\"mx-auto\" style=\"" + ListStyle + "\"><li class=\"nav-item\"></li></ul>");
                    builder.OpenElement(92, "ul");
                    builder.AddAttribute(93, "style", ListStyle);
                    // In Delete status the Save button serves as confirmation and is preceded by
                    // the localized AskDelete prompt.
                    if (Paging.PageStatus == AEDVStatus.Delete)
                    {
                        builder.OpenElement(94, "li");
                        builder.AddAttribute(95, "class", "nav-item");
                        builder.OpenElement(96, "div");
                        builder.AddAttribute(97, "style", "padding-right:5px; font-size: 1.5rem; color: lightsalmon");
                        builder.OpenElement(98, "span");
                        builder.AddContent(99, localizer["AskDelete"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    // Access keys "s" and "c" trigger save and cancel from the keyboard.
                    AddToolButton(builder, 100, "pbtnSave", "btn my-0 mx-1 ValbemexFrmBtn", "s", SaveClick, "bi bi-check-lg", "font-size: 1.4rem; color: greenyellow");
                    AddToolButton(builder, 101, "pbtnCancel", "btn my-0 mx-1 ValbemexFrmBtn", "c", CancelClick, "bi bi-x-lg", "font-size: 1.4rem; color: darkorange", "nav-item px-2");
                    builder.CloseElement();
                }
            }
            // Closes the nav opened at the top; the style block follows it as a sibling.
            builder.CloseElement();
            builder.AddMarkupContent(102, PagerStyles);
        }

        /// <summary>
        /// Emits one list item holding a button with an icon. The region scopes the inner sequence
        /// numbers 0–8, so one caller sequence per button is enough and the helper can be reused. A
        /// null accessKey leaves that attribute out, and itemClass lets Cancel add padding.
        /// </summary>
        private void AddToolButton(RenderTreeBuilder builder, int sequence, string id, string buttonClass, string accessKey, Action onClick, string iconClass, string iconStyle, string itemClass = "nav-item")
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", itemClass);
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "id", id);
            builder.AddAttribute(4, "class", buttonClass);
            builder.AddAttribute(5, "type", "button");
            if (accessKey != null)
                builder.AddAttribute(6, "accesskey", accessKey);
            // Created with this component as receiver, so the toolbar re-renders after each click
            // handler returns; for the async void handlers that is at their first await.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(8, "<i class=\"" + iconClass + "\" style=\"" + iconStyle + "\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The lambda captures this item's text, so a click runs PageSizeSelect with "5", "All" and
        /// so on.
        /// </summary>
        private void AddPageSizeItem(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "dropdown-item");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageSizeSelect(text)));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Delegates to Paging.MaxPageNo for the current item count and returns -1 when there is no
        /// data or no Paging.
        /// </summary>
        private int MaxPageNo
        {
            get
            {
                if (DataItems != null && Paging != null)
                    return Paging.MaxPageNo(DataItems.Count);
                return -1;
            }

        }

        /// <summary>
        /// Raw page number as last set, where 0 means not set yet; read it through CurrentPageNo,
        /// which clamps it.
        /// </summary>
        private int currPageNo = 0;
        public int CurrentPageNo
        {
            get
            {
                // Zero, negative values and anything at or past the last page map to the last
                // page: with 5 pages, 0 gives 5, 7 gives 5 and 3 gives 3. With no data both sides
                // are -1.
                if (currPageNo <= 0 || MaxPageNo <= currPageNo)
                    return MaxPageNo;
                return currPageNo;
            }
            set
            {
                // Compares with the raw field, not the clamped value: going from 7 to 9 with 5
                // pages still fires onPageChange with [5, 5], while setting the same value twice
                // fires only once.
                if(currPageNo != value)
                {
                    currPageNo = value;
                    // Not awaited; the setter does not wait for the callback to finish.
                    onPageChange.InvokeAsync(new int[2] { CurrentPageNo, MaxPageNo });
                }
            }
        }
        /// <summary>
        /// Keeps the first-render setup from running twice.
        /// </summary>
        private bool _pageLoaded = false;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && !_pageLoaded)
            {
                if(Paging != null)
                {

                    // Rights start from the parameter and may be replaced below.
                    Paging.UserCan = this.GVStatus;
                    var nId = await Common.GetValue("USER_ID", js);

                    // Removing before adding leaves exactly one subscription from this instance,
                    // even if the handler was already attached.
                    Paging.UpdatePageNo -= UpdatePageNo;
                    Paging.UpdatePageNo += UpdatePageNo;

                    // Get Menu ID
                    if(!Paging.PageName.isEmpty())
                    {
                        // A menu ID above 0 found here is required for the per-user rights lookup
                        // below.
                        string lvSql = "SELECT ID FROM @YEAR.M_MENU WHERE MENU_NAME = " + Paging.PageName.toSql("S") + ";";
                        Paging.MenuID = _db.ExecScaler<Int16>(lvSql);
                    }

                    // Special Permission
                    if (byte.Parse((await Common.GetValue("ROLL_ID", js)).toInteger().ToString()) > 2 && Paging.MenuID > 0)
                    {
                        // Reached only for role IDs above 2 with a known menu: rights are rebuilt
                        // from None, so GVStatus is discarded and the user gets only what the
                        // database grants.
                        short lnUserId = short.Parse(nId.toInteger().ToString());
                        Paging.UserCan = GridViewStatus.None;
                        // The rights come back as one string with one flag per position; each '1'
                        // sets one right, so "1101" grants Add, Edit and Print but not Delete,
                        // Paging or any option.
                        var prm = (_db.ExecScaler<string>("SELECT RTRIM(CAN_ADD) + RTRIM(CAN_EDIT) + RTRIM(CAN_DELETE) + RTRIM(CAN_PRINT) + RTRIM(CAN_VIEW) + RTRIM(CAN_OPT1) + RTRIM(CAN_OPT2) " +
                            $" FROM @YEAR.M_USER_RIGHTS WHERE USER_ID = {lnUserId} AND MENU_ID = {Paging.MenuID}")).toString().ToArray();
                        // The length checks let a short or empty result pass; missing positions
                        // simply grant nothing.
                        if (prm.Length > 0 && prm[0] == '1')
                            Paging.UserCan |= GridViewStatus.AllowAdd;
                        if (prm.Length > 1 && prm[1] == '1')
                            Paging.UserCan |= GridViewStatus.AllowEdit;
                        if (prm.Length > 2 && prm[2] == '1')
                            Paging.UserCan |= GridViewStatus.AllowDelete;
                        if (prm.Length > 3 && prm[3] == '1')
                            Paging.UserCan |= GridViewStatus.AllowPrint;
                        // With one character per column, position 4 comes from CAN_VIEW and grants
                        // AllowPaging, which also unlocks Search.
                        if (prm.Length > 4 && prm[4] == '1')
                            Paging.UserCan |= GridViewStatus.AllowPaging;
                        // Positions 5 to 9 switch on UserOptions[0] to [4]; with one character per
                        // column only the two option columns fill positions 5 and 6.
                        if (prm.Length > 5 && prm[5] == '1')
                            Paging.UserOptions[0] = true;
                        if (prm.Length > 6 && prm[6] == '1')
                            Paging.UserOptions[1] = true;
                        if (prm.Length > 7 && prm[7] == '1')
                            Paging.UserOptions[2] = true;
                        if (prm.Length > 8 && prm[8] == '1')
                            Paging.UserOptions[3] = true;
                        if (prm.Length > 9 && prm[9] == '1')
                            Paging.UserOptions[4] = true;
                    }
                    else
                    {
                        // Other roles, and pages without a menu ID, keep GVStatus and gain add,
                        // edit and delete on top of it; print and paging still come only from
                        // GVStatus.
                        Paging.UserCan |= GridViewStatus.AllowAdd;
                        Paging.UserCan |= GridViewStatus.AllowEdit;
                        Paging.UserCan |= GridViewStatus.AllowDelete;
                    }
                }
                // Runs even when Paging is null, in which case GoToLastPage returns at once;
                // otherwise the view starts on the last page and onPageChange fires, unless that
                // page number is 0.
                GoToLastPage();
                _pageLoaded = true;
                // Re-renders so the rights just loaded decide which buttons show.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Lets code holding Paging move the page by raising UpdatePageNo with the page number as
        /// sender. It writes the field directly, so onPageChange is not raised and no render is
        /// requested; values of 0 or less are ignored.
        /// </summary>
        private void UpdatePageNo(object o, EventArgs e)
        {
            int pageNo = o.toInteger();
            if (pageNo > 0)
                currPageNo = pageNo;
        }
       
        private async void AddClick()
        {
            // PageStatus is set before the callback so the parent sees Add while it handles the
            // click.
            Paging.PageStatus = AEDVStatus.Add;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            await onAddClick.InvokeAsync(ea);
            // A cancelled add goes straight back to View and re-renders the browsing toolbar.
            if (ea.Cancel)
            {
                Paging.PageStatus = AEDVStatus.View;
                this.StateHasChanged();
                return;
            }
            // Renders first so the toolbar switches to Save and Cancel, then moves focus to the
            // first entry in Paging.FormControls, which Focus passes to setFocus unchanged.
            this.StateHasChanged();
            if (Paging.FormControls != null && Paging.FormControls.Count > 0)
                await Task.Run(() => { Focus(Paging.FormControls[0]); });
        }

        private async void EditClick()
        {
            // Same flow as AddClick, but with no explicit render on success; focus still goes to
            // the first form control.
            Paging.PageStatus = AEDVStatus.Edit;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            await onEditClick.InvokeAsync(ea);
            if (ea.Cancel)
            {
                Paging.PageStatus = AEDVStatus.View;
                this.StateHasChanged();
                return;
            }
            if (Paging.FormControls != null && Paging.FormControls.Count > 0)
                await Task.Run(() => { Focus(Paging.FormControls[0]); });
        }

        private async void DeleteClick()
        {
            // In Delete status the next render shows the AskDelete prompt with Save and Cancel.
            Paging.PageStatus = AEDVStatus.Delete;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            await onDeleteClick.InvokeAsync(ea);
            if (ea.Cancel)
            {
                Paging.PageStatus = AEDVStatus.View;
                this.StateHasChanged();
                return;
            }
        }

        private async void SearchClick()
        {
            // Status stays Search after the callback, and the browsing toolbar is still shown in
            // that state.
            Paging.PageStatus = AEDVStatus.Search;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            await onSearchClick.InvokeAsync(ea);
        }

        private async void PrintClick()
        {
            // Print lasts only while the callback runs and ends as View; no render is requested
            // here.
            Paging.PageStatus = AEDVStatus.Print;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            await onPrintClick.InvokeAsync(ea);
            Paging.PageStatus = AEDVStatus.View;
        }
        private async void SaveClick()
        {
            try
            {
                // Remembered so a cancelled save returns to the earlier status, e.g. Edit, and
                // keeps the Save and Cancel bar.
                var prePageStatus = Paging.PageStatus;
                Paging.PageStatus = AEDVStatus.Save;
                sEventArgs ea = new sEventArgs();
                ea.Cancel = false;
                await onSaveClick.InvokeAsync(ea);
                if(ea.Cancel)
                {
                    Paging.PageStatus = prePageStatus;
                }
                // If not cancelled, PageStatus is left at Save.
                this.StateHasChanged();
            }
            catch (Exception e)
            {

                // An exception from the save callback is only written to the console, and
                // PageStatus stays at Save.
                Console.WriteLine("Pagination_SaveClick:" + e.Message);
            }
        }
        private void CancelClick()
        {
            // The callback's task is not awaited and PageStatus returns to View straight after, so
            // a handler that awaits sees View once it resumes.
            Paging.PageStatus = AEDVStatus.Cancel;
            sEventArgs ea = new sEventArgs();
            ea.Cancel = false;
            onCancelClick.InvokeAsync(ea);
            Paging.PageStatus = AEDVStatus.View;
            return;
        }
        
        private void PageSizeSelect(string size)
        {
            // With 37 items, "All" gives PageSize 37 and "10" gives 10; typed text follows the
            // same toInteger path.
            Paging.PageSize = size == "All" ? DataItems.Count : size.toInteger();
            // Cleared first, so that the move to the last page is handed on even when its number
            // stays the same.
            currPageNo = 0;
            GoToLastPage();
        }
        public void GoToFirstPage()
        {
            // The getter clamps only from above, so 1 stays 1 whenever at least one page exists.
            CurrentPageNo = 1;
        }
        public void GoToPrevPage()
        {
            if (Paging == null || DataItems == null)
                return;
            // Paging.PrevPageNo works from the clamped page, so a stored value past the end steps
            // back from the last page.
            CurrentPageNo = Paging.PrevPageNo(CurrentPageNo);
        }
        public void GoToNextPage()
        {
            if (Paging == null || DataItems == null)
                return;
            // Paging.NextPageNo gets the item count so it can find the upper limit.
            CurrentPageNo = Paging.NextPageNo(CurrentPageNo, DataItems.Count);
        }
        public void GoToLastPage()
        {
            if (Paging == null || DataItems == null)
                return;
            CurrentPageNo = Paging.MaxPageNo(DataItems.Count);
            // Renders right away, so the new page shows even when this is called from
            // OnAfterRenderAsync, outside any event.
            StateHasChanged();
        }
        /// <summary>
        /// Waits 100 ms on the current thread, then calls the setFocus JavaScript function with the
        /// control identifier; any failure is caught and ignored, leaving focus unchanged.
        /// </summary>
        internal async void Focus(string control)
        {
            try
            {
                System.Threading.Thread.Sleep(100);
                await js.InvokeVoidAsync("setFocus", control);
            }
            catch
            {
            }
        }
}
