// The JavaScript functions that the components call through IJSRuntime.

function focusableElements() {
    return Array.from(document.querySelectorAll('input, select, textarea, button, a[href]'))
        .filter(function (e) { return !e.disabled && e.tabIndex >= 0 && e.offsetParent !== null; });
}

// Moves the focus to the next focusable element of the page, or to the previous one when next is false.
function focusNextElement(next) {
    var list = focusableElements();
    var index = list.indexOf(document.activeElement);
    var target = list[index + (next === false ? -1 : 1)];
    if (target) target.focus();
}

// Focuses the element with this id; one that can't take the focus passes it on in the direction of next.
function setFocus(id, next) {
    var el = document.getElementById(id);
    if (!el) return;
    if (el.disabled || el.offsetParent === null) {
        var list = focusableElements();
        var after = list.filter(function (e) { return el.compareDocumentPosition(e) & (next === false ? Node.DOCUMENT_POSITION_PRECEDING : Node.DOCUMENT_POSITION_FOLLOWING); });
        el = next === false ? after[after.length - 1] : after[0];
        if (!el) return;
    }
    el.focus();
    if (el.select) el.select();
}

// The id of the focused element, "" when none.
function getActiveElement() {
    var el = document.activeElement;
    return el && el.id ? el.id : "";
}

// Focuses the grid's input for the column colName (a header cell may carry the same id).
function setGridControlFocus(colName) {
    var list = Array.from(document.querySelectorAll('[id="' + colName + '"]'))
        .filter(function (e) { return /^(INPUT|SELECT|TEXTAREA|BUTTON)$/.test(e.tagName) && !e.disabled; });
    if (list.length < 1) throw new Error("No control for " + colName);
    list[0].focus();
    if (list[0].select) list[0].select();
}

// Opens the drop-down list of a combo, or closes it when it is open, and focuses its search box.
function openCombo(name) {
    var el = document.getElementById(name + "_dd");
    if (!el) return;
    el.classList.toggle("show");
    var search = document.getElementById("txtSearch_" + name + "_dd");
    if (search && el.classList.contains("show")) search.focus();
}

function closeCombo(name) {
    var el = document.getElementById(name + "_dd");
    if (el) el.classList.remove("show");
}

// The first n columns of the grid's table stay in place while it scrolls sideways. The grid's body
// (.tgbody) scrolls on its own, so sticky cells there never follow the outer box: on each scroll the
// cells that lie wholly over the first n columns, found through the row and column spans of their
// section, are moved back by the outer box's scroll, over their section's background; rows drawn
// later (another page) are moved as they come.
function setFreezeColumn(gridName, n) {
    var table = document.getElementById(gridName);
    if (!table) return;
    var box = table.parentElement;
    function freeze() {
        var section = null, taken = [];
        Array.from(table.rows).forEach(function (row) {
            if (row.parentNode !== section) { section = row.parentNode; taken = []; }
            var c = 0;
            Array.from(row.cells).forEach(function (cell) {
                while (taken[c] > 0) c++;
                for (var i = 0; i < cell.colSpan; i++) taken[c + i] = cell.rowSpan;
                if (c + cell.colSpan <= n) {
                    cell.style.position = "relative";
                    cell.style.left = box.scrollLeft + "px";
                    cell.style.zIndex = 2;
                    if (getComputedStyle(cell).backgroundColor == "rgba(0, 0, 0, 0)") cell.style.background = getComputedStyle(section).background;
                }
                c += cell.colSpan;
            });
            taken = taken.map(function (t) { return t - 1; });
        });
    }
    box.addEventListener("scroll", freeze);
    new MutationObserver(freeze).observe(table, { childList: true, subtree: true });
    freeze();
}

function getBrowserDimension() {
    return [window.innerHeight, window.innerWidth];
}

// The grid's table as shown: the text of each column's header cells, and of each data row, leaving
// out the columns that have no header text (selection, buttons). A plain table without a thead
// (a report's) takes its rows of header cells as the header and its other rows as data.
function getTableData(gridName) {
    var table = document.getElementById(gridName);
    if (!table) return { headers: [], rows: [] };
    var tableRows = Array.from(table.rows);
    var headRows = table.tHead ? Array.from(table.tHead.rows) : tableRows.filter(function (row) { return !row.querySelector("td"); });
    var grid = table.querySelector("tr.clickable") !== null;
    var headers = [];
    headRows.forEach(function (row, r) {
        var c = 0;
        Array.from(row.cells).forEach(function (cell) {
            while (headers[c] && headers[c].rows > r) c++;
            for (var i = 0; i < cell.colSpan; i++, c++) {
                var h = headers[c] || (headers[c] = { text: "", rows: 0 });
                h.text = (h.text + " " + cell.innerText.trim()).trim();
                h.rows = r + cell.rowSpan;
            }
        });
    });
    var keep = headers.map(function (h, i) { return h.text ? i : -1; }).filter(function (i) { return i >= 0; });
    var rows = tableRows
        .filter(function (row) { return grid ? row.classList.contains("clickable") : headRows.indexOf(row) < 0; })
        .map(function (row) { return keep.map(function (i) { return row.cells[i] ? row.cells[i].innerText.trim() : ""; }); });
    return { headers: keep.map(function (i) { return headers[i].text; }), rows: rows };
}

