/*
 * Renders the example, about, test and tag pages, checks the text they show, and reads the route
 * templates declared on the app's types.
 */
using Microsoft.AspNetCore.Components;
using peldeTec.Controls;
using peldeTec.Pages;

namespace peldeTec.Tests
{
    public class PagesTests : AppContext
    {
        [Fact]
        public void ExamplePageCountsClicksAndBindsTheCheckbox()
        {
            var page = Render<Example>();
            page.Find("#btnHello").Click();
            page.Find("#chkActive").Change(true);
            // One click on the hello button is expected to show a count of 1, and checking the box
            // is expected to show Active: True.
            Assert.Contains("Clicked 1 time(s)", page.Markup);
            Assert.Contains("Active: True", page.Markup);
            Assert.Contains("40 %", page.Find(".progress-bar").TextContent);
        }

        [Fact]
        public void AboutAndTestPagesRenderTheirText()
        {
            Assert.Contains("Example Studio", Render<SwfAbout>().Markup);
            Assert.Contains("Test Page", Render<SwfTest>().Markup);
        }

        [Fact]
        public void EachRoutedPageAnswersItsAddress()
        {
            // Reads every RouteAttribute on every type in the app assembly and lowercases its
            // template, so the comparison ignores case.
            var routes = typeof(Example).Assembly.GetTypes()
                .SelectMany(t => t.GetCustomAttributes(typeof(RouteAttribute), false).Cast<RouteAttribute>())
                .Select(r => r.Template.ToLowerInvariant());
            // Superset passes when the found routes include all five listed; further routes don't
            // make it fail.
            Assert.Superset(new HashSet<string> { "/", "/swfabout", "/swftest", "/testcomp", "/sqlpage" }, routes.ToHashSet());
        }

        [Fact]
        public void TestComponentPicksATagAndCreatesOneForItsRow()
        {
            var page = Render<TestComponent>();
            var boxes = page.FindAll("input.form-control");
            // Clicking the first row's box opens its list, and picking Bravo is expected to show
            // it in the paragraph.
            boxes[0].Click();
            page.FindAll("li").First(li => li.TextContent.Contains("Bravo")).Click();
            Assert.Contains("Selected: Bravo", page.Find("p").TextContent);

            page.FindAll("input.form-control")[1].Click();
            // Typing a name not in the list is expected to offer Create. Creating it fills the
            // second row, whose placeholder becomes Critical, and adds a new empty third row.
            page.FindAll("input.form-control")[1].Input("Critical");
            page.FindAll("li").First(li => li.TextContent.Contains("Create")).Click();
            var rows = page.FindAll("input.form-control");
            Assert.Equal("Critical", rows[1].GetAttribute("placeholder"));
            Assert.Equal("Search or create...", rows[2].GetAttribute("placeholder"));
        }
    }
}
