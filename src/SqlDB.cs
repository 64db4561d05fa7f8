/*
 * Wraps an ISqlDataAccess so that every call carries the year and company database names read by
 * SetJS. It also builds INSERT, UPDATE and DELETE text from objects by reflection. GetUpdateSql
 * compares a new object or list with its old copy, matching rows by the [Key] property, and
 * GetDBSql writes each single statement. Statements either run at once through UpdateAutoAsync or
 * are queued: Beging clears the queue, AddSql appends to it, and End runs the whole batch in one
 * transaction and then clears it. CopyClass and CopyClassValue make shallow copies of writable
 * properties.
 */
using DataAccessLib;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using peldeTec.Controls;

namespace peldeTec;

/// <summary>
///  Use this class for control update value in SQL with peldeTec
/// </summary>
public class SqlDB : ISqlDB
{
    /// <summary>
    /// Set only by SetJS and null until it runs. Every data-access call below passes both names, so
    /// SetJS should be awaited before any query.
    /// </summary>
    private string yearDB;
    private string companyDB;
    private readonly ISqlDataAccess _db;

    public SqlDB(ISqlDataAccess db)
    {
        _db = db;
    }

    public async Task SetJS(IJSRuntime js)
    {
        yearDB = await Common.GetValue("YEAR_DB", js);
        companyDB = await Common.GetValue("COMPANY_DB", js);
    }
    public string MainDB { get => _db.MainDB; set => _db.MainDB = value; }

    public string YearDB { get => _db.YearDB; set => _db.YearDB = value; }
    public string DBServer => _db.DBServer;
    public IEnumerable<dynamic> Query(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return _db.Query(sql, parameters, cmdType, yearDB, companyDB);
    }

