/*
 * Runs the SQL page and the ISqlDB data layer against the SQLite file that AppContext builds from
 * schema.sql for each test, so every test starts from the same rows: M_MENU holds one row,
 * "Example", with ID 1, and new rows take the next IDs. SqlPageTests drives the page through the
 * browser storage that SignedIn writes. SqlDBTests calls Db directly and checks each write by
 * reading it back through the same layer. Several asserts pin down how statements are built,
 * paired with old rows and batched, so a change to that SQL text or row matching shows up here.
 */
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using peldeTec.Controls;
using peldeTec.Model;

namespace peldeTec.Tests
{
    public class SqlPageTests : AppContext
    {
        /// <summary>
        /// Types the statement into the box, runs it and returns the text of the first label, where
        /// the page writes both results and errors.
        /// </summary>
        private string Execute(IRenderedComponent<SwfSQLPage> page, string sql)
        {
            page.Find("#swfSQL").Change(sql);
            page.Find("#btnExec").Click();
            return page.Find("label").TextContent;
        }

        [Fact]
        public void ExecuteShowsValuesRowCountsAndErrors()
        {
            // Rights are compared with the last part of the current address, the form in which
            // SignedIn stores pages, so the address is set before rendering; with empty storage
            // the user is refused and no run button is drawn.
            Services.GetRequiredService<NavigationManager>().NavigateTo("/SqlPage");
            var page = Render<SwfSQLPage>();
            page.WaitForAssertion(() => Assert.Contains("Invalid User : No rights found.", page.Markup));
            Assert.Empty(page.FindAll("#btnExec"));
            // The page list "/" is stored as an empty name, which matches no address, so the user
            // is known but this page is still not found.
            SignedIn("5", "/");
            page = Render<SwfSQLPage>();
            page.WaitForAssertion(() => Assert.Contains("Swift : Sorry, there's nothing at this address.", page.Markup));

            SignedIn("5", "/SqlPage");
            page = Render<SwfSQLPage>();
            page.WaitForAssertion(() => Assert.NotNull(page.Find("#btnExec")));
            // SELECT 1+1 is shown as its value, while the SELECTs below, which return two rows,
            // are shown as a row count. The INSERT gives the new row ID 2 next to the one starting
            // row, which is why the UPDATE targets ID 2 and both later SELECTs count 2, also when
            // the statement spans lines.
            Assert.Equal("Value is : (2)", Execute(page, "SELECT 1+1"));
            Assert.Equal("(1 row(s) affected)", Execute(page, "INSERT INTO M_MENU(MENU_NAME) VALUES('Sales')"));
            Assert.Equal("(1 row(s) affected)", Execute(page, "UPDATE M_MENU SET MENU_NAME = 'Stock' WHERE ID = 2"));
            Assert.Equal("(2 row(s) affected)", Execute(page, "SELECT * FROM M_MENU"));
            Assert.Equal("(2 row(s) affected)", Execute(page, "SELECT ID\nFROM M_MENU"));
            // A failing statement is prefixed with "Error: " and turns the label red; blank input
            // gets its own message.
            Assert.StartsWith("Error: ", Execute(page, "SELEC 1"));
            Assert.Contains("color:red", page.Find("label").GetAttribute("style"));
            Assert.Equal("Enter Valid Query!!", Execute(page, " "));
        }
    }

    public class SqlDBTests : AppContext
    {
        /// <summary>
        /// Fills only the columns the tests compare, with TABLE_NAME "T" and HEADER_ROW 1; rows
        /// added with ID 0 get their ID from the database, as the next tests show.
        /// </summary>
        private static M_XL_SETTING Setting(short id, string name) => new M_XL_SETTING { ID = id, XL_SETTING_NAME = name, TABLE_NAME = "T", HEADER_ROW = 1 };

