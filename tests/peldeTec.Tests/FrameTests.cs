/*
 * Covers the app's frame components: the sign-in storage that access checks read, page gating in
 * SwfForm and SwfReport, the report and form toolbars, tabs, tree, chart, modal dialog, combo box,
 * the browser-size service and the local-storage encodings. Each test renders components through
 * the AppContext base, then checks markup and the JS calls recorded by JSInterop. Tests that need
 * rights call SignedIn first, because the rights come from values written to local storage.
 * Components that check access asynchronously are checked with WaitForAssertion, which retries
 * until the markup catches up.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using peldeTec.Components;
using peldeTec.Controls;
using peldeTec.Pages;

namespace peldeTec.Tests
{
    /// <summary>
    /// Render, SignedIn, Services and the recorded JSInterop calls are used unqualified and reach
    /// this class through the AppContext base.
    /// </summary>
    public class FrameTests : AppContext
    {
        [Fact]
        public void SignInStoresWhatTheAccessChecksRead()
        {
            SignedIn("5", "/swfAbout, /");
            // Each setItem call is keyed by its storage key. Its value is JSON text, so it is
            // deserialized back to a plain string. ToDictionary throws on a repeated key, so this
            // line also proves that each key is written only once.
            var stored = JSInterop.Invocations["localStorage.setItem"].ToDictionary(c => (string)c.Arguments[0], c => JsonSerializer.Deserialize<string>((string)c.Arguments[1]));
            // Stored values are encoded, so the user id is only comparable after
            // Common.StringDecode.
            Assert.Equal("5", Common.StringDecode(stored["USER_ID"]));
            Assert.Equal("1", Common.StringDecode(stored["ROLL_ID"]));
            // The menu list is encoded twice on the way in, so it is decoded twice before it is
            // compared.
            Assert.Equal("swfAbout°", Common.StringDecode(Common.StringDecode(stored["UM_LIST"])));
            // LAST_USER is read back through SwfWebJS.GetValue, not the dictionary, because
            // SwfWebJS writes its values in its own format (see
            // StorageWritesEachValueInItsOwnEncoding).
            Assert.Equal("5", new SwfWebJS(JSInterop.JSRuntime).GetValue("LAST_USER").Result);
        }

        [Fact]
        public void SwfFormShowsItsPageOnlyToAUserWithThatPage()
        {
            var form = Render<SwfForm>(p => p.Add(x => x.Title, "T").Add(x => x.ChildContent, "<p id='body'>body</p>"));
            // Before any sign-in, the form shows the no-rights message in place of its content.
            form.WaitForAssertion(() => Assert.Contains("Invalid User : No rights found.", form.Markup));
            // The report is rendered unsigned too, and it shows the same message.
            var unlisted = Render<SwfReport>(p => p.Add(x => x.ReportArea, "<p id='rpt'>report</p>"));
            unlisted.WaitForAssertion(() => Assert.Contains("Invalid User : No rights found.", unlisted.Markup));

            // The renderer's address is the site root. This rights list holds only /swfAbout, so
            // the form shows the not-found message.
            SignedIn("5", "/swfAbout");
            form = Render<SwfForm>(p => p.Add(x => x.ChildContent, "<p id='body'>body</p>"));
            form.WaitForAssertion(() => Assert.Contains("Swift : Sorry, there's nothing at this address.", form.Markup));

            // Adding "/" to the list lets the form render its title, body, pager slot and the
            // offcanvas panel.
            SignedIn("5", "/swfAbout,/");
            form = Render<SwfForm>(p => p.Add(x => x.Title, "Orders").Add(x => x.ChildContent, "<p id='body'>body</p>").Add(x => x.Pagination, "<span id='pg'>pager</span>"));
            form.WaitForAssertion(() => Assert.NotNull(form.Find("#body")));
            Assert.Contains("Orders", form.Markup);
            Assert.NotNull(form.Find("#pg"));
            Assert.NotNull(form.Find("#offcanvasExample"));

            // A non-numeric user id gets a different message, asking the user to log in.
            SignedIn("abc", "/");
            form = Render<SwfForm>(p => p.Add(x => x.ChildContent, "<p id='body'>body</p>"));
            var report = Render<SwfReport>(p => p.Add(x => x.ReportArea, "<p id='rpt'>report</p>"));
            form.WaitForAssertion(() => Assert.Contains("Invalid User : Please Login Application.", form.Markup));
            report.WaitForAssertion(() => Assert.Contains("Invalid User : Please Login Application.", report.Markup));
            // Under this message the report area is not rendered at all.
            Assert.Empty(report.FindAll("#rpt"));
        }

        [Fact]
        public void ReportTogglesItsFilterAndHandsItsTableToPrintExcelAndPdf()
        {
            SignedIn("5", "/");
            var events = new List<string>();
            // PageTitle holds a bar, and the printData call below shows it split at that bar.
            var report = Render<SwfReport>(p => p.Add(x => x.Loading, false).Add(x => x.ReportTitle, "Sales").Add(x => x.PageTitle, "Sales|by item").Add(x => x.PageFooter, "End")
                .Add(x => x.FilterArea, "<span id='flt'>filter</span>")
                .Add(x => x.onLoadClick, () => events.Add("load")).Add(x => x.onPrintClick, () => events.Add("print")).Add(x => x.onExportClick, () => events.Add("export")));
            report.WaitForAssertion(() => Assert.NotNull(report.Find("#flt")));
            // The filter toggle hides the element that wraps the filter content.
            report.Find("button[title='Show/Hide Filter']").Click();
            Assert.True(report.Find("#flt").ParentElement.HasAttribute("hidden"));
            report.Find("button[title=Print]").Click();
            report.Find("button[title='Excel Export']").Click();
            // getTableData is set up only before the PDF click, because only the PDF export reads
            // the table from the browser.
            JSInterop.Setup<ExportImportService.TableData>("getTableData", "rptGrid")
                .SetResult(new ExportImportService.TableData { Headers = new() { "Item" }, Rows = new() { new() { "Saw" } } });
            report.Find("button[title='PDF Export']").Click();
            // The download is named after ReportTitle: "Sales" becomes Sales.pdf.
            report.WaitForAssertion(() => Assert.Equal("Sales.pdf", JSInterop.Invocations["downloadFile"].Single().Arguments[0]));
            Assert.Equal("application/pdf", JSInterop.Invocations["downloadFile"].Single().Arguments[1]);
            report.Find("button[title=Refresh]").Click();
            // The callbacks fire in click order: print, export, then refresh raising onLoadClick.
            Assert.Equal(new[] { "print", "export", "load" }, events);
            // The print script gets the grid id, the title text split at the bar, the footer "End"
            // and two true flags, in this order.
            Assert.Equal(new object[] { "rptGrid", "Sales", "by item", "", "End", true, true }, JSInterop.Invocations["printData"].Single().Arguments);
            // The Excel export reaches the exceller script with no arguments.
            Assert.Empty(JSInterop.Invocations["exceller"].Single().Arguments);
        }

        [Fact]
        public void FormNewToolbarRaisesItsEventsAndHandsOnThePickedValues()
        {
            var events = new List<string>();
            var picked = new List<string> { "7" };
            // closed starts null, so the asserts below fail if onSearchClosed never runs.
            List<string> closed = null;
            // The onSearchClosed handler copies the list it is given, so later changes to that
            // list cannot alter what was recorded.
            var form = Render<ValbemexFormNew>(p => p.Add(x => x.onAddClick, () => events.Add("add")).Add(x => x.onSaveClick, () => events.Add("save"))
                .Add(x => x.onDeleteClick, () => events.Add("delete")).Add(x => x.onCancelClick, () => events.Add("cancel"))
                .Add(x => x.onPrintClick, () => events.Add("print")).Add(x => x.onSearchClick, () => events.Add("search"))
                .Add(x => x.ListOfValues, picked).Add(x => x.onSearchClosed, (List<string> v) => closed = v.ToList()));
            form.Find("button[accesskey=a]").Click();
            // After Add, the group holding the add button is hidden; the hidden attribute sits two
            // levels up from the button.
            Assert.True(form.Find("button[accesskey=a]").ParentElement.ParentElement.HasAttribute("hidden"));
            // Save and Cancel have no access key to search by, so they are found by their icons.
            form.FindAll("button").First(b => b.InnerHtml.Contains("bi-check-lg")).Click();
            form.Find("button[accesskey=d]").Click();
            form.FindAll("button").First(b => b.InnerHtml.Contains("bi-x-lg")).Click();
            form.Find("button[accesskey=p]").Click();
            form.Find("button[accesskey=q]").Click();
            Assert.Equal(new[] { "add", "save", "delete", "cancel", "print", "search" }, events);
            // The search button also opens the offcanvas panel through its bootstrap toggle
            // attribute.
            Assert.Equal("offcanvas", form.Find("button[accesskey=q]").GetAttribute("data-bs-toggle"));
            // The modal's select button passes the picked values, here ListOfValues with "7", to
            // onSearchClosed.
            form.Find("#exampleModal button[accesskey=s]").Click();
            Assert.Equal(new[] { "7" }, closed);
            // The modal's cancel button passes an empty list.
            form.Find("#exampleModal button[accesskey=c]").Click();
            Assert.Empty(closed);
        }

        [Fact]
        public void TabsShowOnTheFirstRenderAndMoveByKeys()
        {
            var page = Render<Example>();
            Assert.Equal(new[] { "One", "Two", "Three" }, page.FindAll(".valbemex-tabs button").Select(b => b.TextContent.Trim()));
            // The tab wrapper's height comes out as 60px on the first render.
            Assert.Equal("height:60px", page.Find(".tab-pane-wrapper").GetAttribute("style"));
            page.Find("#tabTwo").Click();
            Assert.Contains("Second tab", page.Find(".tab-pane-wrapper").TextContent);
            // These keys only move focus, through valbemexTabs.focusTabById. Right from Two goes
            // to Three. Left from Two goes to One. Left from One wraps to Three. End goes to Three
            // and Home goes to One.
            page.Find("#tabTwo").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
            page.Find("#tabTwo").KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
            page.Find("#tabOne").KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
            page.Find("#tabOne").KeyDown(new KeyboardEventArgs { Key = "End" });
            page.Find("#tabThree").KeyDown(new KeyboardEventArgs { Key = "Home" });
            Assert.Equal(new[] { "tabThree", "tabOne", "tabThree", "tabThree", "tabOne" }, JSInterop.Invocations["valbemexTabs.focusTabById"].Select(i => i.Arguments[0]));
            // Enter activates the focused tab, so the third pane's content shows.
            page.Find("#tabThree").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            Assert.Contains("Third tab", page.Find(".tab-pane-wrapper").TextContent);

            bool withB = true;
            // SetKey ties each TabItem to its id. The foreach reads withB through the closure, so
            // the next render drops B.
            var tabs = Render<TabContainer>(p => p.AddChildContent(b =>
            {
                foreach (var id in withB ? new[] { "A", "B" } : new[] { "A" })
                {
                    b.OpenComponent<TabItem>(0);
                    b.SetKey(id);
                    b.AddAttribute(1, "Id", id);
                    b.AddAttribute(2, "Title", id);
                    b.CloseComponent();
                }
            }));
            withB = false;
            tabs.Render();
            // After the re-render without B, only A's header button is left.
            Assert.Equal(new[] { "A" }, tabs.FindAll("button").Select(b => b.TextContent.Trim()));
        }

        [Fact]
        public void TreeExpandsAndSelectsOneNodeAtATime()
        {
            var page = Render<Example>();
            // The tree starts collapsed, so the child node "Drill" is not shown.
            Assert.DoesNotContain("Drill", page.Find(".overflow-scroll").TextContent);
            // Clicking the plus icon's label expands the node.
            page.Find("label:has(span.bi-plus-square)").Click();
            page.FindAll("label").First(l => l.TextContent == "Drill").Click();
            Assert.Contains("Picked: Drill", page.Find("#pickedNode").TextContent);
            page.FindAll("label").First(l => l.TextContent == "Paint").Click();
            Assert.Contains("Picked: Paint", page.Find("#pickedNode").TextContent);
            // The private tree field is read by reflection to check the Selected flags on the
            // root's children and on its first child's children.
            var tree = (TreeNode)typeof(Example).GetField("tree", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page.Instance);
            // Selecting Paint cleared Drill, so only one node is selected.
            Assert.Equal(new[] { "Paint" }, tree.ChildNodes.Concat(tree.ChildNodes[0].ChildNodes).Where(n => n.Selected).Select(n => n.Text));
            // Clicking the minus icon collapses the node again.
            page.Find("label:has(span.bi-dash-square)").Click();
            Assert.DoesNotContain("Drill", page.Find(".overflow-scroll").TextContent);
        }

        [Fact]
        public void ChartHandsItsDataToTheScriptThatFitsIt()
        {
            var page = Render<Example>();
            // The Example page's chart uses valbemexViewChart. Its first argument is the canvas
            // name and its fourth is the data source.
            var single = JSInterop.Invocations["valbemexViewChart"].Last();
            Assert.Equal("salesChart", single.Arguments[0]);
            var data = (ValbemexChartJS.chartDataSource)single.Arguments[3];
            Assert.Equal(new[] { "Tools", "Paint" }, data.xValues);
            Assert.Contains("max-width:500px;", page.Find("canvas#salesChart").GetAttribute("style"));
            Assert.Equal("240", page.Find("canvas#salesChart").GetAttribute("height"));

            // Data built from labels and datasets goes to the ViewChart script instead.
            var series = new ValbemexChartJS.chartDataSource { labels = new() { "Q1" }, datasets = new() { new() { label = "2026", data = new() { 5 } } } };
            var chart = Render<ValbemexChartJS>(p => p.Add(x => x.Name, "multi").Add(x => x.DataSource, series).Add(x => x.TableHeight, 40));
            Assert.Equal("multi", JSInterop.Invocations["ViewChart"].Last().Arguments[0]);
            // The label "Q1" also appears in the component's own markup.
            Assert.Contains("Q1", chart.Markup);
        }

        [Fact]
        public void DialogRaisesOkAndCloseAndKeepsInsideTheWindow()
        {
            var events = new List<string>();
            var dialog = Render<SwfModelDialog>(p => p.Add(x => x.Title, "Pick").Add(x => x.Top, 800).Add(x => x.Height, 150)
                .Add(x => x.ModelContent, "<p>content</p>")
                .Add(x => x.onOkClicked, (sEventArgs e) => events.Add("ok"))
                .Add(x => x.onModelClosed, (sEventArgs e) => events.Add("closed")));
            // The expected top of 650px is Top 800 minus Height 150.
            dialog.WaitForAssertion(() => Assert.Contains("top:650px", dialog.Find(".modal-content").GetAttribute("style")));
            Assert.Contains("Pick", dialog.Markup);
            dialog.Find("button[aria-label=Ok]").Click();
            dialog.Find("button[aria-label=Close]").Click();
            // Ok raises onOkClicked and then closes the dialog, which raises onModelClosed. Close
            // raises onModelClosed again.
            Assert.Equal(new[] { "ok", "closed", "closed" }, events);

            events.Clear();
            // The Ok handler sets Cancel only after an await. The dialog waits for it, sees the
            // veto and raises no close event.
            var held = Render<SwfModelDialog>(p => p
                .Add(x => x.onOkClicked, async (sEventArgs e) => { await Task.Delay(10); e.Cancel = true; events.Add("vetoed"); })
                .Add(x => x.onModelClosed, (sEventArgs e) => events.Add("closed")));
            held.Find("button[aria-label=Ok]").Click();
            held.WaitForAssertion(() => Assert.Equal(new[] { "vetoed" }, events));
        }

        [Fact]
        public void ComboBoxClickOpensAndClosesItsList()
        {
            // ItemTextSelector maps each item to its display text; here each string is its own
            // text.
            var combo = Render<SComboBox<string>>(p => p.Add(x => x.Items, new List<string> { "a", "b" }).Add(x => x.ItemTextSelector, s => s));
            combo.Find("input").Click();
            Assert.Equal(2, combo.FindAll("li").Count);
            // A second click on the input closes the list, so no list items remain.
            combo.Find("input").Click();
            Assert.Empty(combo.FindAll("li"));
        }

        [Fact]
        public void BrowserSizeReachesTheServiceAndThePage()
        {
            var routes = Render<Routes>();
            var registered = JSInterop.Invocations["registerBrowserService"].Single();
            // Routes passes a DotNetObjectReference to registerBrowserService. It wraps the same
            // BrowserService instance the container hands out.
            var reference = (DotNetObjectReference<BrowserService>)registered.Arguments[0];
            Assert.Same(Services.GetRequiredService<BrowserService>(), reference.Value);
            var page = Render<Example>();
            // The call the script would make runs inside the renderer's dispatcher through
            // InvokeAsync. The page then shows the new size.
            page.InvokeAsync(() => reference.Value.SetBrowserDimensions(1024, 768));
            page.WaitForAssertion(() => Assert.Contains("Window: 1024 x 768", page.Find("#windowSize").TextContent));
        }

        [Fact]
        public async Task StorageWritesEachValueInItsOwnEncoding()
        {
            Common.SetValue("K", "v1", JSInterop.JSRuntime);
            new SwfWebJS(JSInterop.JSRuntime).SetValue("K", "v1");
            // Each stored value is JSON text, so it is deserialized; the list follows call order,
            // Common first.
            var written = JSInterop.Invocations["localStorage.setItem"].Select(c => JsonSerializer.Deserialize<string>((string)c.Arguments[1])).ToList();
            Assert.Equal(Common.StringEncode("v1"), written[0]);
            // SwfWebJS stores the value behind a "#Swf_" prefix, as base64 of its UTF-8 bytes.
            Assert.Equal("#Swf_v1", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(written[1])));
            // getItem returns the JSON text, the way the value sits in storage, so
            // SwfWebJS.GetValue can undo its encoding.
            JSInterop.Setup<string>("localStorage.getItem", "K").SetResult(JsonSerializer.Serialize(written[1]));
            Assert.Equal("v1", await new SwfWebJS(JSInterop.JSRuntime).GetValue("K"));
            // A key with no stored value gives back the supplied default.
            Assert.Equal("dflt", await new SwfWebJS(JSInterop.JSRuntime).GetValue("missing", "dflt"));
            JSInterop.Setup<string>("localStorage.getItem", "broken").SetException(new JSException("storage"));
            // A JSException thrown by the storage call is turned into the default value.
            Assert.Equal("dflt", await Common.GetValue("broken", JSInterop.JSRuntime, "dflt"));
            Common.ClearStorage(JSInterop.JSRuntime);
            Assert.Single(JSInterop.Invocations["localStorage.clear"]);
        }
    }
}