// Saves the base64 content as a file of this name and type.
function downloadFile(fileName, mime, base64) {
    var link = document.createElement("a");
    link.href = URL.createObjectURL(new Blob([base64Bytes(base64)], { type: mime }));
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(function () { URL.revokeObjectURL(link.href); }, 1000);
}

function base64Bytes(base64) {
    return Uint8Array.from(atob(base64), function (c) { return c.charCodeAt(0); });
}

// Saves a file made on the server: a PDF, or any other file by its name.
function DownloadPDF(fileName, base64) {
    downloadFile(fileName, /\.pdf$/i.test(fileName) ? "application/pdf" : "application/octet-stream", base64);
}

// Saves a filled Excel workbook for the user to open and print.
function excelForPrint(fileName, base64) {
    downloadFile(fileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", base64);
}

// Prints in a hidden frame, which loads url or, when html is given, that page.
function printFrame(url, html) {
    var frame = document.createElement("iframe");
    frame.style.display = "none";
    frame.onload = function () {
        frame.contentWindow.focus();
        frame.contentWindow.print();
        setTimeout(function () { frame.remove(); }, 60000);
    };
    if (html) frame.srcdoc = html; else frame.src = url;
    document.body.appendChild(frame);
}

// Opens the PDF in the browser's print dialog.
function PrintPDF(fileName, base64) {
    printFrame(URL.createObjectURL(new Blob([base64Bytes(base64)], { type: "application/pdf" })));
}

// Saves the table as shown (the report's table when no grid is named) as a file that Excel opens.
function exceller(gridName) {
    var table = document.getElementById(gridName || "rptGrid");
    if (!table) return;
    var html = '<html><head><meta charset="utf-8"></head><body>' + table.outerHTML + '</body></html>';
    downloadFile((gridName || "rptGrid") + ".xls", "application/vnd.ms-excel", btoa(unescape(encodeURIComponent(html))));
}

// Prints the table as shown, under the title lines t0, t1, t2 and over the footer text, each when
// asked for.
function printData(gridName, t0, t1, t2, footer, printHeader, printFooter) {
    var table = document.getElementById(gridName);
    if (!table) return;
    var head = printHeader === false ? "" : [t0, t1, t2].filter(Boolean).map(function (t) { return "<h4>" + t + "</h4>"; }).join("");
    var foot = printFooter === false || !footer ? "" : "<p>" + footer + "</p>";
    printFrame(null, '<html><head><title>' + (t0 || gridName) + '</title><link rel="stylesheet" href="' + location.origin +
        '/lib/bootstrap/dist/css/bootstrap.min.css"></head><body>' + head + table.outerHTML + foot + '</body></html>');
}

// Opens the date picker of a hidden date input; a disabled input can't open one, so it is enabled
// first.
function clickForDatePicker(el) {
    el.disabled = false;
    if (el.showPicker) el.showPicker(); else el.click();
}

// Draws a Chart.js chart in the canvas, replacing the chart it held before.
function drawChart(canvasId, type, title, labels, datasets, showLegend) {
    var canvas = document.getElementById(canvasId);
    if (!canvas) return;
    var old = Chart.getChart(canvas);
    if (old) old.destroy();
    new Chart(canvas, {
        type: type,
        data: { labels: labels, datasets: datasets },
        options: { plugins: { title: { display: !!title, text: title }, legend: { display: showLegend } } }
    });
}

// A chart of several series: ds.labels and ds.datasets.
function ViewChart(canvasId, type, title, ds, showLegend, noTable) {
    drawChart(canvasId, type, title, ds.labels, ds.datasets, showLegend);
}

// A chart of one series: ds.xValues, ds.yValues and ds.barColors.
function valbemexViewChart(canvasId, type, title, ds, showLegend, noTable) {
    drawChart(canvasId, type, title, ds.xValues, [{ label: title, data: ds.yValues, backgroundColor: ds.barColors }], showLegend);
}

window.valbemexTabs = {
    focusTabById: function (id) {
        var el = document.getElementById(id);
        if (el) el.focus();
    }
};

// Sends the window's size to the BrowserService now and after every resize.
function registerBrowserService(service) {
    var send = function () { service.invokeMethodAsync("SetBrowserDimensions", window.innerWidth, window.innerHeight); };
    window.addEventListener("resize", send);
    send();
}
