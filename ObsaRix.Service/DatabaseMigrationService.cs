/*
 * Copies data once from an older SQLite file beside the new database into it, then writes a marker
 * file so later runs skip the copy. The old file is attached to the new connection as schema old.
 * Only tables and columns present in both databases are copied, so extra tables or columns on
 * either side cause no error. The old SystemInfo version, when it parses, is returned in place of
 * the caller's version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 旧数据库（Website\MyHome.db）迁移到 ObsaRix.db
    /// </summary>
    public static class DatabaseMigrationService
    {
        /// <summary>
        /// 有旧库且未迁移过（没有 MyHomeBackupCompelete.txt）时，把旧库各表的数据（两库共有的表与字段）复制到新库，
        /// 写入完成标记并返回旧库的版本号；否则原样返回 fromVersion
        /// </summary>
        /// <param name="dataHelper">新库</param>
        /// <param name="fromVersion">当前版本号</param>
        /// <param name="progress">进度（0-100）与说明</param>
        public static Task<double> MigrateDataAsync(DataHelper20251029 dataHelper, double fromVersion, Action<double, string> progress)
        {
            return Task.Run(() =>
            {
                using var conn = dataHelper.Open();
                // The old file and the marker both sit in the folder of the connection's data
                // source, which is made absolute first.
                string webSitePath = Path.GetDirectoryName(Path.GetFullPath(conn.DataSource))!;
                string oldDbPath = Path.Combine(webSitePath, "MyHome.db");
                string markerPath = Path.Combine(webSitePath, "MyHomeBackupCompelete.txt");
                // Returning fromVersion unchanged means nothing ran: there is no old file, or the
                // marker shows the migration already finished.
                if (!File.Exists(oldDbPath) || File.Exists(markerPath))
                {
                    return fromVersion;
                }
                using (var attach = DataHelper20251029.CreateCommand(conn, "ATTACH DATABASE @p0 AS old", new object?[] { oldDbPath }))
                {
                    attach.ExecuteNonQuery();
                }
                // Internal sqlite_ tables are skipped, and tables missing from the new database
                // are left out.
                var tables = Query(conn, "select name from old.sqlite_master where type='table' and name not like 'sqlite_%' and name in (select name from main.sqlite_master where type='table')");
                for (int i = 0; i < tables.Count; i++)
                {
                    string table = tables[i];
                    // Progress is reported before each table, so four tables report 0, 25, 50 and
                    // 75, and 100 is reported only after the loop.
                    progress(i * 100.0 / tables.Count, "正在迁移数据：" + table);
                    var newColumns = Query(conn, "select name from pragma_table_info(@p0, 'main')", table);
                    // Columns stay in old-table order, quoted, and the insert and the select share
                    // this one list, so values line up by name.
                    string columns = string.Join(",", Query(conn, "select name from pragma_table_info(@p0, 'old')", table)
                        .Where(a => newColumns.Contains(a)).Select(a => "\"" + a + "\""));
                    // insert or replace overwrites new-database rows that have the same key
                    // instead of failing on the conflict.
                    using var copy = DataHelper20251029.CreateCommand(conn, $"insert or replace into main.\"{table}\" ({columns}) select {columns} from old.\"{table}\"", Array.Empty<object?>());
                    copy.ExecuteNonQuery();
                }
                var version = tables.Contains("SystemInfo") ? Query(conn, "select si_version from old.SystemInfo order by si_id limit 1").FirstOrDefault() : null;
                // The marker is written only after every table has been copied. An exception
                // earlier leaves no marker, so the whole copy runs again on the next call.
                File.WriteAllText(markerPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                progress(100, "数据迁移完成");
                LogUtils.LogInfo($"旧数据库迁移完成，共 {tables.Count} 张表，旧版本 {version}", LogType.UpdateInfo);
                // A missing SystemInfo table, an empty result or an unparseable version keeps
                // fromVersion.
                return double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out double oldVersion) ? oldVersion : fromVersion;
            });
        }

        /// <summary>
        /// 查询第一列
        /// </summary>
        private static List<string> Query(Microsoft.Data.Sqlite.SqliteConnection conn, string sql, params object?[] args)
        {
            // Every first-column value is returned as a string; null becomes an empty string.
            var list = new List<string>();
            using var cmd = DataHelper20251029.CreateCommand(conn, sql, args);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(Convert.ToString(reader.GetValue(0)) ?? "");
            }
            return list;
        }
    }
}