        [Fact]
        public async Task QueriesReadWhatUpdatesWrite()
        {
            // Parameters a and b are bound from the anonymous object's properties, and the two new
            // rows follow "Example" as IDs 2 and 3.
            await Db.UpdateSqlAsync("INSERT INTO M_MENU(MENU_NAME) VALUES(@a); INSERT INTO M_MENU(MENU_NAME) VALUES(@b);", new { a = "Sales", b = "Stock" });
            Assert.Equal(3, Db.Query("SELECT * FROM M_MENU").Count());
            Assert.Equal("Stock", Db.ExecScaler<string>("SELECT MENU_NAME FROM M_MENU WHERE ID = 3"));
            Assert.Equal(3, await Db.ExecScalerAsync<int>("SELECT COUNT(*) FROM M_MENU"));
            // Columns map onto properties by name, so the alias fills XL_SETTING_NAME from
            // MENU_NAME.
            var rows = await Db.GetDataAsync<M_XL_SETTING>("SELECT ID, MENU_NAME AS XL_SETTING_NAME FROM M_MENU ORDER BY ID");
            Assert.Equal(new[] { "Example", "Sales", "Stock" }, rows.Select(r => r.XL_SETTING_NAME));
            // Each result set comes back as its own list in statement order, and COUNT(*) reads as
            // long.
            var multi = await Db.GetDataMultiAsync<string, long>("SELECT MENU_NAME FROM M_MENU; SELECT COUNT(*) FROM M_MENU;");
            Assert.Equal(new[] { "Example", "Sales", "Stock" }, (List<string>)multi[0]);
            Assert.Equal(3L, ((List<long>)multi[1])[0]);
        }

        [Fact]
        public async Task UpdateAutoAddsEditsAndDeletesOneRow()
        {
            // The ID of 0 is not written: the saved row gets ID 1, the first in the empty
            // M_XL_SETTING table.
            var row = Setting(0, "Stock");
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Add, row, null);
            var saved = (await Db.GetXL_Settings("Stock")).Single();
            Assert.Equal(1, saved.ID);

            // Edit takes the changed row together with the row it came from; copying keeps saved
            // as it was so the two can differ.
            var edited = Db.CopyClass(saved);
            edited.TABLE_NAME = "STOCK_ITEMS";
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Edit, edited, saved);
            Assert.Equal("STOCK_ITEMS", (await Db.GetXL_Settings("Stock")).Single().TABLE_NAME);

