/*
 * Declares the data-access and browser-storage contracts used by the controls. ISqlDB covers
 * queries with a parameters object and command type, scalar and typed list reads, updates built
 * from a row and its old copy under an AEDVStatus, a batched SQL sequence, ID and number lookups,
 * server time, object copying and spreadsheet settings. IValbemexWebJS sets and reads string
 * values by key.
 */
using Microsoft.JSInterop;
using peldeTec.Controls;
using peldeTec.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;


namespace peldeTec
{
    public interface ISqlDB
    {
        string MainDB { get; set; }
        string YearDB { get; set; }
        string DBServer { get; }

        Task SetJS(IJSRuntime js);
        IEnumerable<object> Query(string sql, object parameters = null, CommandType cmdType = CommandType.Text);

        T ExecScaler<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text);
        Task<T> ExecScalerAsync<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text);
        Task<List<T>> GetDataAsync<T>(string sql, object parameters = null, CommandType cmdType = CommandType.Text);
        Task<List<object>> GetDataMultiAsync<T1, T2>(string sql, object parameters = null, CommandType cmdType = CommandType.Text);

        Task UpdateSqlAsync(string sql, object parameters = null, CommandType cmdType = CommandType.Text);
        /// <summary>
        /// Takes the row and its previous state, with single-row and list overloads that share one
        /// signature pattern.
        /// </summary>
        Task UpdateAutoAsync<T>(string TableName, AEDVStatus Status, T row, T old_row);
        Task UpdateAutoAsync<T>(string TableName, AEDVStatus Status, List<T> row, List<T> old_row);

        string GetUpdateSql<T>(string TableName, AEDVStatus Status, T row, T old_row);
        string GetUpdateSql<T>(string TableName, AEDVStatus Status, List<T> row, List<T> old_row);
        // Insert Sql Struct
        void Beging();
        void AddSql(string cSql);
        Task<string> End();
        Task<string> End(bool Reverse);

        /// <summary>
        /// TotRequired defaults to 1 and FieldName to "ID".
        /// </summary>
        Task<int> GetNewIDAsync(string TableName, string FieldName = "ID", int TotRequired = 1);
        Task<int> GetMaxNoAsync(string TableName, string FieldName, string Where = "");
        Task<DateTime> GetServerDateTime();

        bool CopyClassValue<T>(T bindObj, T sourceObj);
        T CopyClass<T>(T obj);
        List<T> CopyClass<T>(List<T> obj);

        Task<List<M_XL_SETTING>> GetXL_Settings(string XL_SETTING_NAME);
        Task<List<M_XL_SETTING_DET>> GetXL_SettingDet(int XL_SET_ID);

    }
    public interface IValbemexWebJS
    {
        void SetValue(string key, string value);
        Task<string> GetValue(string key, string defaultValue = "");
    }
}
