/*
 * Builds SqlSugar connection settings for the label database and the task database from static
 * fields. Those fields must be filled before either method is called, and each flag chooses Oracle
 * instead of SQL Server.
 */
using SqlSugar;

namespace CalvaRia.Del
{
    /// <summary>标签数据库与任务数据库的连接配置</summary>
    public static class CreateConnection
    {
        public static bool TaskSqlIsOracle, LempSqlIsOracle;
        public static string TaskSqlStr, LempSqlStr;

        /// <summary>标签数据库</summary>
        public static ConnectionConfig CreateSqlServerConfig()
        {
            // IsAutoCloseConnection makes SqlSugar close the connection after each operation, so
            // callers do not dispose it themselves.
            return new ConnectionConfig { ConnectionString = LempSqlStr, DbType = LempSqlIsOracle ? DbType.Oracle : DbType.SqlServer, IsAutoCloseConnection = true };
        }

        /// <summary>任务数据库</summary>
        public static ConnectionConfig CreateFromConfig()
        {
            return new ConnectionConfig { ConnectionString = TaskSqlStr, DbType = TaskSqlIsOracle ? DbType.Oracle : DbType.SqlServer, IsAutoCloseConnection = true };
        }
    }
}
