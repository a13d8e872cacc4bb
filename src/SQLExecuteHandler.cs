/*
 * No connection is kept between calls: each execute opens one, builds the command, runs it, and
 * disposes the connection at the end of its using block.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// 执行SQL语句。数据库文件放在 persistentDataPath 下，语句中的值以参数 @p0, @p1 … 传入。
/// </summary>
public class SQLExecuteHandler
{
    [System.Serializable]
    public class Settings
    {
        public string DatabaseFileName;
    }

    private readonly string connectionString;

    public SQLExecuteHandler(Settings settings)
    {
        // Created first because SQLite creates the database file but not missing parent
        // directories.
        Directory.CreateDirectory(Application.persistentDataPath);
        connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(Application.persistentDataPath, settings.DatabaseFileName)
        }.ToString();
    }

    public int ExecuteNonQuery(string sql, params object[] values)
    {
        using (var connection = Open())
        {
            return CreateCommand(connection, sql, values).ExecuteNonQuery();
        }
    }

    public object ExecuteScalar(string sql, params object[] values)
    {
        using (var connection = Open())
        {
            return CreateCommand(connection, sql, values).ExecuteScalar();
        }
    }

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(connectionString);
        connection.Open();
        return connection;
    }

    private SqliteCommand CreateCommand(SqliteConnection connection, string sql, object[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
            // Value i becomes @pi, so ("a", null) binds @p0 = 'a' and @p1 = NULL; null is replaced
            // with DBNull because Microsoft.Data.Sqlite rejects a parameter whose value is null.
            command.Parameters.AddWithValue("@p" + i, values[i] ?? System.DBNull.Value);
        }
        return command;
    }
}
