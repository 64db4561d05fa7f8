/*
 * Draws a chart card: a title with a zoom icon, a canvas drawn by JavaScript, and, when
 * TableHeight is positive, a table of the values below it. Drawing goes to the script function
 * ViewChart when the data source has datasets and to valbemexViewChart otherwise; it is requested
 * when the DataSource parameter is assigned, once after the first render, and for the zoom view.
 * Zooming sets chartZoom and re-renders so a modal dialog with a second canvas named Name plus
 * "Zoom" appears, then waits and draws that canvas at the browser size measured after the first
 * render. chartDataSource and chartDataSet are the shapes sent to the scripts and read by the
 * table markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace peldeTec.Controls
{
    public class ValbemexChartJS : ComponentBase
    {
        #region "Component Properties"
        [Parameter] public string Title { get; set; }
        [Parameter] public string Name { get; set; } = "xChart";

        [Parameter] public string ChartType { get; set; } = "bar";
        /// <summary>
        /// Used only as the canvas max-width in CSS, so it needs a unit such as "300px".
        /// </summary>
        [Parameter] public string Width { get; set; } = "300px";
        [Parameter] public int ChartHeightPer { get; set; } = 100;
        /// <summary>
        /// Inserted as background-color into both the card style and the zoom card style.
        /// </summary>
        [Parameter] public string BackgroundColor { get; set; } = "white";

        [Parameter] public bool ShowLegend { get; set; }

        /// <summary>
        /// Backing store for DataSource; the render code reads this field and the drawing calls
        /// read the property, both the same object.
        /// </summary>
        private chartDataSource _dataSource { get; set; }
        [Parameter]
        public chartDataSource DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                // Every assignment triggers a redraw, including the first one during parameter
                // setting before any render and each later parent render that passes the parameter
                // again; any failure of that early call is swallowed in UpdateSource, and
                // OnAfterRenderAsync draws again after the first render.
                UpdateSource();
            }
        }

        /// <summary>
        /// Height of the value table in pixels; below 1 no table is drawn and the scripts receive
        /// true as their last argument.
        /// </summary>
        [Parameter] public int TableHeight { get; set; }
        /// <summary>
        /// Total height; the canvas gets Height minus TableHeight. Example: Height 300 with
        /// TableHeight 60 leaves a 240-pixel canvas above a 60-pixel table strip.
        /// </summary>
        [Parameter] public int Height { get; set; }

        [Inject] private IJSRuntime _js { get; set; }

        /// <summary>
        /// Browser size used for the zoom dialog; 450 each until the first render measures it.
        /// </summary>
        private int screenHeight = 450, screenWidth = 450;

        #endregion

        #region "Declared Functions"
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // getBrowserDimension returns a pair read as height then width, and 25 pixels come
                // off each. Example: [900, 1600] gives 875 and 1575.
                var _screenDimension = await this._js.InvokeAsync<int[]>("getBrowserDimension");

                screenHeight = _screenDimension[0] - 25;
                screenWidth = _screenDimension[1] - 25;


                // A null DataSource throws on the datasets access below; the empty catch leaves
                // the chart undrawn without failing the render.
                try
                {
                    // A data source with datasets goes to ViewChart, a plain x/y one to
                    // valbemexViewChart; onZoomClick and UpdateSource make the same choice.
                    if (DataSource.datasets.Count > 0)
                    {
                        await this._js.InvokeVoidAsync	("ViewChart", Name, ChartType, Title, DataSource, ShowLegend, TableHeight < 1);
                    }
                    else
                    {
                        await this._js.InvokeVoidAsync("valbemexViewChart", Name, ChartType, Title, DataSource, ShowLegend, TableHeight < 1);
                    }

                    // Re-renders after drawing so the output reflects the values measured above.
                    StateHasChanged();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Whether the zoom dialog is rendered; set by onZoomClick and cleared when the dialog
        /// closes.
        /// </summary>
        bool chartZoom = false;
        /// <summary>
        /// async void event handler: nothing awaits it, and failures in the drawing part are caught
        /// below.
        /// </summary>
        private async void onZoomClick()
        {
            chartZoom = true;
            StateHasChanged();
            // The render with chartZoom set has to put the dialog and its Name plus "Zoom" canvas
            // into the page before the script can draw there; this pause and the later 500 ms one
            // give that render time.
            await Task.Delay(100);

            try
            {
                // A new object holding the same list references, not copies; only the canvas name
                // differs from a normal draw.
                chartDataSource zoomChart = new chartDataSource();
                zoomChart.xValues = DataSource.xValues;
                zoomChart.yValues = DataSource.yValues;
                zoomChart.barColors = DataSource.barColors;
                zoomChart.labels = DataSource.labels;
                zoomChart.datasets = DataSource.datasets;

                await Task.Delay(500);

                if (DataSource.datasets.Count > 0)
                {
                    // Name + "Zoom" matches the id of the canvas inside the dialog content.
                    await this._js.InvokeVoidAsync("ViewChart", Name + "Zoom", ChartType, Title, zoomChart, ShowLegend, TableHeight<1);
                }
                else
                {
                    await this._js.InvokeVoidAsync("valbemexViewChart", Name + "Zoom", ChartType, Title, zoomChart, ShowLegend, TableHeight < 1);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Hides the dialog by clearing chartZoom and re-rendering, the same effect as the dialog's
        /// onModelClosed callback.
        /// </summary>
        private void CloseZoomModel()
        {
            chartZoom = false;
            StateHasChanged();
        }

        /// <summary>
        /// async void, so the DataSource setter does not wait for the draw; StateHasChanged runs
        /// after it whether or not the call failed.
        /// </summary>
        private async void UpdateSource()
        {
            try
            {
                if(DataSource.datasets.Count > 0)
                {
                    await this._js.InvokeVoidAsync("ViewChart", Name, ChartType, Title, DataSource, ShowLegend, TableHeight < 1);
                }
                else
                {
                    await this._js.InvokeVoidAsync("valbemexViewChart", Name, ChartType, Title, DataSource, ShowLegend, TableHeight < 1);
                }
            }
            catch
            {

            }

            StateHasChanged();
        }

        /// <summary>
        /// Markup order: the card with header and canvas, then the optional value table, then the
        /// zoom dialog while chartZoom is set, then a style block for the table borders and a .zoom
        /// hover scale.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "col m-1 p-0 rounded");
            __builder.AddAttribute(2, "style", "background-color:" + BackgroundColor + ";box-shadow: 2px 2px 7px gray;");

            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "row m-0 p-0 pt-1");
            __builder.AddAttribute(5, "style", "text-align:center;");

            __builder.OpenElement(6, "h6");
            __builder.AddAttribute(7, "class", "p-0 m-0");
            __builder.AddAttribute(8, "style", "color:blue;");
            __builder.AddContent(9, Title);
            __builder.AddContent(10, " ");

            __builder.OpenElement(11, "i");
            __builder.AddAttribute(12, "class", "bi bi-zoom-in p-1 btn-lg");
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, onZoomClick));
            __builder.CloseElement();

            __builder.CloseElement();

            __builder.AddMarkupContent(14, " \r\n        ");

            __builder.OpenElement(15, "canvas");
            __builder.AddAttribute(16, "id", Name);
            __builder.AddAttribute(17, "height", (Height - TableHeight));
            __builder.AddAttribute(18, "style", "width:100%;max-width:" + Width + ";height:100%;max-height:" + ((Height - TableHeight).ToString()) + "px;padding:2px;margin:auto;");
            __builder.CloseElement();

            __builder.CloseElement();
            // The table needs a positive TableHeight, a data source, and either x values or at
            // least one dataset.
            if (TableHeight > 0 && _dataSource != null)
            {
                if (_dataSource.xValues != null || _dataSource.datasets.Count > 0)
                {
                    __builder.OpenElement(19, "div");
                    __builder.AddAttribute(20, "class", "row m-0 p-0");
                    // Dataset tables start flush left while the x/y table is pushed 35 pixels
                    // right; the strip height equals TableHeight.
                    __builder.AddAttribute(21, "style", "font-weight: bold;padding-left: " + (_dataSource.datasets.Count > 0 ? "0px;" : "35px;") + ";margin-top:0px;font-size: 13px;height:" + (TableHeight).ToString() + "px");

                    // Dataset layout: a header row of an empty corner cell then the labels, then
                    // one row per dataset with a colour swatch, its label and its values. Example:
                    // labels [Jan, Feb] with dataset Sales [5, 7] gives a row Sales | 5 | 7 under
                    // Jan | Feb.
                    if (_dataSource.datasets.Count > 0)
                    {
                        __builder.OpenElement(22, "div");
                        __builder.AddAttribute(23, "class", "row m-0 p-0");
                        __builder.OpenElement(24, "table");
                        __builder.AddAttribute(25, "id", "chrtTbl");
                        __builder.AddAttribute(26, "class", "table border m-0 p-0");
                        __builder.OpenElement(27, "tr");
                        __builder.AddMarkupContent(28, "<td style=\"text-align:center;\"></td>");

                        // labels must be set whenever datasets exist, since it is iterated here
                        // without a null check.
                        foreach (var item in _dataSource.labels)
                        {
                            __builder.OpenElement(29, "td");
                            __builder.AddAttribute(30, "width", "400");
                            __builder.AddAttribute(31, "style", "text-align:center;");
                            __builder.AddContent(32, item);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        foreach (var item in _dataSource.datasets)
                        {
                            __builder.OpenElement(33, "tr");
                            __builder.OpenElement(34, "td");
                            __builder.AddAttribute(35, "style", "text-align:left;width:1px;white-space: nowrap;");
                            __builder.OpenElement(36, "label");
                            __builder.AddAttribute(37, "class", "py-1");
                            // The swatch colour is the dataset's backgroundColor as text; a null
                            // colour leaves the value empty.
                            __builder.AddAttribute(38, "style", "height:5px;width:5px;background-color:" + item.backgroundColor?.ToString() + ";");
                            __builder.CloseElement();
                            __builder.AddContent(39, " ");
                            __builder.AddContent(40, item.label);
                            __builder.CloseElement();

                            foreach (var data in item.data)
                            {
                                __builder.OpenElement(41, "td");
                                __builder.AddAttribute(42, "width", "400");
                                __builder.AddAttribute(43, "style", "text-align:center;");
                                __builder.AddContent(44, data);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // x/y layout: a row of x values over a row of y values, paired by
                        // position, with yValues iterated without a null check. Example: x [A, B]
                        // and y [3, 4] put 3 under A and 4 under B.
                        __builder.OpenElement(45, "div");
                        __builder.AddAttribute(46, "class", "row m-0");
                        __builder.AddAttribute(47, "style", "padding:0rem;padding-left:2.2rem;");
                        __builder.OpenElement(48, "table");
                        __builder.AddAttribute(49, "id", "chrtTbl");
                        __builder.AddAttribute(50, "class", "table border p-0 m-0");
                        __builder.AddAttribute(51, "style", "border:1px solid lightgray;");
                        __builder.OpenElement(52, "tr");
                        foreach (var item in _dataSource.xValues)
                        {
                            __builder.OpenElement(53, "td");
                            __builder.AddAttribute(54, "width", "400");
                            __builder.AddAttribute(55, "style", "text-align:center;");
                            __builder.AddContent(56, item);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(57, "\r\n                        ");
                        __builder.OpenElement(58, "tr");
                        foreach (var item in _dataSource.yValues)
                        {
                            __builder.OpenElement(59, "td");
                            __builder.AddAttribute(60, "style", "text-align:center;");
                            __builder.AddContent(61, item);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            // Closes the card div opened first; the dialog and the style block follow outside it.
            __builder.CloseElement();
            // The dialog sits at -6,-6 and is sized to the measured browser size, with its OK
            // button hidden.
            if (chartZoom)
            {
                __builder.OpenComponent<SwfModelDialog>(62);
                __builder.AddComponentParameter(63, "Title", Title);
                __builder.AddComponentParameter(64, "Left", -6);
                __builder.AddComponentParameter(65, "Top", -6);
                __builder.AddComponentParameter(66, "Height", screenHeight);
                __builder.AddComponentParameter(67, "Width", screenWidth);
                __builder.AddComponentParameter(68, "HideOkButton", true);
                // Closing the dialog clears chartZoom; the callback targets this component, so
                // Blazor re-renders it and the dialog leaves the markup.
                __builder.AddComponentParameter(69, "onModelClosed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<sEventArgs>(this, () => {

                    chartZoom = false;
                }));
                // The dialog content repeats the card layout with the Name + "Zoom" canvas and the
                // same value table.
                __builder.AddAttribute(70, "ModelContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(71, "div");
                    __builder2.AddAttribute(72, "class", "col m-1 p-0 rounded");
                    __builder2.AddAttribute(73, "style", "background-color:" + BackgroundColor + ";box-shadow: 2px 2px 7px gray;");

                    __builder2.OpenElement(74, "div");
                    __builder2.AddAttribute(75, "class", "row m-0 p-0 pt-1");
                    __builder2.AddAttribute(76, "style", "text-align:center;");

                    __builder2.OpenElement(77, "canvas");
                    __builder2.AddAttribute(78, "id", Name + "Zoom");
                    // Zoom canvas height is screenHeight minus TableHeight minus 50. Example:
                    // screenHeight 875 and TableHeight 60 give 765.
                    __builder2.AddAttribute(79, "height", (screenHeight - (TableHeight + 50)).ToString());
                    __builder2.AddAttribute(80, "style", "width:100%;height:100%;max-height:" + ((screenHeight - (TableHeight + 50)).ToString()) + "px;padding:2px;margin:auto;");
                    __builder2.CloseElement();

                    __builder2.CloseElement();

                    // Same table conditions and layout as the table below the main canvas.
                    if (TableHeight > 0 && _dataSource != null)
                    {
                        if (_dataSource.xValues != null || _dataSource.datasets.Count > 0)
                        {
                            __builder2.OpenElement(81, "div");
                            __builder2.AddAttribute(82, "class", "row m-0 p-0");
                            __builder2.AddAttribute(83, "style", "font-weight: bold;padding-left: " + (_dataSource.datasets.Count > 0 ? "0px;" : "35px;") + ";margin-top:0px;font-size: 13px;height:" + (TableHeight).ToString() + "px");


                            if (_dataSource.datasets.Count > 0)
                            {
                                __builder2.OpenElement(84, "div");
                                __builder2.AddAttribute(85, "class", "row m-0 p-0");
                                __builder2.OpenElement(86, "table");
                                __builder2.AddAttribute(87, "id", "chrtTbl");
                                __builder2.AddAttribute(88, "class", "table border m-0 p-0");
                                __builder2.OpenElement(89, "tr");
                                __builder2.AddMarkupContent(90, "<td style=\"text-align:center;\"></td>");

                                foreach (var item in _dataSource.labels)
                                {
                                    __builder2.OpenElement(91, "td");
                                    __builder2.AddAttribute(92, "width", "400");
                                    __builder2.AddAttribute(93, "style", "text-align:center;");
                                    __builder2.AddContent(94, item);
                                    __builder2.CloseElement();
                                }
                                __builder2.CloseElement();
                                foreach (var item in _dataSource.datasets)
                                {
                                    __builder2.OpenElement(95, "tr");
                                    __builder2.OpenElement(96, "td");
                                    __builder2.AddAttribute(97, "style", "text-align:left;width:1px;white-space: nowrap;");
                                    __builder2.OpenElement(98, "label");
                                    __builder2.AddAttribute(99, "class", "py-1");
                                    __builder2.AddAttribute(100, "style", "height:5px;width:5px;background-color:" + item.backgroundColor?.ToString() + ";");
                                    __builder2.CloseElement();
                                    __builder2.AddContent(101, " ");
                                    __builder2.AddContent(102, item.label);
                                    __builder2.CloseElement();

                                    foreach (var data in item.data)
                                    {
                                        __builder2.OpenElement(103, "td");
                                        __builder2.AddAttribute(104, "width", "400");
                                        __builder2.AddAttribute(105, "style", "text-align:center;");
                                        __builder2.AddContent(106, data);
                                        __builder2.CloseElement();
                                    }
                                    __builder2.CloseElement();
                                }
                                __builder2.CloseElement();
                                __builder2.CloseElement();

                            }
                            else
                            {
                                __builder2.OpenElement(107, "div");
                                __builder2.AddAttribute(108, "class", "row m-0");
                                __builder2.AddAttribute(109, "style", "padding:0rem;padding-left:2.2rem;");
                                __builder2.OpenElement(110, "table");
                                __builder2.AddAttribute(111, "id", "chrtTbl");
                                __builder2.AddAttribute(112, "class", "table border p-0 m-0");
                                __builder2.AddAttribute(113, "style", "border:1px solid lightgray;");
                                __builder2.OpenElement(114, "tr");
                                foreach (var item in _dataSource.xValues)
                                {
                                    __builder2.OpenElement(115, "td");
                                    __builder2.AddAttribute(116, "width", "400");
                                    __builder2.AddAttribute(117, "style", "text-align:center;");
                                    __builder2.AddContent(118, item);
                                    __builder2.CloseElement();
                                }
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(119, "\r\n                                    ");
                                __builder2.OpenElement(120, "tr");
                                foreach (var item in _dataSource.yValues)
                                {
                                    __builder2.OpenElement(121, "td");
                                    __builder2.AddAttribute(122, "style", "text-align:center;");
                                    __builder2.AddContent(123, item);
                                    __builder2.CloseElement();
                                }
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                        }
                    }
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            // Emitted on every render, giving bordered cells to tables with id chrtTbl and a 1.4
            // scale on hover to elements with class zoom.
            __builder.AddMarkupContent(124, "<style>\r\n\r\n    #chrtTbl table, \r\n    #chrtTbl th, \r\n    #chrtTbl tr, \r\n    #chrtTbl td {\r\n        border: 1px solid lightgray; !importent\r\n        border-collapse: collapse;\r\n    }\r\n\r\n    .zoom {\r\n    /* padding: 50px;\r\n    background-color: green;\r\n    width: 200px;\r\n    height: 200px; */\r\n    transition: transform .2s;\r\n    margin: 0 auto;\r\n    }\r\n\r\n    .zoom:hover {\r\n    -ms-transform: scale(1.4); /* IE 9 */\r\n    -webkit-transform: scale(1.4); /* Safari 3-8 */\r\n    transform: scale(1.4); \r\n    }\r\n</style>");
        }

        /// <summary>
        /// Data shape sent as JSON to the drawing scripts and read by the table markup: xValues and
        /// yValues for a single series, labels and datasets for several.
        /// </summary>
        public class chartDataSource
        {
            public List<string> xValues { get; set; }
            public List<decimal> yValues { get; set; }
            public List<string> barColors { get; set; }
            public List<string> labels { get; set; }
            /// <summary>
            /// Starts as an empty list so the datasets.Count checks work on a new object; the other
            /// lists start null.
            /// </summary>
            public List<chartDataSet> datasets { get; set; } = new List<chartDataSet>();
        }

        /// <summary>
        /// One series of a multi-series chart; in the table its data values line up with labels by
        /// position.
        /// </summary>
        public class chartDataSet
        {

            public string label { get; set; }
            public string type { get; set; }
            /// <summary>
            /// Typed object, so whatever value is set is serialized unchanged for the script; the
            /// table shows it through ToString.
            /// </summary>
            public object backgroundColor { get; set; }
            public object borderColor { get; set; }
            /// <summary>
            /// Defaults sent with every dataset unless changed: border width 3 and border radius 5.
            /// </summary>
            public int borderWidth { get; set; } = 3;
            public int borderRadius { get; set; } = 5;
            public bool fill { get; set; }
            public List<decimal> data { get; set; }
        }
        #endregion
    }
}
