// Stand-in for the outside data-access library that SqlDB calls (written for SQL Server, which
// does not run here): the calls SqlDB makes, served by SqlDataAccess on SQLite.
using System.Data;

namespace DataAccessLib
{
    public interface ISqlDataAccess
    {
        string MainDB { get; set; }
        string YearDB { get; set; }
        string DBServer { get; }

        IEnumerable<dynamic> Query(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);
        T ExecScaler<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);
        Task<T> ExecScalerAsync<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);
        Task<List<T>> LoadDataAsync<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);
        Task<List<dynamic>> LoadDataMultiAsync<T1, T2>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);
        Task<int> UpdateDataAsync(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB);

        Task<int> GetNewIDAsync(string TableName, string FieldName, int TotRequired, string yearDB, string companyDB);
        Task<int> GetMaxNoAsync(string TableName, string FieldName, string Where, string yearDB, string companyDB);
        Task<DateTime> GetServerDateTime();

        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
