/*
 * Tests the data grid in two ways. It is placed on the Example page, where twelve sales are paged
 * five at a time and grouped by category, and it is rendered on its own with small hand-made
 * lists. The Example grid is read through Rows and Names, which flatten its clickable body rows to
 * text. The standalone renders cover inline editing with its events and vetoes, typed number
 * cells, required columns, minimum rows, selection modes and footer aggregates. Column settings
 * are saved to and read back from the DG_COL_SET tables through Db, and a final class checks the
 * Pagination component paging one record at a time.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Blazored.Toast.Services;
using Blazored.Toast.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using peldeTec.Controls;
using peldeTec.Model;
using peldeTec.Pages;
using Sale = peldeTec.Pages.Example.Sale;

namespace peldeTec.Tests
{
    /// <summary>
    /// The data grid as the example page places it: twelve sales, five a page, grouped by category.
    /// </summary>
    public class GridTests : AppContext
    {
        /// <summary>
        /// Holds the latest render of the Example page. xUnit builds a new instance for each test,
        /// so each test calls RenderExample first.
        /// </summary>
        private IRenderedComponent<Example> page;

        private IElement Grid => page.Find("#grdSales");

        /// <summary>
        /// Only rows with the clickable class are taken, so group heading and group total rows are
        /// left out. Each row's non-empty cell texts are joined by spaces, for example "11 Item 11
        /// 27.50 2026-01-11 Paint".
        /// </summary>
        private List<string> Rows() => page.FindAll("#grdSales > tbody > tr.clickable")
            .Select(r => string.Join(" ", r.Children.Select(c => c.TextContent.Trim()).Where(t => t.Length > 0))).ToList();

        /// <summary>
        /// Takes the second and third words of each row, e.g. "Item 11" from the example above.
        /// This relies on the id coming first and the name being two words.
        /// </summary>
        private List<string> Names() => Rows().Select(r => r.Split(' ')[1] + " " + r.Split(' ')[2]).ToList();

        private void RenderExample() => page = Render<Example>();

        /// <summary>
        /// Pager elements are searched inside the grid component, so ids such as #pbtnFirst resolve
        /// to the grid's own pager.
        /// </summary>
        private IRenderedComponent<ValbemexDataGrid<Sale>> GridCut => page.FindComponent<ValbemexDataGrid<Sale>>();

        [Fact]
        public void ShowsHeaderRowsFormatsAlignmentAndFooterTotals()
        {
            RenderExample();
            var heads = page.FindAll("#grdSales thead tr");
            // The first header row holds the "Sale" band; Price and Date sit in the second row
            // below it.
            Assert.Contains("Sale", heads[0].TextContent);
            Assert.Contains("Price", heads[1].TextContent);
            Assert.Contains("Date", heads[1].TextContent);
            // The first render shows the last page. Twelve rows at five a page make pages 1–5,
            // 6–10 and 11–12, so only items 11 and 12 appear.
            Assert.Equal(new[] { "11 Item 11 27.50 2026-01-11 Paint", "12 Item 12 30.00 2026-01-12 Paint" }, Rows());
            // The price cell is right-aligned.
            Assert.Equal("right", page.FindAll("#grdSales > tbody > tr.clickable")[0].QuerySelector("td#PRICE").GetAttribute("align"));
            var footer = page.Find("#grdSales tfoot").TextContent;
            Assert.Contains("12", footer);
            // The asserted prices are 2.50 times the item number, so the footer sum is 2.50 ×
            // (1+…+12) = 2.50 × 78 = 195.00, beside the count of 12.
            Assert.Contains("195.00", footer);
        }

        [Fact]
        public void SearchBoxReplacesTheRowsEachTime()
        {
            RenderExample();
            // Each search replaces the previous one: "Item 3" after "Item 2" finds Item 3 and does
            // not narrow within Item 2's results.
            page.Find("input.search-input").Input("Item 2");
            Assert.Equal(new[] { "Item 2" }, Names());
            page.Find("input.search-input").Input("Item 3");
            Assert.Equal(new[] { "Item 3" }, Names());
            // "10" matches Item 10 by name and Item 4 by its price of 10.00, so the search looks
            // across columns.
            page.Find("input.search-input").Input("10");
            Assert.Equal(new[] { "Item 4", "Item 10" }, Names());
        }

        [Fact]
        public void ColumnFiltersStackAndUseTheirOperators()
        {
            RenderExample();
            // Ctrl+Q on the grid's scroll area shows the per-column filter inputs that the lines
            // below type into.
            GridCut.Find("div.table-responsive").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "q", CtrlKey = true });
            // ">26" keeps prices above 26, which are 27.50 and 30.00.
            page.Find("#PRICE_Fltr").Input(">26");
            Assert.Equal(new[] { "Item 11", "Item 12" }, Names());
            // The name filter stacks on the price filter and leaves only Item 12.
            page.Find("#NAME_Fltr").Input("12");
            Assert.Equal(new[] { "Item 12" }, Names());
            page.Find("#NAME_Fltr").Input("");
            page.Find("#PRICE_Fltr").Input("=2.50");
            Assert.Equal(new[] { "Item 1" }, Names());
            // "<5" is strict, so Item 2 at 5.00 is left out and only Item 1 at 2.50 stays.
            page.Find("#PRICE_Fltr").Input("<5");
            Assert.Equal(new[] { "Item 1" }, Names());
            page.Find("#PRICE_Fltr").Input("!2.50");
            // "!2.50" drops Item 1 and leaves 11 rows, which make 3 pages at five a page.
            Assert.Equal(3, GridCut.Find("#ptxtTotPg").GetAttribute("value").toInteger());
            page.Find("#PRICE_Fltr").Input("");
            // Date filters compare dates: after 2026-01-10 leaves the rows sold on the 11th and
            // 12th.
            page.Find("#SOLD_ON_Fltr").Input(">2026-01-10");
            Assert.Equal(new[] { "Item 11", "Item 12" }, Names());
        }

        [Fact]
        public void PagerMovesBetweenPagesAndStaysAfterTheFirstRender()
        {
            RenderExample();
            page.WaitForAssertion(() => Assert.NotNull(GridCut.Find("#pbtnFirst")));
            // First is clicked to leave the last page that the first render shows.
            GridCut.Find("#pbtnFirst").Click();
            Assert.Equal(new[] { "Item 1", "Item 2", "Item 3", "Item 4", "Item 5" }, Names());
            GridCut.Find("#pbtnNext").Click();
            Assert.Equal(new[] { "Item 6", "Item 7", "Item 8", "Item 9", "Item 10" }, Names());
            GridCut.Find("#pbtnLast").Click();
            Assert.Equal(new[] { "Item 11", "Item 12" }, Names());
            GridCut.Find("#pbtnPrev").Click();
            // Prev from the last page goes back to the 6–10 page.
            Assert.Equal("Item 6", Names()[0]);
        }

        [Fact]
        public void GridPagerStaysInRangeAndFollowsTheGridsOwnMoves()
        {
            RenderExample();
            // A typed page number past the end shows the last page.
            GridCut.Find("#ptxtCurrPgNo").Change("99");
            Assert.Equal(new[] { "Item 11", "Item 12" }, Names());
            for (int i = 0; i < 2; i++)
            {
                // Each pass deletes the last visible row and confirms with the check button. Two
                // passes remove items 11 and 12.
                page.FindAll("#grdSales button[title='Delete Row']").Last().Click();
                page.FindAll("#grdSales button").First(b => b.QuerySelector(".bi-check-square-fill") != null).Click();
            }
            // Page 3 is now empty, so the grid falls back to the 6–10 page.
            Assert.Equal(new[] { "Item 6", "Item 7", "Item 8", "Item 9", "Item 10" }, Names());
            GridCut.Find("#pbtnFirst").Click();
            page.Find("input.search-input").Input("Item 1");
            page.Find("input.search-input").Input("");
            // After the search is cleared, 10 rows remain and the pager shows page 2, the last
            // page, just as the first render shows the last page.
            Assert.Equal("2", GridCut.Find("#ptxtCurrPgNo").GetAttribute("value"));
        }

        [Fact]
        public void FreezeButtonFreezesTheGridsFirstColumns()
        {
            RenderExample();
            page.Find("#btnFreeze").Click();
            // The column count reaches the script as a short.
            Assert.Equal(new object[] { "grdSales", (short)2 }, JSInterop.Invocations["setFreezeColumn"].Single().Arguments);

            // peldeTec.js's setFreezeColumn in node over the grid's drawn rows (section, cell spans); after a
            // sideways scroll it prints, per row, the cells moved back by the scroll.
            var rows = ((IHtmlTableElement)Grid).Rows.Select(r => new object[] { r.ParentElement.TagName,
                r.Cells.Select(c => new[] { c.ColumnSpan, c.RowSpan }) });
            // The script builds a fake window, document and table from the drawn rows, then
            // evaluates peldeTec.js from node's working directory. It freezes two columns, fires
            // the scroll handler at scrollLeft 265 and prints, for each row, the indices of cells
            // whose left is 265px.
            var script = "global.window = {}; const box = { scrollLeft: 0, addEventListener: (e, f) => box.scroll = f }, sections = {};"
                + "const table = { parentElement: box, rows: " + System.Text.Json.JsonSerializer.Serialize(rows) + ".map(([tag, cells]) => ({"
                + " parentNode: sections[tag] = sections[tag] || {}, cells: cells.map(([colSpan, rowSpan]) => ({ colSpan, rowSpan, style: {} })) })) };"
                + "global.document = { getElementById: id => id == 'grdSales' ? table : null };"
                + "global.getComputedStyle = () => ({ backgroundColor: 'white' }); global.MutationObserver = class { observe() {} };"
                + "eval(require('fs').readFileSync('peldeTec.js', 'utf8')); setFreezeColumn('grdSales', 2); box.scrollLeft = 265; box.scroll();"
                + "console.log(table.rows.map(r => r.cells.map((c, i) => c.style.left == '265px' ? i : '').join('')).join(';'));";
            // Runs node from PATH, which inherits this process's working directory. The script
            // goes in on standard input, and closing the input lets node run it.
            var node = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true });
            node.StandardInput.Write(script);
            node.StandardInput.Close();
            // Header (selection, No | Price, Date under Sale), group heading, two data rows, group total, footer.
            Assert.Equal("01;;;01;01;01;01", node.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void HeaderClickSortsBothWays()
        {
            RenderExample();
            // The Price header is looked up again after each click, because the click re-renders
            // it.
            IElement Price() => page.FindAll("th.sort-th").First(th => th.TextContent.Contains("Price"));
            // The first click sorts descending, so the dearest item, Item 12, leads page 1 and the
            // icon points down.
            Price().Click();
            GridCut.Find("#pbtnFirst").Click();
            Assert.Equal("Item 12", Names()[0]);
            Assert.Contains("bi-arrow-down-short", Price().InnerHtml);
            // A second click reverses the sort to ascending, with Item 1 first.
            Price().Click();
            GridCut.Find("#pbtnFirst").Click();
            Assert.Equal("Item 1", Names()[0]);
            Assert.Contains("bi-arrow-up-short", Price().InnerHtml);
        }

        [Fact]
        public void GroupRowsHeadEachCategoryWithItsTotals()
        {
            RenderExample();
            GridCut.Find("#pbtnFirst").Click();
            GridCut.Find("#pbtnNext").Click();
            // Here every body row is read, including group rows, with empty texts dropped.
            var rows = page.FindAll("#grdSales > tbody > tr").Select(r => r.TextContent.Trim()).Where(t => t.Length > 0).ToList();
            Assert.Equal("Category 1", rows[0]);
            // Page 2 holds only Item 6 from Category 1, yet its total is 52.50 = 2.50 × (1+…+6).
            // The group total covers the whole category, not just the rows on this page.
            Assert.Contains("52.50", rows[2]);
            Assert.Equal("Category 2", rows[3]);
            // Category 2 runs from Item 7 to Item 12, so its total is 2.50 × 57 = 142.50.
            Assert.Contains("142.50", rows.Last());
        }

        [Fact]
        public void InlineAddEditAndDeleteRaiseTheirEvents()
        {
            var items = new List<Sale> { new Sale { ID = 1, NAME = "Saw", PRICE = 4 } };
            var events = new List<string>();
            // ID cannot be edited, NAME is required and PRICE is a number column defaulting to
            // "5". CellValidated vetoes every PRICE change.
            var grid = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.Name, "grd").Add(x => x.DataItems, items)
                .Add(x => x.Columns, new List<DGColumn> { new() { Name = "ID", AllowEdit = false }, new() { Name = "NAME", Caption = "Item", Required = true }, new() { Name = "PRICE", InputType = inputType.number, DefaultValue = "5" } })
                .Add(x => x.GVStatus, GridViewStatus.AllowAddEditDeleteView).Add(x => x.EditAt, rowEditAt.InLine)
                .Add(x => x.onAddClick, (sRowEventArg e) => events.Add("add"))
                .Add(x => x.onEditClick, (sRowEventArg e) => events.Add("edit"))
                .Add(x => x.onDeleteClick, (sRowEventArg e) => events.Add("delete"))
                .Add(x => x.onOkClick, (sRowEventArg e) => events.Add("ok"))
                .Add(x => x.CellValidated, (sColumnEventArg e) => { events.Add("cell " + e.Column.Name); e.Cancel = e.Column.Name == "PRICE"; }));

            grid.Find("#btnGridAddNew").Click();
            grid.Find("tbody input#NAME").Focus();
            grid.Find("tbody input#NAME").Change("Drill");
            grid.Find("button[title='Save Row']").Click();
            Assert.Equal(2, items.Count);
            Assert.Equal("Drill", items[1].NAME);
            Assert.Equal(5m, items[1].PRICE);
            // The new row took PRICE from the column's default and was given a negative ID.
            Assert.True(items[1].ID < 0);

            grid.FindAll("button[title='Edit Row']")[0].Click();
            grid.Find("tbody input#PRICE").Focus();
            grid.Find("tbody input#PRICE").Change("7.5");
            // The PRICE veto marks the cell invalid.
            Assert.False(grid.Instance.isCellValid);
            grid.Find("button[title='Save Row']").Click();
            // The save still writes 7.5 to the item despite that veto.
            Assert.Equal(7.5m, items[0].PRICE);

            grid.FindAll("button[title='Delete Row']")[1].Click();
            // Delete takes effect only after the check-button confirmation.
            grid.FindAll("button").First(b => b.QuerySelector(".bi-check-square-fill") != null).Click();
            Assert.Single(items);
            // CellValidated runs after each changed cell, and onOkClick runs on each save and on
            // the confirmed delete.
            Assert.Equal(new[] { "add", "cell NAME", "ok", "edit", "cell PRICE", "ok", "delete", "ok" }, events);

            bool vetoed = false;
            // This onOkClick sets Cancel after an await. The grid waits for it and stays in edit
            // mode.
            var held = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.DataItems, new List<Sale> { new Sale { ID = 1, NAME = "Saw" } }).Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME" } })
                .Add(x => x.GVStatus, GridViewStatus.AllowAddEditDeleteView).Add(x => x.EditAt, rowEditAt.InLine)
                .Add(x => x.onOkClick, async (sRowEventArg e) => { await Task.Delay(10); e.Cancel = vetoed = true; }));
            held.Find("button[title='Edit Row']").Click();
            held.Find("button[title='Save Row']").Click();
            held.WaitForAssertion(() => Assert.True(vetoed));
            Assert.True(held.Instance.editMode);
        }

        [Fact]
        public void KeysWorkOnTheVisibleRowsAndStayInTheFormsOrder()
        {
            // The names are out of ID order, and the search below hides "b", so the grid's visible
            // rows differ from the list's order.
            var items = new List<Sale> { new Sale { ID = 2, NAME = "b" }, new Sale { ID = 1, NAME = "xa" }, new Sale { ID = 3, NAME = "xc" } };
            var grid = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.Name, "grd").Add(x => x.FormControls, new List<string>()).Add(x => x.DataItems, items)
                .Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME" } })
                .Add(x => x.GVStatus, GridViewStatus.AllowAddEditDeleteView).Add(x => x.EditAt, rowEditAt.InLine));
            // After the search "x", only xa and xc are visible, and the edit below opens xa.
            grid.Find("input.search-input").Input("x");
            grid.FindAll("button[title='Edit Row']")[0].Click();
            grid.Find("tbody input#NAME").Focus();
            grid.Find("tbody input#NAME").KeyUp(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Escape", Code = "Escape", ShiftKey = true });
            grid.Find("div.table-responsive").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "F9", CtrlKey = true });
            // Only xc, the row after xa among the visible rows, ends with xa's name. b is hidden
            // by the search and keeps its name, and items stays in its original order.
            grid.WaitForAssertion(() => Assert.Equal("xa", items[2].NAME));
            Assert.Equal("b", items[0].NAME);
        }

        /// <summary>
        /// Double and float properties show that edited number text is converted to each property's
        /// own type.
        /// </summary>
        public class Measure
        {
            public int ID { get; set; }
            public double LENGTH { get; set; }
            public float WEIGHT { get; set; }
        }

        [Fact]
        public void EditedNumberCellsTakeThePropertysType()
        {
            var items = new List<Measure> { new Measure { ID = 1 } };
            var grid = Render<ValbemexDataGrid<Measure>>(p => p.Add(x => x.DataItems, items)
                .Add(x => x.GVStatus, GridViewStatus.AllowAddEditDeleteView).Add(x => x.EditAt, rowEditAt.InLine)
                .Add(x => x.Columns, new List<DGColumn> { new() { Name = "LENGTH", InputType = inputType.number }, new() { Name = "WEIGHT", InputType = inputType.number } }));
            grid.Find("button[title='Edit Row']").Click();
            grid.Find("tbody input#LENGTH").Focus();
            grid.Find("tbody input#LENGTH").Change("2.5");
            grid.Find("tbody input#WEIGHT").Focus();
            grid.Find("tbody input#WEIGHT").Change("1.5");
            grid.Find("button[title='Save Row']").Click();
            // "2.5" becomes a double and "1.5" a float. Assigning the wrong numeric type would
            // fail here.
            Assert.Equal(2.5, items[0].LENGTH);
            Assert.Equal(1.5f, items[0].WEIGHT);
        }

        [Fact]
        public void AddingAnotherRowNeedsTheRequiredColumns()
        {
            var shown = new List<ToastLevel>();
            ((ToastService)Services.GetRequiredService<IToastService>()).OnShow += (level, message, settings) => shown.Add(level);
            var items = new List<Sale> { new Sale { ID = 1, NAME = "Saw" } };
            var grid = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.DataItems, items).Add(x => x.GVStatus, GridViewStatus.AllowAddEditDeleteView).Add(x => x.EditAt, rowEditAt.InLine)
                .Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME", Caption = "Item", Required = true } }));
            // The new row is saved with its required NAME left empty.
            grid.Find("#btnGridAddNew").Click();
            grid.Find("button[title='Save Row']").Click();
            // Adding another row is refused: no third row appears and a single error toast is
            // shown.
            grid.Find("#btnGridAddNew").Click();
            Assert.Equal(2, items.Count);
            Assert.Equal(new[] { ToastLevel.Error }, shown);
        }

        [Fact]
        public void CheckValidationWantsTheMinimumRows()
        {
            var grid = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.DataItems, new List<Sale> { new Sale { ID = 1 } }).Add(x => x.MinRowRequire, 2)
                .Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME" } }));
            grid.InvokeAsync(() => grid.Instance.CheckValidation());
            // One row against MinRowRequire 2 gives this message.
            Assert.Equal("Min. 2 Row(s) required in Details!", grid.Instance.ErrorMessage);
            grid.Render(p => p.Add(x => x.DataItems, new List<Sale> { new Sale { NAME = "a" }, new Sale { NAME = "b" } }));
            grid.InvokeAsync(() => grid.Instance.CheckValidation());
            // Two rows meet the minimum and clear the message.
            Assert.Equal("", grid.Instance.ErrorMessage);
            grid.Render(p => p.Add(x => x.DataItems, new List<Sale>()).Add(x => x.MinRowRequire, 0));
            // With no rows and a minimum of 0 the check passes. Wait blocks until the call has
            // finished.
            grid.InvokeAsync(() => grid.Instance.CheckValidation()).Wait();
            Assert.Equal("", grid.Instance.ErrorMessage);
        }

        [Fact]
        public void RowsAreSelectedOneByOneOrAll()
        {
            RenderExample();
            // The first visible row is Item 11, since the first render shows the last page.
            page.FindAll("#grdSales > tbody > tr.clickable input[type=checkbox]")[0].Change(true);
            Assert.Contains("Selected: 11", page.Markup);
            // The header checkbox selects all twelve rows, across every page.
            page.Find("#grdSales thead input[type=checkbox]").Change(true);
            Assert.Contains("Selected: 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12", page.Markup);
            page.Find("#grdSales thead input[type=checkbox]").Change(false);
            Assert.Contains("Selected: </p>", page.Markup);

            var selected = new List<string>();
            var single = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.DataItems, new List<Sale> { new Sale { ID = 1 }, new Sale { ID = 2 } }).Add(x => x.RowSelection, rowSelection.Single)
                .Add(x => x.ListOfValues, selected).Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME" } }));
            single.FindAll("input[type=radio]")[0].Change("on");
            // In single mode, checking the second radio replaces the first, so only id 2 is kept.
            single.FindAll("input[type=radio]")[1].Change("on");
            Assert.Equal(new[] { "2" }, selected);

            var vetoed = new List<string>();
            int asked = 0;
            var guarded = Render<ValbemexDataGrid<Sale>>(p => p
                .Add(x => x.DataItems, new List<Sale> { new Sale { ID = 1 }, new Sale { ID = 2 } }).Add(x => x.RowSelection, rowSelection.Multiple)
                .Add(x => x.ListOfValues, vetoed).Add(x => x.Columns, new List<DGColumn> { new() { Name = "NAME" } })
                .Add(x => x.beforeRowChecked, async (sColumnEventArg e) => { await Task.Delay(10); e.Cancel = true; asked++; }));
            guarded.FindAll("tbody input[type=checkbox]")[0].Change(true);
            guarded.Find("thead input[type=checkbox]").Change(true);
            // The test waits for the row click and the header click to each reach the handler.
            // After both vetoes, nothing has been added to the list.
            guarded.WaitForAssertion(() => Assert.Equal(2, asked));
            Assert.Empty(vetoed);
        }

        [Fact]
        public void ColumnSettingsAreSavedReadBackAndReset()
        {
            // The confirm setup returns true for the Reset prompt further down.
            JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
            var shown = new List<RenderFragment>();
            ((ToastService)Services.GetRequiredService<IToastService>()).OnShow += (level, message, settings) => shown.Add(message);
            RenderExample();
            // The settings table exists once its OBJECT_ID is non-zero, so the test waits for the
            // page to create it.
            page.WaitForAssertion(() => Assert.Equal(1, Db.ExecScaler<int>("SELECT ISNULL(OBJECT_ID('DG_COL_SET'),0)")));
            OpenColumnSettings();
            page.Find("#txtCSCAPTNAME").Change("Product");
            page.Find("#cbxCSSHOWPAID").Change(false);
            page.Find("#numCSWIDTHPRICE").Change("120");
            page.Find("#numCSFRMTPRICE").Change("N1");
            page.Find("button[aria-label='Ok']").Click();
            page.WaitForAssertion(() => Assert.Equal("Product", Db.ExecScaler<string>("SELECT CAPTION FROM DG_COL_SET_DET WHERE COL_NAME = 'NAME'")));
            // The settings row is saved under the grid name ".grdSales".
            Assert.Equal(".grdSales", Db.ExecScaler<string>("SELECT GRID_NAME FROM DG_COL_SET"));
            page.WaitForAssertion(() => Assert.Single(shown));
            Assert.Equal("Columns Add Successfully.", Render(shown[0]).Markup);
            OpenColumnSettings();
            page.Find("#txtCSCAPTNAME").Change("Stock");
            page.Find("button[aria-label='Ok']").Click();
            // GROUP_CONCAT would join two captions if the second save added a new row for NAME, so
            // "Stock" alone shows that the existing row was updated.
            page.WaitForAssertion(() => Assert.Equal("Stock", Db.ExecScaler<string>("SELECT GROUP_CONCAT(CAPTION) FROM DG_COL_SET_DET WHERE COL_NAME = 'NAME'")));
            page.WaitForAssertion(() => Assert.Equal(2, shown.Count));
            Assert.Equal("Columns Edit Successfully.", Render(shown[1]).Markup);

            RenderExample();
            page.WaitForAssertion(() => Assert.Contains("Stock", page.Find("#grdSales thead").TextContent));
            Assert.DoesNotContain("Paid", page.Find("#grdSales thead").TextContent);
            // A fresh render reads the saved settings back: the caption is "Stock", Paid is hidden
            // and format N1 turns 27.50 into 27.5.
            Assert.Equal("11 Item 11 27.5 2026-01-11 Paint", Rows()[0]);

            OpenColumnSettings();
            Assert.Equal("120", page.Find("#numCSWIDTHPRICE").GetAttribute("value"));
            page.Find("button[title='Reset']").Click();
            // Reset empties both settings tables, and the next save adds them again.
            page.WaitForAssertion(() => Assert.Equal(0, Db.ExecScaler<int>("SELECT COUNT(*) FROM DG_COL_SET")));
            Assert.Equal(0, Db.ExecScaler<int>("SELECT COUNT(*) FROM DG_COL_SET_DET"));
            page.Find("#txtCSCAPTNAME").Change("Goods");
            page.Find("button[aria-label='Ok']").Click();
            page.WaitForAssertion(() => Assert.Equal("Goods", Db.ExecScaler<string>("SELECT CAPTION FROM DG_COL_SET_DET WHERE COL_NAME = 'NAME'")));
        }

        private void OpenColumnSettings()
        {
            // The settings editor sits behind the grid's three-dots menu.
            page.Find("#grdSales i.bi-three-dots-vertical").Click();
            page.FindAll("button").First(b => b.TextContent.Contains("Column's Settings")).Click();
        }

        [Fact]
        public void FooterAggregatesEachColumn()
        {
            var items = new List<Sale>
            {
                new Sale { ID = 3, NAME = "b", PRICE = 1, PAID = true, SOLD_ON = new DateTime(2026, 2, 1) },
                new Sale { ID = 9, NAME = "a", PRICE = 2, PAID = true, SOLD_ON = new DateTime(2026, 1, 1) },
                new Sale { ID = 5, NAME = "c", PRICE = 4, PAID = false, SOLD_ON = new DateTime(2026, 3, 1) }
            };
            var grid = Render<ValbemexDataGrid<Sale>>(p => p.Add(x => x.DataItems, items).Add(x => x.FooterVisible, true)
                .Add(x => x.RowSelection, rowSelection.Disable)
                .Add(x => x.Columns, new List<DGColumn>
                {
                    new() { Name = "ID", FooterText = "MAX" },
                    new() { Name = "NAME", FooterText = "FIRST" },
                    new() { Name = "PRICE", FooterText = "AVG", Format = "N2", InputType = inputType.number },
                    new() { Name = "PAID", FooterText = "SUM", InputType = inputType.checkbox },
                    new() { Name = "SOLD_ON", FooterText = "MIN", InputType = inputType.date, Format = "yyyy-MM-dd" },
                    new() { Name = "CATEGORY_ID", FooterText = "LAST" },
                    new() { Name = "ID", FooterValue = "fixed" }
                }));
            var cells = grid.FindAll("tfoot td").Select(td => td.TextContent.Trim()).ToList();
            // MAX id is 9. FIRST follows list order, giving "b". AVG price is (1+2+4)/3 = 2.33 in
            // N2. SUM of PAID counts the two true values. MIN date is 2026-01-01. LAST CATEGORY_ID
            // is the unset 0. FooterValue prints its fixed text.
            Assert.Equal(new[] { "9", "b", "2.33", "2", "2026-01-01", "0", "fixed" }, cells.Take(7));
        }

        [Fact]
        public void SettingsRowsMakeTheirSql()
        {
            var set = new DG_COL_SET { GRID_NAME = "p.g", CAPTION = "Sales", ALLOW_SEARCH = true };
            // With ID still 0, the Edit call produces an INSERT. Booleans are written as 1 or 0
            // and strings are quoted.
            Assert.Equal("INSERT INTO DG_COL_SET ([GRID_NAME],[CAPTION],[ALLOW_SEARCH],[ALLOW_FILTER]) VALUES('p.g','Sales',1,0);", Db.GetUpdateSql("DG_COL_SET", AEDVStatus.Edit, set, new DG_COL_SET()));
            var saved = Db.CopyClass(set);
            saved.ID = 4;
            // changed starts as a copy of saved, so saved stays the base for comparison.
            var changed = Db.CopyClass(saved);
            changed.ALLOW_SEARCH = false;
            // With ID 4 the same call produces an UPDATE of just the changed column, keyed on ID.
            Assert.Equal("UPDATE DG_COL_SET SET ALLOW_SEARCH = 0 WHERE [ID] = 4;", Db.GetUpdateSql("DG_COL_SET", AEDVStatus.Edit, changed, saved));
        }
    }

    public class RecordPagerTests : AppContext
    {
        /// <summary>
        /// Three sales with ids 1 to 3 make a fresh list for each render.
        /// </summary>
        private static List<Sale> Sales() => Enumerable.Range(1, 3).Select(i => new Sale { ID = i }).ToList();

        [Fact]
        public void MovesRecordByRecordAndDrivesThePageStatus()
        {
            // With PageSize 1 each page is one record, so onPageChange reports the record number.
            var paging = new DGPaging { PageSize = 1 };
            int record = 0;
            var pager = Render<Pagination<Sale>>(p => p.Add(x => x.DataItems, Sales()).Add(x => x.Paging, paging)
                .Add(x => x.onPageChange, (int[] pg) => record = pg[0]));
            // The first render goes to the last record, 3.
            Assert.Equal(3, record);
            pager.Find("#pbtnFirst").Click();
            Assert.Equal(1, record);
            pager.Find("#pbtnNext").Click();
            pager.Find("#pbtnNext").Click();
            pager.Find("#pbtnNext").Click();
            // Next stops at the last record, however many times it is clicked.
            Assert.Equal(3, record);
            pager.Find("#pbtnPrev").Click();
            Assert.Equal(2, record);
            pager.Find("#pbtnLast").Click();
            Assert.Equal(3, record);

            // In view status the paging is read-only; Add lifts that and Cancel returns to View.
            Assert.True(paging.ReadOnly);
            pager.Find("#pbtnAdd").Click();
            Assert.Equal(AEDVStatus.Add, paging.PageStatus);
            Assert.False(paging.ReadOnly);
            pager.Find("#pbtnCancel").Click();
            Assert.Equal(AEDVStatus.View, paging.PageStatus);
            pager.Find("#pbtnEdit").Click();
            pager.Find("#pbtnSave").Click();
            Assert.Equal(AEDVStatus.Save, paging.PageStatus);
            // Save records Edit as the last status before the save.
            Assert.Equal(AEDVStatus.Edit, paging.PageLastStatus);

            var vetoing = new DGPaging { PageSize = 1 };
            var vetoed = Render<Pagination<Sale>>(p => p.Add(x => x.DataItems, Sales()).Add(x => x.Paging, vetoing)
                .Add(x => x.onSaveClick, async (sEventArgs e) => { await Task.Delay(10); e.Cancel = true; }));
            vetoed.Find("#pbtnEdit").Click();
            vetoed.Find("#pbtnSave").Click();
            // The async save veto leaves the status in Edit.
            vetoed.WaitForAssertion(() => Assert.Equal(AEDVStatus.Edit, vetoing.PageStatus));
        }

        [Fact]
        public void TypedPagesStayInRangeAndThePageSizeIsPicked()
        {
            var paging = new DGPaging { PageSize = 1 };
            int record = 0;
            var pager = Render<Pagination<Sale>>(p => p.Add(x => x.DataItems, Sales()).Add(x => x.Paging, paging).Add(x => x.ShowInfo, true)
                .Add(x => x.onPageChange, (int[] pg) => record = pg[0]));
            pager.Find("#ptxtCurrPgNo").Change("99");
            // A typed page past the end goes to the last record.
            Assert.Equal(3, record);
            pager.Find("#pbtnFirst").Click();
            pager.Find("#ptxtCurrPgNo").Change("0");
            // Typed page 0 also goes to the last record, 3, not the first.
            Assert.Equal(3, record);
            Assert.Equal("dropdown", pager.Find("button.dropdown-toggle").GetAttribute("data-bs-toggle"));
            pager.FindAll("a.dropdown-item").First(a => a.TextContent == "All").Click();
            // "All" sets the page size to the record count, 3, which leaves one page.
            Assert.Equal((3, 1), (paging.PageSize, record));
            pager.Find("input.rounded-start").Change("2");
            // A typed page size of 2 splits 3 records into 2 pages, and the pager shows the last
            // one.
            Assert.Equal((2, 2), (paging.PageSize, record));
        }

        [Fact]
        public void RoleAboveTwoTakesTheExamplePagersRightsFromTheDatabase()
        {
            // Gives user 5 a rights row; the test expects edit and paging from it.
            Db.UpdateSqlAsync("INSERT INTO M_USER_RIGHTS VALUES(5, 1, '0', '1', '0', '0', '1', '0', '0');").Wait();
            // Role and user id are stored as localStorage would hold them: encoded, then
            // JSON-serialized.
            JSInterop.Setup<string>("localStorage.getItem", "ROLL_ID").SetResult(System.Text.Json.JsonSerializer.Serialize(Common.StringEncode("3")));
            JSInterop.Setup<string>("localStorage.getItem", "USER_ID").SetResult(System.Text.Json.JsonSerializer.Serialize(Common.StringEncode("5")));
            var pager = Render<Example>().FindComponents<Pagination<Sale>>().Last();
            // With role 3 the pager's rights come from the database row, giving edit and paging,
            // so Add is not drawn and Edit is.
            pager.WaitForAssertion(() => Assert.Equal(GridViewStatus.AllowEdit | GridViewStatus.AllowPaging, pager.Instance.Paging.UserCan));
            Assert.Empty(pager.FindAll("#pbtnAdd"));
            Assert.NotEmpty(pager.FindAll("#pbtnEdit"));
        }
    }
}
