/*
 * Holds one database connection's settings and turns them into a connection string: the Oracle
 * form when LinkType is "Oracle", and the SQL Server form otherwise.
 */
namespace DataBaseConnectionString
{
    /// <summary>数据库连接设置（TaskLink 文件中的一项）</summary>
    public class LinkModel
    {
        public string LinkDataBase { get; set; }
        public string LinkIp { get; set; }
        public string LinkPassword { get; set; }
        public string LinkPort { get; set; }
        public string LinkType { get; set; }
        public string LinkUser { get; set; }

        public static string GetLinkStr(LinkModel m)
        {
            // The match is exact and case-sensitive, so "oracle" or an empty type falls through to
            // the SQL Server form.
            if (m.LinkType == "Oracle")
                return $"Data Source={m.LinkIp}:{m.LinkPort}/{m.LinkDataBase};User ID={m.LinkUser};Password={m.LinkPassword}";
            return $"Data Source={m.LinkIp},{m.LinkPort};Initial Catalog={m.LinkDataBase};User ID={m.LinkUser};Password={m.LinkPassword}";
        }
    }
}