    public T ExecScaler<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return _db.ExecScaler<T>(sql, parameters, cmdType, yearDB, companyDB);
    }

    public async Task<T> ExecScalerAsync<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return await _db.ExecScalerAsync<T>(sql, parameters, cmdType, yearDB, companyDB);
    }

    public Task<List<T>> GetDataAsync<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return _db.LoadDataAsync<T>(sql, parameters, cmdType, yearDB, companyDB);
    }
    public Task<List<dynamic>> GetDataMultiAsync<T1, T2>(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return _db.LoadDataMultiAsync<T1, T2>(sql, parameters, cmdType, yearDB, companyDB);
    }

    public Task UpdateSqlAsync(string sql, object parameters = null, CommandType cmdType = CommandType.Text)
    {
        return _db.UpdateDataAsync(sql, parameters, cmdType, yearDB, companyDB);
    }

    /// <summary>
    /// parallel query browse is safe
    /// Read Req. ID for available row to add
    /// </summary>
    /// <param name="TableName"></param>
    /// <param name="FieldName"></param>
    /// <param name="TotRequired"></param>
    /// <returns></returns>
    public Task<int> GetNewIDAsync(string TableName, string FieldName = "ID", int TotRequired = 1)
    {
        return _db.GetNewIDAsync(TableName, FieldName, TotRequired, yearDB, companyDB);
    }

    public Task<int> GetMaxNoAsync(string TableName, string FieldName, string Where = "")
    {
        return _db.GetMaxNoAsync(TableName, FieldName, Where, yearDB, companyDB);
    }

    /// <summary>
    /// Builds the statement for one object and runs it immediately, outside the Beging/AddSql/End
    /// queue. The statement is empty when nothing changed or the key has no usable value.
    /// </summary>
    public Task UpdateAutoAsync<T>(string TableName, AEDVStatus Status, T row, T old_row)
    {
        string sql = GetUpdateSql<T>(TableName, Status, row, old_row);
        return _db.UpdateDataAsync(sql, new { }, CommandType.Text, yearDB, companyDB);
    }

    public Task UpdateAutoAsync<T>(string TableName, AEDVStatus Status, List<T> row, List<T> old_row)
    {
        string sql = GetUpdateSql<T>(TableName, Status, row, old_row);
        if (sql.StartsWith("@Error") == true) {
            sql = string.Empty;
        }

        return _db.UpdateDataAsync(sql, new { }, CommandType.Text, yearDB, companyDB);
    }

    public Task<DateTime> GetServerDateTime()
    {
        return _db.GetServerDateTime();
    }

    public bool CopyClassValue<T>(T bindObj, T sourceObj)
    {
        if (bindObj == null || sourceObj == null) {
            return false;
        }

        // Properties come from bindObj's runtime type and are read from sourceObj with the same
        // PropertyInfo, so sourceObj must be of that type. Values are assigned as they are, which
        // makes the copy shallow.
        foreach (PropertyInfo p1 in bindObj.GetType().GetProperties()) {
            if (p1.CanWrite == true) {
                p1.SetValue(bindObj, p1.GetValue(sourceObj));
            }
        }
        return true;
    }

    public T CopyClass<T>(T obj)
    {
        // Activator.CreateInstance needs a public parameterless constructor on T. Reference-type
        // properties end up shared with obj.
        T rRetObj = (T)Activator.CreateInstance(typeof(T));

        foreach (PropertyInfo p1 in obj.GetType().GetProperties()) {
            if (p1.CanWrite == true) {
                var pVal = p1.GetValue(obj);
                PropertyInfo p2 = rRetObj.GetType().GetProperty(p1.Name);
                if (p2 != null && p2.CanWrite) {
                    p2.SetValue(rRetObj, pVal);
                }
            }
        }
        return rRetObj;
    }

    public List<T> CopyClass<T>(List<T> obj)
    {
        List<T> rRetArr = new List<T>();

        foreach (var item in obj) {
            rRetArr.Add(CopyClass<T>(item));
        }
        return rRetArr;
    }
    /// <summary>
    /// Init Sql for Generate & Save it
    /// </summary>
    public void Beging()
    {
        // Starts a new batch by dropping any statements left from an earlier one.
        m_lstSqlQry.Clear();
    }
    /// <summary>
    /// Add new Sql to Generated Sql
    /// </summary>
    /// <param name="cSql"></param>
    public void AddSql(string cSql)
    {
        // Empty text is ignored. Each statement is indented by two spaces; only the outer
        // whitespace of the joined batch is trimmed later.
        if (m_lstSqlQry != null && cSql.isEmpty() == false) {
            m_lstSqlQry.Add("  " + cSql);
        }
    }
    private List<string> m_lstSqlQry = new List<string>();

    /// <summary>
    /// Validate and execute generated Sql
    /// </summary>
    /// <returns>Err MSG</returns>
    public async Task<string> End()
    {
        return await End(false);
    }
    public async Task<string> End(bool Reverse)
    {
        string errMsg = "";
        try {
            // All queued statements, in added order or last-added first when Reverse is true, are
            // sent as one UpdateDataAsync call inside a transaction. An empty queue does nothing
            // and returns an empty message.
            string cSql = string.Join(Environment.NewLine, Reverse ? m_lstSqlQry.AsEnumerable().Reverse() : m_lstSqlQry).Trim();
            if (cSql.isEmpty() == false) {
                _db.BeginTransaction();
                await Task.Delay(100);

                int nRet = await _db.UpdateDataAsync(cSql, new { }, CommandType.Text, yearDB, companyDB);
                await Task.Delay(100);

                _db.CommitTransaction();
                // A zero result counts as failure even after commit, and the message is the newest
                // row of Z_ERROR_INFO, found through IDENT_CURRENT.
                if (nRet == 0) {
                    errMsg = "Check error_info!\n" + _db.ExecScaler<string>("SELECT ERR_INFO FROM @YEAR.Z_ERROR_INFO WHERE ID IN (SELECT IDENT_CURRENT('@YEAR.Z_ERROR_INFO'))", null, CommandType.Text, yearDB, companyDB);
                }
            }
        }
        catch (Exception ex) {
            // On an exception the transaction is rolled back, the message is logged to
            // Z_ERROR_INFO after toSql quoting, and the message is returned.
            _db.RollbackTransaction();
            await _db.UpdateDataAsync("INSERT INTO @YEAR.Z_ERROR_INFO(PAGE_INFO, ERR_INFO, USER_ID) VALUES('SqlService.End', " + ex.Message.toSql("C", true) + ", 0)", new { }, CommandType.Text, yearDB, companyDB);
            errMsg = ex.Message;
        }
        // The queue is cleared after success and failure alike, so a failed batch must be queued
        // again before retrying.
        m_lstSqlQry.Clear();
        return errMsg;
    }

    /// <summary>
    /// Generate update Sql
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="TableName"></param>
    /// <param name="Status"></param>
    /// <param name="row"></param>
    /// <param name="old_row"></param>
    /// <returns></returns>
    public string GetUpdateSql<T>(string TableName, AEDVStatus Status, T row, T old_row)
    {
        PropertyInfo[] flds = row.GetType().GetProperties();
        flds = flds.Where(x => x.GetCustomAttributes(false).Where(key => key.GetType().Equals(typeof(KeyAttribute)) || key.GetType().Equals(typeof(IsSaveAttribute))) != null).ToArray();

        // T needs a property with KeyAttribute; the name of the first one found becomes the key
        // column.
        string keyName = flds.Where(x => x.GetCustomAttributes(false).FirstOrDefault(key => key.GetType().Equals(typeof(KeyAttribute))) != null).FirstOrDefault().Name;

        string cSql = GetDBSql<T>(TableName, Status, row, old_row, flds, keyName);

        // GetDBSql reports a missing WHERE as text starting with "@Error"; turning it into an
        // empty string means nothing is executed.
        if (cSql.StartsWith("@Error") == true) {
            cSql = string.Empty;
        }
        return cSql;
    }

    /// <summary>
    /// Generate update Sql
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="TableName"></param>
    /// <param name="Status"></param>
    /// <param name="row"></param>
    /// <param name="old_row"></param>
    /// <returns></returns>
    public string GetUpdateSql<T>(string TableName, AEDVStatus Status, List<T> row, List<T> old_row)
    {
        string cSql = string.Empty;
        string cRetSql = string.Empty;

        int nMaxRow = 0;
        if (row != null) {
            nMaxRow = row.Count;
        }

        // Columns come from typeof(T) rather than from an element, so an empty or null list still
        // works here.
        PropertyInfo[] flds = typeof(T).GetProperties();
        flds = flds.Where(x => x.GetCustomAttributes(false).Where(key => key.GetType().Equals(typeof(KeyAttribute)) || key.GetType().Equals(typeof(IsSaveAttribute))) != null).ToArray();

        string keyName = flds.Where(x => x.GetCustomAttributes(false).FirstOrDefault(key => key.GetType().Equals(typeof(KeyAttribute))) != null).FirstOrDefault().Name;        
        PropertyInfo pkItem = flds.Where(x => x.Name.Equals(keyName)).FirstOrDefault();

        if (old_row != null && old_row.Count > nMaxRow) {
            nMaxRow = old_row.Count;
        }

        // For example, old keys {1, 2} and new keys {2, 0} under Edit give an UPDATE of the
        // changed columns of row 2, an INSERT for row 0 (no old match), and then a DELETE for old
        // row 1.
        if (row != null) {
            for (int r = 0; r < row.Count; r++) {
                // When old rows are given and the status is not Delete, each new row is matched to
                // an old one by the text of its key value. No match gives an INSERT; a match gives
                // an UPDATE of changed columns only.
                if (Status != AEDVStatus.Delete && old_row != null) {
                    object old_rowItem = null;

                    if (pkItem.Name.Equals(keyName) == true) {
                        string cPKVal = pkItem.GetValue(row[r]).toString();
                        old_rowItem = old_row.Where(x => pkItem.GetValue(x).toString().Equals(cPKVal)).FirstOrDefault();
                    }

                    if (old_rowItem == null) {
                        cSql = GetDBSql(TableName, AEDVStatus.Add, row[r], default(T), flds, keyName);
                    }
                    else {
                        cSql = GetDBSql(TableName, AEDVStatus.Edit, (object)row[r], old_rowItem, flds, keyName);
                    }
                }
                else if (Status == AEDVStatus.Edit) {
                    cSql = GetDBSql(TableName, AEDVStatus.Add, row[r], default(T), flds, keyName);
                }
                else {
                    cSql = GetDBSql(TableName, Status, row[r], default(T), flds, keyName);
                }

                // Results of two characters or fewer after trimming, such as empty strings, are
                // dropped.
                if (cSql.Trim().Length > 2) {
                    cRetSql += cSql + Environment.NewLine;
                }
                cSql = string.Empty;
            }
        }

        // Only an Edit with old rows looks for removals: each old row whose key text has no match
        // among the new rows becomes a DELETE.
        if (Status == AEDVStatus.Edit && old_row != null && old_row.Count > 0) {

            for (int r = 0; r < old_row.Count; r++) {
                bool nFound = true;
                if (pkItem.Name.Equals(keyName) == true) {
                    string cPKVal = pkItem.GetValue(old_row[r]).toString();
                    nFound = row.Where(a => pkItem.GetValue(a).toString().Equals(cPKVal)).FirstOrDefault() != null;
                }

                if (nFound == false) {
                    cSql = GetDBSql(TableName, AEDVStatus.Delete, old_row[r], default(T), flds, keyName);
                    if (cSql.Trim().Length > 2) {
                        cRetSql += cSql + Environment.NewLine;
                    }
                    cSql = string.Empty;
                }
            }
        }

        if (cRetSql.StartsWith("@Error") == true) {
            cRetSql = string.Empty;
        }

        return cRetSql;
    }

    private string GetDBSql<T>(string TableName, AEDVStatus Status, T row, T old_row, PropertyInfo[] aFlds = null, string keyName = "")
    {
        string cSql = string.Empty;
        string cFld = string.Empty;
        string cVal = string.Empty;

        string cOldWhere = string.Empty;
        PropertyInfo pkFld = aFlds.Where(x => x.Name.Equals(keyName)).FirstOrDefault();

        // The key WHERE is built only when not adding and the key converts to an integer above
        // zero. A key of 0 or null leaves it empty, so an Edit becomes an INSERT and a Delete
        // yields nothing.
        if (Status!=AEDVStatus.Add && pkFld != null) {
            object cOldVal = pkFld.GetValue(row);
            if (cOldVal!=null && cOldVal.toInteger()> 0) {
                cOldWhere = "[" + keyName + "] = " + cOldVal.toSql("N", true);
            }
        }

        foreach (PropertyInfo item in aFlds) {
            if (Status != AEDVStatus.Delete) {
                // Only IsSave-marked properties are written. On an Edit that has a key WHERE and
                // an old row, a column is kept only when the text of its value differs from the
                // old value.
                var attr = item.GetCustomAttributes(false)
                .FirstOrDefault(x => x.GetType() == typeof(IsSaveAttribute));

                // Skip updating when nothing changed (e.g. EditForm submits full model on partial save like SYNC_STATUS).
                // Prevents "record changed by another user" noise; new rows (Add) in full-grid save still execute INSERT.
                if (attr != null && (Status != AEDVStatus.Edit || string.IsNullOrEmpty(cOldWhere) || old_row == null || item.GetValue(row).toString() != item.GetValue(old_row).toString())) {
                    // An empty SaveTable applies to any table; otherwise TableName must contain
                    // it, e.g. "ITEM" matches "@YEAR.ITEM_DET".
                    if (((IsSaveAttribute)attr).SaveTable == string.Empty || TableName.Contains(((IsSaveAttribute)attr).SaveTable)) {
                        // The type code tells toSql how to format the value: C for string or char,
                        // DT for DateTime, T for TimeSpan, B for bool, and N for everything else.
                        string db = "N";
                        if (item.PropertyType.Equals(typeof(string)) || item.PropertyType.Equals(typeof(char))) {
                            db = "C";
                        }
                        else if (item.PropertyType.Equals(typeof(DateTime)) || item.PropertyType.Equals(typeof(DateTime?))) {
                            db = "DT";
                        }
                        else if (item.PropertyType.Equals(typeof(TimeSpan)) || item.PropertyType.Equals(typeof(TimeSpan?))) {
                            db = "T";
                        }
                        else if (item.PropertyType.Equals(typeof(bool)) || item.PropertyType.Equals(typeof(bool?))) {
                            db = "B";
                        }
                        string cValue = item.GetValue(row).toSql(db, true);

                        // An INSERT leaves out columns whose formatted value is the text null, so
                        // those columns take the table's defaults.
                        if (Status == AEDVStatus.Add || (Status == AEDVStatus.Edit && string.IsNullOrEmpty(cOldWhere))) {
                            if (cValue != "null") {
                                cFld += "[" + item.Name + "],";
                                cVal += cValue + ",";
                            }
                        }
                        else {
                            cFld += item.Name + " = " + cValue + ", ";
                        }
                    }
                }
            }
            else if (Status == AEDVStatus.Delete & !string.IsNullOrEmpty(cOldWhere)) {
                cSql = $"DELETE FROM {TableName} WHERE {cOldWhere};";
                return cSql;
            }
        }

        // Removes the trailing comma and spaces left by the last pair.
        cFld = cFld.Trim(' ', ',');
        cVal = cVal.Trim(' ', ',');

        // No columns means no statement, so an Edit in which nothing changed returns an empty
        // string.
        if (!string.IsNullOrEmpty(cFld)) {
            if (Status == AEDVStatus.Add || (Status == AEDVStatus.Edit && string.IsNullOrEmpty(cOldWhere))) {
                cSql = $"INSERT INTO {TableName} ({cFld}) VALUES({cVal});";
            }
            else if (Status == AEDVStatus.Edit) {
                if (cFld.Trim().Length > 1 && cOldWhere.Length > 1) {
                    cSql = $"UPDATE {TableName} SET {cFld} WHERE {cOldWhere};";
                }
                else if (cOldWhere.Length < 1) {
                    cSql = "@Error Where Condition Not Found!";
                }//else cFld is similar in edited, so ignore
            }
        }

        return cSql;
    }

    /// <summary>
    /// An empty name returns every setting row; otherwise the name is quoted by toSql and matched
    /// exactly.
    /// </summary>
    public Task<List<Model.M_XL_SETTING>> GetXL_Settings(string XL_SETTING_NAME)
    {
        string cSql = "SELECT * FROM @YEAR.[M_XL_SETTING] ";
        if (XL_SETTING_NAME.isEmpty() == false) {
            cSql += " WHERE XL_SETTING_NAME = " + XL_SETTING_NAME.toSql("C", true);
        }
        return _db.LoadDataAsync<Model.M_XL_SETTING>(cSql, null, CommandType.Text, yearDB, companyDB);
    }

    /// <summary>
    /// XL_SET_ID is an int, so it is placed into the text directly.
    /// </summary>
    public Task<List<Model.M_XL_SETTING_DET>> GetXL_SettingDet(int XL_SET_ID)
    {
        string cSql = $"SELECT * FROM @YEAR.[M_XL_SETTING_DET] WHERE XL_SET_ID = {XL_SET_ID};";
        return _db.LoadDataAsync<Model.M_XL_SETTING_DET>(cSql, null, CommandType.Text, yearDB, companyDB);
    }
}