            // Delete needs only the row itself; an empty name makes GetXL_Settings return every
            // setting, here none.
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Delete, edited, null);
            Assert.Empty(await Db.GetXL_Settings(""));
        }

        [Fact]
        public async Task UpdateAutoOnListsAddsChangesAndRemovesRows()
        {
            // A list is added row by row, giving A and B the IDs 1 and 2.
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Add, new List<M_XL_SETTING> { Setting(0, "A"), Setting(0, "B") }, null);
            var old = await Db.GetXL_Settings("");
            var rows = Db.CopyClass(old);
            rows[0].TABLE_NAME = "CHANGED";
            rows.RemoveAt(1);
            rows.Add(Setting(0, "C"));
            // Against the old list, the changed A is updated, the missing B deleted and C, with ID
            // 0, inserted.
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Edit, rows, old);
            var now = await Db.GetXL_Settings("");
            Assert.Equal(new[] { "A:CHANGED", "C:T" }, now.OrderBy(x => x.XL_SETTING_NAME).Select(x => x.XL_SETTING_NAME + ":" + x.TABLE_NAME));

            rows = Db.CopyClass(now);
            // Putting D first shifts every index, so rows[2] is C; A still keeps CHANGED and C
            // gets LAST, so rows are paired with the old list by ID rather than by position.
            rows.Insert(0, Setting(0, "D"));
            rows[2].TABLE_NAME = "LAST";
            await Db.UpdateAutoAsync("M_XL_SETTING", AEDVStatus.Edit, rows, now);
            Assert.Equal(new[] { "A:CHANGED", "C:LAST", "D:T" }, (await Db.GetXL_Settings("")).OrderBy(x => x.XL_SETTING_NAME).Select(x => x.XL_SETTING_NAME + ":" + x.TABLE_NAME));
        }

        [Fact]
        public void GetUpdateSqlWritesOnlyWhatChanged()
        {
            var old = Setting(5, "O'Brien");
            var row = Db.CopyClass(old);
            // Add lists the columns bracketed and without ID, and doubles the quote in O'Brien; an
            // Edit with nothing changed gives an empty string.
            Assert.Equal("INSERT INTO M_XL_SETTING ([XL_SETTING_NAME],[TABLE_NAME],[HEADER_ROW]) VALUES('O''Brien','T',1);", Db.GetUpdateSql("M_XL_SETTING", AEDVStatus.Add, Setting(0, "O'Brien"), null));
            Assert.Equal("", Db.GetUpdateSql("M_XL_SETTING", AEDVStatus.Edit, row, old));
            row.ROW_END = 9;
            // Only the changed column is set, and the row is found by its ID, 5.
            Assert.Equal("UPDATE M_XL_SETTING SET ROW_END = 9 WHERE [ID] = 5;", Db.GetUpdateSql("M_XL_SETTING", AEDVStatus.Edit, row, old));
            Assert.Equal("DELETE FROM M_XL_SETTING WHERE [ID] = 5;", Db.GetUpdateSql("M_XL_SETTING", AEDVStatus.Delete, row, null));
            // For lists each statement ends with a line break, and the unchanged pair with ID 6
            // adds nothing.
            Assert.Equal("UPDATE M_XL_SETTING SET ROW_END = 9 WHERE [ID] = 5;" + Environment.NewLine,
                Db.GetUpdateSql("M_XL_SETTING", AEDVStatus.Edit, new List<M_XL_SETTING> { row, Setting(6, "same") }, new List<M_XL_SETTING> { old, Setting(6, "same") }));
        }

        [Fact]
        public async Task EndCommitsTheBatchOrRollsBackAndLogs()
        {
            // Beging starts a batch that AddSql fills and End runs as one unit, returning an empty
            // string on success.
            Db.Beging();
            Db.AddSql("INSERT INTO M_MENU(MENU_NAME) VALUES('Sales');");
            Db.AddSql("INSERT INTO M_MENU(MENU_NAME) VALUES('Stock');");
            Assert.Equal("", await Db.End());
            Assert.Equal(3, Db.ExecScaler<int>("SELECT COUNT(*) FROM M_MENU"));

            // The failing INSERT also undoes the DELETE before it, so three rows remain; End
            // returns the error text and logs it with PAGE_INFO "SqlService.End".
            Db.Beging();
            Db.AddSql("DELETE FROM M_MENU;");
            Db.AddSql("INSERT INTO NO_SUCH_TABLE VALUES(1);");
            string error = await Db.End();
            Assert.Contains("NO_SUCH_TABLE", error);
            Assert.Equal(3, Db.ExecScaler<int>("SELECT COUNT(*) FROM M_MENU"));
            Assert.Equal("SqlService.End", Db.ExecScaler<string>("SELECT PAGE_INFO FROM @YEAR.Z_ERROR_INFO WHERE ID = IDENT_CURRENT('@YEAR.Z_ERROR_INFO')"));

            // With true the DELETE takes effect before the INSERT: in written order no row would
            // be left, and had the DELETE not run the first row would still be "Example". The
            // INSERT spread over two lines still runs as one statement.
            Db.Beging();
            Db.AddSql("INSERT INTO M_MENU(MENU_NAME)" + Environment.NewLine + "  VALUES('Parts');");
            Db.AddSql("DELETE FROM M_MENU;");
            Assert.Equal("", await Db.End(true));
            Assert.Equal("Parts", Db.ExecScaler<string>("SELECT MENU_NAME FROM M_MENU"));
        }

        [Fact]
        public async Task IdsNumbersAndTheClock()
        {
            // The new rows take IDs 2 to 4, so the highest ID is 4.
            await Db.UpdateSqlAsync("INSERT INTO M_MENU(MENU_NAME) VALUES('a'), ('b'), ('c')");
            // Each call reserves two IDs after the highest: one gets 5 and 6, the other starts at
            // 7. The calls run together and may finish in either order, hence the sort; reserving
            // writes no row, since the maximum stays 4.
            var ids = await Task.WhenAll(Db.GetNewIDAsync("M_MENU", "ID", 2), Db.GetNewIDAsync("M_MENU", "ID", 2));
            Assert.Equal(new[] { 5, 7 }, ids.OrderBy(x => x));
            Assert.Equal(4, await Db.GetMaxNoAsync("M_MENU", "ID"));
            // The filter keeps Example, a and b, IDs 1 to 3; a filter matching nothing gives 0.
            Assert.Equal(3, await Db.GetMaxNoAsync("M_MENU", "ID", "MENU_NAME < 'c'"));
            Assert.Equal(0, await Db.GetMaxNoAsync("M_MENU", "ID", "MENU_NAME = 'z'"));
            // The server clock is only checked to be within a minute of the local one.
            Assert.InRange(await Db.GetServerDateTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public async Task CopiesAndExcelSettings()
        {
            var source = Setting(3, "Sales");
            var target = new M_XL_SETTING();
            // A null source returns false and leaves the values already copied in place.
            Assert.True(Db.CopyClassValue(target, source));
            Assert.False(Db.CopyClassValue(target, null));
            Assert.Equal("Sales", target.XL_SETTING_NAME);
            Assert.NotSame(source, Db.CopyClass(source));

            // Stock becomes setting ID 2, which the detail row's XL_SET_ID points at; IS_ACTIVE 1
            // reads back as true.
            await Db.UpdateSqlAsync("INSERT INTO M_XL_SETTING(XL_SETTING_NAME) VALUES('Sales'), ('Stock');" +
                "INSERT INTO M_XL_SETTING_DET(XL_SET_ID, COL_NAME, XL_COL_NAME, IS_ACTIVE) VALUES(2, 'QTY', 'Quantity', 1);");
            var setting = (await Db.GetXL_Settings("Stock")).Single();
            var det = (await Db.GetXL_SettingDet(setting.ID)).Single();
            Assert.Equal("Quantity", det.XL_COL_NAME);
            Assert.True(det.IS_ACTIVE);
        }

        [Fact]
        public async Task TransactSqlFormsRunOnTheStandIn()
        {
            // The @YEAR. prefix is dropped wherever it appears, even inside a string literal, so
            // '@YEAR.x' is stored as x with ID 2.
            await Db.UpdateSqlAsync("INSERT INTO @YEAR.M_USER_RIGHTS VALUES(7, 1, '1', '0', '1', '1', '0', '1', '0');" +
                "INSERT INTO M_MENU(MENU_NAME) VALUES('@YEAR.x')");
            Assert.Equal("x", Db.ExecScaler<string>("SELECT MENU_NAME FROM M_MENU WHERE ID = 2"));
            // RTRIM and + join the seven flag columns in order, giving 1011010.
            Assert.Equal("1011010", Db.ExecScaler<string>("SELECT RTRIM(CAN_ADD) + RTRIM(CAN_EDIT) + RTRIM(CAN_DELETE) + RTRIM(CAN_PRINT) + RTRIM(CAN_VIEW) + RTRIM(CAN_OPT1) + RTRIM(CAN_OPT2) FROM @YEAR.M_USER_RIGHTS WHERE USER_ID = 7"));
            Assert.Equal(5, Db.ExecScaler<int>("SELECT ISNULL(NULL, 5)"));
            // OBJECT_ID is non-zero only for an existing table, so ISNULL never replaces it here.
            Assert.NotEqual(0, Db.ExecScaler<int>("SELECT ISNULL(OBJECT_ID('@YEAR.M_MENU'),0)"));
            Assert.Equal(0, Db.ExecScaler<int>("SELECT ISNULL(OBJECT_ID('@YEAR.NO_TABLE'),0)"));
            // IDENT_CURRENT accepts a bracketed name and returns the last ID given, 2.
            Assert.Equal(2, Db.ExecScaler<int>("SELECT IDENT_CURRENT('@YEAR.[M_MENU]')"));
            // TOP 1 limits the whole UNION ALL: M_MENU has two rows, so binding it to the first
            // SELECT alone would give three.
            Assert.Single(Db.Query("SELECT TOP 1 * FROM M_MENU UNION ALL SELECT * FROM M_MENU"));
        }
    }
}
