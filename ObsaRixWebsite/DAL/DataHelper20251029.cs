/*
 * Wraps Microsoft.Data.Sqlite for the BLL classes. ExecuteNonQuery, ExecuteScalar and Query each
 * open a connection through Open and build the command with CreateCommand. Each disposes both
 * before returning, so no connection outlives a call. Query maps result columns onto properties of
 * T by name; int properties get numbers and every other property gets a string. AddColumn and
 * OpenWAL change the schema and the journal mode of the same file.
 */
using Microsoft.Data.Sqlite;

namespace ObsaRixWebsite.DAL
{
    /// <summary>
    /// SQLite 数据库帮助类：每次调用打开一个新连接（定时器与界面线程共用）。
    /// SQL 中的参数依次写作 @p0、@p1 ……，值按顺序传入 args。
    /// </summary>
    public class DataHelper20251029
    {
        private readonly string mConnectionString;

        public DataHelper20251029(string dbPath)
        {
            // With pooling off, disposing a connection closes it outright instead of keeping it
            // for reuse.
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = dbPath, Pooling = false }.ToString();
        }

        /// <summary>
        /// 打开一个新连接
        /// </summary>
        public SqliteConnection Open()
        {
            // The returned connection is already open, and the caller owns it and must dispose it.
            var conn = new SqliteConnection(mConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 创建带参数的命令
        /// </summary>
        public static SqliteCommand CreateCommand(SqliteConnection conn, string sql, object?[] args)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                // Names come from position, so args[2] binds @p2. A null arg is bound as
                // DBNull.Value and stored as SQL NULL.
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 执行一条或多条语句，返回受影响的行数
        /// </summary>
        public int ExecuteNonQuery(string sql, params object?[] args)
        {
            using var conn = Open();
            using var cmd = CreateCommand(conn, sql, args);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 返回第一行第一列
        /// </summary>
        public object? ExecuteScalar(string sql, params object?[] args)
        {
            using var conn = Open();
            using var cmd = CreateCommand(conn, sql, args);
            var value = cmd.ExecuteScalar();
            // DBNull becomes null, so callers can apply ?? for a default, as GetId does with 0.
            return value == DBNull.Value ? null : value;
        }

        /// <summary>
        /// 查询并按列名填充到模型属性（NULL 读作空字符串）
        /// </summary>
        public List<T> Query<T>(string sql, params object?[] args) where T : new()
        {
            var list = new List<T>();
            using var conn = Open();
            using var cmd = CreateCommand(conn, sql, args);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var model = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // GetProperty matches the column name exactly and case-sensitively. Columns
                    // without a matching writable property are skipped.
                    var prop = typeof(T).GetProperty(reader.GetName(i));
                    if (prop == null || !prop.CanWrite)
                    {
                        continue;
                    }
                    var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    // An int property gets 0 for NULL and Convert.ToInt32 otherwise, so SQLite
                    // integers read as long fit. Every other property gets a string, with NULL as
                    // "". Example: a NULL fl_name becomes "".
                    if (prop.PropertyType == typeof(int))
                    {
                        prop.SetValue(model, value == null ? 0 : Convert.ToInt32(value));
                    }
                    else
                    {
                        prop.SetValue(model, Convert.ToString(value) ?? "");
                    }
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 表中没有该字段时才添加，返回可打印的执行结果
        /// </summary>
        public string AddColumn(string table, string column, string sqlType, string defaultValue)
        {
            using var conn = Open();
            var columns = new List<string>();
            using (var cmd = CreateCommand(conn, "PRAGMA table_info(" + table + ")", Array.Empty<object?>()))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(1));
                }
            }
            if (columns.Count == 0)
            {
                return "表 " + table + " 不存在，未添加字段 " + column;
            }
            // The comparison ignores case, as SQLite does for column names.
            if (columns.Any(a => string.Equals(a, column, StringComparison.OrdinalIgnoreCase)))
            {
                return "表 " + table + " 已有字段 " + column;
            }
            string sql = "ALTER TABLE " + table + " ADD COLUMN " + column + " " + sqlType.Trim();
            // defaultValue goes into the SQL text as is, so a text default must carry its own
            // quotes, for example "'0'".
            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                sql += " DEFAULT " + defaultValue;
            }
            using (var cmd = CreateCommand(conn, sql, Array.Empty<object?>()))
            {
                cmd.ExecuteNonQuery();
            }
            return "表 " + table + " 已添加字段 " + column;
        }

        /// <summary>
        /// 开启 WAL 日志模式
        /// </summary>
        public void OpenWAL()
        {
            // SQLite records WAL mode in the database file, so it stays on for the later per-call
            // connections.
            ExecuteNonQuery("PRAGMA journal_mode=WAL;");
        }
    }
}
