/*
 * Builds fresh temp databases for the other test classes and checks that every schema piece from
 * SystemData runs on an empty database. The run must create the expected tables and seed
 * PermissionList with two rows.
 */
using ObsaRix.Data;
using ObsaRixWebsite.DAL;
using Xunit;

namespace ObsaRix.Tests;

public class SystemDataTests
{
    /// <summary>
    /// 建一个空库并执行全部建表语句（与 SetupDatabase 一样逐条执行，跳过只有空白的片段）
    /// </summary>
    internal static DataHelper20251029 NewDatabase()
    {
        // A GUID in the file name gives each caller its own database, so tests never share rows.
        var db = new DataHelper20251029(Path.Combine(Path.GetTempPath(), "obsarix_" + Guid.NewGuid().ToString("N") + ".db"));
        foreach (var sql in SystemData.GetCreateTableSql().Where(p => !string.IsNullOrWhiteSpace(p)))
        {
            db.ExecuteNonQuery(sql);
        }
        return db;
    }

    [Fact]
    public void Every_schema_piece_runs_on_an_empty_database()
    {
        var db = NewDatabase();
        var tables = db.Query<TableName>("select name from sqlite_master where type='table'").Select(t => t.name).ToList();
        foreach (var table in new[] { "FloderList", "File", "PermissionList", "SystemInfo", "UserInfo", "Jobs", "WebsiteCategories", "WebsiteLinks", "Scripts", "VoiceScripts", "SysGuard", "VisitorSession", "SecurityAuditLog" })
        {
            Assert.Contains(table, tables);
        }
        Assert.Equal(2L, db.ExecuteScalar("select count(*) from PermissionList"));
    }

    /// <summary>
    /// Row type for the sqlite_master query, with its property named after the selected column.
    /// </summary>
    public class TableName
    {
        public string name { get; set; } = "";
    }
}
