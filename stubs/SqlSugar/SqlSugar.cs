// Replacement for the SqlSugar ORM (not served by a registry): only the members CalvaRia calls,
// running on MariaDB through MySqlConnector whatever the DbType. Accepts the SQL Server form
// "Data Source=host,port;Initial Catalog=db;User ID=u;Password=p" and the Oracle form
// "Data Source=host:port/db;User ID=u;Password=p". Table = class name (or [SugarTable]), columns =
// public simple properties of the static type T (inherited ones included).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MySqlConnector;

namespace SqlSugar
{
    public enum DbType { MySql, SqlServer, Sqlite, Oracle, PostgreSQL }
    public enum JoinType { Inner, Left, Right }
    public enum OrderByType { Asc, Desc }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        /// <summary>
        /// This stub never reads it: each command outside UseTran opens and disposes its own
        /// connection. SqlSugar instead keeps the connection open when this is false.
        /// </summary>
        public bool IsAutoCloseConnection { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName) { TableName = tableName; }
        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        public string ColumnName { get; set; }
    }

    public class DbResult<T>
    {
        public bool IsSuccess { get; set; }
        public Exception ErrorException { get; set; }
        public T Data { get; set; }
    }

    public class SqlSugarClient
    {
        internal readonly string ConnStr;
        internal MySqlConnection TranConn;
        internal MySqlTransaction Tran;

        public SqlSugarClient(ConnectionConfig config)
        {
            ConnStr = ToMySql(config.ConnectionString);
            Ado = new AdoProvider(this);
        }

        public AdoProvider Ado { get; }

        public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(new Query { Db = this, From = Meta.Table(typeof(T)) + " t0" });

        public ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, object[]>> joinExpression) where T : class, new()
        {
            var items = ((NewArrayExpression)joinExpression.Body).Expressions;
            var join = (JoinType)Expression.Lambda(items[0]).Compile().DynamicInvoke();
            var q = new Query { Db = this };
            string on = q.Sql(items[1], joinExpression.Parameters);
            q.From = $"{Meta.Table(typeof(T))} t0 {join.ToString().ToUpper()} JOIN {Meta.Table(typeof(T2))} t1 ON {on}";
            return new SugarQueryable<T, T2>(q);
        }

        public IExecutable Insertable<T>(T item) where T : class, new() => Insertable(new List<T> { item });
        public IExecutable Insertable<T>(List<T> items) where T : class, new() => new Command<T>(this, items, 'I');
        public IExecutable Updateable<T>(T item) where T : class, new() => Updateable(new List<T> { item });
        public IExecutable Updateable<T>(List<T> items) where T : class, new() => new Command<T>(this, items, 'U');
        public IExecutable Deleteable<T>(T item) where T : class, new() => Deleteable(new List<T> { item });
        public IExecutable Deleteable<T>(List<T> items) where T : class, new() => new Command<T>(this, items, 'D');

        /// <summary>Runs the command on the open transaction, or on its own connection.</summary>
        internal R Run<R>(string sql, List<MySqlParameter> ps, Func<MySqlCommand, R> f)
        {
            MySqlConnection conn = TranConn ?? new MySqlConnection(ConnStr);
            try
            {
                if (TranConn == null) conn.Open();
                using (var cmd = new MySqlCommand(sql, conn, Tran))
                {
                    cmd.Parameters.AddRange(ps.ToArray());
                    return f(cmd);
                }
            }
            finally
            {
                if (TranConn == null) conn.Dispose();
            }
        }

        static string ToMySql(string s)
        {
            var kv = s.Split(';').Where(p => p.Contains("=")).ToDictionary(p => p.Substring(0, p.IndexOf('=')).Trim().ToLower(), p => p.Substring(p.IndexOf('=') + 1).Trim());
            string src = kv["data source"], db = kv.ContainsKey("initial catalog") ? kv["initial catalog"] : null, port = "3306";
            if (src.Contains("/")) { db = src.Substring(src.IndexOf('/') + 1); src = src.Substring(0, src.IndexOf('/')); }
            int i = src.IndexOfAny(new[] { ',', ':' });
            if (i > 0) { port = src.Substring(i + 1); src = src.Substring(0, i); }
            return new MySqlConnectionStringBuilder { Server = src, Port = uint.Parse(port), Database = db, UserID = kv["user id"], Password = kv["password"], CharacterSet = "utf8mb4" }.ConnectionString;
        }
    }

    public class AdoProvider
    {
        readonly SqlSugarClient db;
        internal AdoProvider(SqlSugarClient db) { this.db = db; }

        /// <summary>Runs the action's commands in one transaction; rolls back and reports failure instead of throwing.</summary>
        public DbResult<bool> UseTran(Action action)
        {
            var result = new DbResult<bool>();
            using (var conn = new MySqlConnection(db.ConnStr))
            {
                try
                {
                    conn.Open();
                    db.TranConn = conn;
                    db.Tran = conn.BeginTransaction();
                    action();
                    db.Tran.Commit();
                    result.IsSuccess = result.Data = true;
                }
                catch (Exception ex)
                {
                    try { db.Tran?.Rollback(); } catch { }
                    result.ErrorException = ex;
                }
                finally
                {
                    db.TranConn = null;
                    db.Tran = null;
                }
            }
            return result;
        }
    }

    public interface IExecutable { int ExecuteCommand(); }

    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        List<T> ToList();
    }

    public interface ISugarQueryable<T, T2>
    {
        ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression) where TResult : class, new();
    }

    static class Meta
    {
        public static string Table(Type t) => "`" + (((SugarTable)t.GetCustomAttribute(typeof(SugarTable), false))?.TableName ?? t.Name) + "`";

        public static string Col(PropertyInfo p) => "`" + (p.GetCustomAttribute<SugarColumn>()?.ColumnName ?? p.Name) + "`";

        public static IEnumerable<PropertyInfo> Cols(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<SugarColumn>()?.IsIgnore != true && IsSimple(p.PropertyType));

        static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }
    }

    /// <summary>FROM, WHERE, ORDER BY and parameters of one query.</summary>
    class Query
    {
        internal SqlSugarClient Db;
        internal string From, Alias = "t0", Order;
        internal readonly List<string> Wheres = new List<string>();
        internal readonly List<MySqlParameter> Ps = new List<MySqlParameter>();

        /// <summary>Translates the expression shapes the callers use into SQL with parameters.</summary>
        internal string Sql(Expression e, IList<ParameterExpression> pars)
        {
            while (e.NodeType == ExpressionType.Convert) e = ((UnaryExpression)e).Operand;
            if (e is MemberExpression m && m.Expression is ParameterExpression pe)
                return "t" + pars.IndexOf(pe) + ".`" + m.Member.Name + "`";
            if (e is BinaryExpression b)
            {
                string op;
                switch (b.NodeType)
                {
                    case ExpressionType.AndAlso: op = "AND"; break;
                    case ExpressionType.OrElse: op = "OR"; break;
                    case ExpressionType.Equal: op = IsNull(b.Right) ? "IS" : "="; break;
                    case ExpressionType.NotEqual: op = IsNull(b.Right) ? "IS NOT" : "<>"; break;
                    case ExpressionType.LessThan: op = "<"; break;
                    case ExpressionType.LessThanOrEqual: op = "<="; break;
                    case ExpressionType.GreaterThan: op = ">"; break;
                    case ExpressionType.GreaterThanOrEqual: op = ">="; break;
                    // Any other node type throws NotSupportedException. SqlSugar translates
                    // arithmetic, Contains and many more forms.
                    default: throw new NotSupportedException(b.NodeType.ToString());
                }
                return $"({Sql(b.Left, pars)} {op} {Sql(b.Right, pars)})";
            }
            if (e.NodeType == ExpressionType.Not)
                return $"NOT ({Sql(((UnaryExpression)e).Operand, pars)})";
            // StartsWith is the only method call translated here. SqlSugar also handles Contains,
            // EndsWith and others.
            if (e is MethodCallExpression c && c.Method.Name == "StartsWith" && c.Object != null)
                return $"{Sql(c.Object, pars)} LIKE CONCAT({Sql(c.Arguments[0], pars)}, '%')";
            object value = Expression.Lambda(e).Compile().DynamicInvoke();
            if (value == null) return "NULL";
            string name = "@p" + Ps.Count;
            Ps.Add(new MySqlParameter(name, value is Enum ? Convert.ToInt32(value) : value));
            return name;
        }

        static bool IsNull(Expression e) => e is ConstantExpression k && k.Value == null;
    }

    class SugarQueryable<T> : ISugarQueryable<T> where T : class, new()
    {
        readonly Query q;
        internal SugarQueryable(Query q) { this.q = q; }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            q.Wheres.Add(q.Sql(expression.Body, expression.Parameters));
            return this;
        }

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            // Each call replaces the earlier ordering. SqlSugar adds the new key after the earlier
            // ones.
            q.Order = q.Sql(expression.Body, expression.Parameters) + (type == OrderByType.Desc ? " DESC" : "");
            return this;
        }

        public List<T> ToList()
        {
            var cols = Meta.Cols(typeof(T)).ToList();
            var sql = new StringBuilder("SELECT ").Append(string.Join(",", cols.Select(c => q.Alias + "." + Meta.Col(c)))).Append(" FROM ").Append(q.From);
            if (q.Wheres.Count > 0) sql.Append(" WHERE ").Append(string.Join(" AND ", q.Wheres));
            if (q.Order != null) sql.Append(" ORDER BY ").Append(q.Order);
            return q.Db.Run(sql.ToString(), q.Ps, cmd =>
            {
                var list = new List<T>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (r.IsDBNull(i)) continue;
                            Type t = Nullable.GetUnderlyingType(cols[i].PropertyType) ?? cols[i].PropertyType;
                            object v = r.GetValue(i);
                            cols[i].SetValue(item, t.IsEnum ? Enum.ToObject(t, Convert.ToInt32(v)) : Convert.ChangeType(v, t));
                        }
                        list.Add(item);
                    }
                return list;
            });
        }
    }

    class SugarQueryable<T, T2> : ISugarQueryable<T, T2>
    {
        readonly Query q;
        internal SugarQueryable(Query q) { this.q = q; }

        public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression)
        {
            q.Wheres.Add(q.Sql(expression.Body, expression.Parameters));
            return this;
        }

        /// <summary>Selects the columns of one of the joined tables: (a, b) =&gt; a.</summary>
        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression) where TResult : class, new()
        {
            // Only a lambda that returns one of its parameters works. Any other body, such as new
            // { ... }, fails this cast. SqlSugar maps such projections.
            q.Alias = "t" + expression.Parameters.IndexOf((ParameterExpression)expression.Body);
            return new SugarQueryable<TResult>(q);
        }
    }

    /// <summary>INSERT / UPDATE / DELETE by primary key of every item, columns of the static type T.</summary>
    class Command<T> : IExecutable
    {
        readonly SqlSugarClient db;
        readonly List<T> items;
        readonly char kind;
        internal Command(SqlSugarClient db, List<T> items, char kind) { this.db = db; this.items = items; this.kind = kind; }

        public int ExecuteCommand()
        {
            var cols = Meta.Cols(typeof(T)).ToList();
            var keys = cols.Where(c => c.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true).ToList();
            // On insert, a key column is written unless it is marked IsIdentity. An IsIdentity
            // column that is not a key is still written, whereas SqlSugar leaves every identity
            // column out.
            var data = cols.Where(c => !keys.Contains(c) || kind == 'I' && c.GetCustomAttribute<SugarColumn>().IsIdentity == false).ToList();
            string table = Meta.Table(typeof(T)), where = string.Join(" AND ", keys.Select(k => Meta.Col(k) + "=@" + k.Name));
            if (kind != 'I' && keys.Count == 0) throw new InvalidOperationException(table + " has no primary key");
            string sql = kind == 'I' ? $"INSERT INTO {table} ({string.Join(",", data.Select(Meta.Col))}) VALUES ({string.Join(",", data.Select(c => "@" + c.Name))})"
                : kind == 'U' ? $"UPDATE {table} SET {string.Join(",", data.Select(c => Meta.Col(c) + "=@" + c.Name))} WHERE {where}"
                : $"DELETE FROM {table} WHERE {where}";
            int n = 0;
            foreach (T item in items)
                n += db.Run(sql, cols.Select(c => new MySqlParameter("@" + c.Name, c.GetValue(item) ?? DBNull.Value)).ToList(), cmd => cmd.ExecuteNonQuery());
            return n;
        }
    }
}
