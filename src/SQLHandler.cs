/*
 * Stores title/value text pairs in one table named by Settings: Initialize creates the table if it
 * is absent, SetSystemData upserts a row, and GetSystemData reads a value back or falls back to a
 * default.
 */
using Zenject;

/// <summary>
/// 系统数据表：按标题保存和读取系统数据（如广告地区代码）
/// </summary>
public class SQLHandler : IInitializable
{
    [System.Serializable]
    public class Settings
    {
        public string SystemTableName;
    }

    /// <summary>
    /// 系统数据的标题
    /// </summary>
    [System.Serializable]
    public class SystemSQLTitles
    {
        public string ADLocationCodeTitle;
    }

    private readonly SQLExecuteHandler executeHandler;
    private readonly Settings settings;

    public SystemSQLTitles SystemTitles { get; private set; }

    public SQLHandler(SQLExecuteHandler executeHandler, Settings settings, SystemSQLTitles systemTitles)
    {
        this.executeHandler = executeHandler;
        this.settings = settings;
        SystemTitles = systemTitles;
    }

    /// <summary>
    /// Quoted as an SQL identifier with inner quotes doubled, so my"t becomes "my""t"; a table name
    /// cannot be passed as a parameter.
    /// </summary>
    private string SystemTable => "\"" + settings.SystemTableName.Replace("\"", "\"\"") + "\"";

    public void Initialize()
    {
        executeHandler.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + SystemTable + " (Title TEXT PRIMARY KEY, Value TEXT)");
    }

    public string GetSystemData(string title, string defaultValue)
    {
        var value = executeHandler.ExecuteScalar("SELECT Value FROM " + SystemTable + " WHERE Title = @p0", title);
        // No row gives null and a NULL Value gives DBNull; neither is a string, so both return
        // defaultValue.
        return value is string text ? text : defaultValue;
    }

    public void SetSystemData(string title, string value)
    {
        // Title is the primary key, so a second set for the same title replaces the earlier row.
        executeHandler.ExecuteNonQuery("INSERT OR REPLACE INTO " + SystemTable + " (Title, Value) VALUES (@p0, @p1)", title, value);
    }
}
