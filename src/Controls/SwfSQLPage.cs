/*
 * Serves /SqlPage as a free-form SQL console: the user types a statement into a text area, and
 * Execute runs it through the injected ISqlDB. A one-line result or the error is written into a
 * label. cSql holds the typed statement, and cMsg and clr keep the result text and its colour
 * between renders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace peldeTec.Controls
{
    [Route("/SqlPage")]
    public class SwfSQLPage : ComponentBase
    {
        [Inject] private ISqlDB _db { get; set; }

        string cSql = "";
        string cMsg = "";
        string clr = "blue";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The console is drawn inside SwfForm, which shows it only to a signed-in user whose
            // page list holds this page.
            builder.OpenComponent<SwfForm>(25);
            builder.AddComponentParameter(26, "Title", "SQL");
            builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(builder =>
            {
                builder.OpenElement(0, "table");
                builder.AddAttribute(1, "style", "width:100%;");

                builder.OpenElement(2, "tr");
                builder.OpenElement(3, "td");
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "id", "btnExec");
                builder.AddAttribute(6, "class", "btn btn-primary");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, btnClick));
                builder.AddContent(8, "Execute");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(9, "td");
                builder.OpenElement(10, "label");
                builder.AddAttribute(11, "style", "color:" + clr);
                builder.AddContent(12, cMsg);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(13, "tr");
                builder.OpenElement(14, "td");
                builder.AddAttribute(15, "colspan", "2");
                builder.OpenElement(16, "textarea");
                builder.AddAttribute(17, "style", "height:500px;vertical-align:top;");
                builder.AddAttribute(18, "id", "swfSQL");
                builder.AddAttribute(19, "name", "swfSQL");
                builder.AddAttribute(20, "type", "text");
                builder.AddAttribute(21, "rows", "25");
                builder.AddAttribute(22, "class", "form-control");
                builder.AddAttribute(23, "value", BindConverter.FormatValue(cSql));
                // cSql is written only when the text area commits its change, so Execute runs the
                // text from the last commit.
                builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => cSql = value, cSql));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The way the statement runs is chosen from its trimmed, upper-cased copy, but the
        /// unchanged cSql is what gets executed.
        /// </summary>
        private void btnClick()
        {
            // Empty input shows a red prompt and returns before anything runs.
            if (AllExtension.isEmpty(cSql))
            {
                clr = "red";
                cMsg = "Enter Valid Query!!";
                return;
            }
            try
            {
                clr = "blue";
                var sqlData = cSql.Trim().ToUpper();
                if (sqlData.StartsWith("SELECT"))
                {
                    // A SELECT without FROM as a separate word runs as a scalar whose result is
                    // cast to a row dictionary, and its first value is shown in parentheses. The
                    // test needs whitespace on both sides of FROM, so "SELECT *FROM T" also takes
                    // this path.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(sqlData, @"\sFROM\s"))
                    {
                        IDictionary<string, object> xVal = (IDictionary<string, object>)_db.ExecScaler<object>(cSql, null, CommandType.Text);
                        cMsg = "Value is : (" + AllExtension.toString(xVal.FirstOrDefault().Value) + ")";
                    }
                    else
                    {
                        // Any other SELECT is read in full, and only its row count is reported.
                        var t = _db.Query(cSql, null, CommandType.Text);
                        cMsg = "(" + AllExtension.toString(t.Count()) + " row(s) affected)";
                    }
                }
                else
                {
                    // Any text not starting with SELECT runs as a scalar call, and its result is
                    // printed as the affected-row count.
                    var xVal = _db.ExecScaler<object>(cSql, null, CommandType.Text);
                    cMsg = "(" + AllExtension.toString(xVal) + " row(s) affected)";
                }
            }
            catch (Exception exe)
            {
                // An error shows in red as its message followed by the statement text.
                clr = "red";
                cMsg = "Error: " + exe.Message + Environment.NewLine + cSql;
            }
            StateHasChanged();
        }
    }
}
