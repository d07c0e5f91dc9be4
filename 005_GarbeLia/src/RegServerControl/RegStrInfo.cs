/*
 * Defines the registration message and its module rows. RegStrInfo carries the machine id, the
 * module list and the server's reply fields, and GetDataInfo loads the module list from a MySQL
 * table. ClassCkReg recomputes Out_days on these rows, and FrmReg copies the whole object with
 * TransClass before changing it.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace RegServerControl
{
    /// <summary>
    /// 系统注册信息 (licence file content and the message to the central registration server)
    /// </summary>
    public class RegStrInfo
    {
        public string In_mid { get; set; }
        public List<DataInfo> DtRegInfo { get; set; }
        public string IP { get; set; }
        public string In_dwmch { get; set; }
        public string In_serverDate { get; set; }
        public string RetType { get; set; }
        public string Out_Msg { get; set; }
        public string RegType { get; set; }
        public int Interval { get; set; }

        /// <summary>
        /// 读取数据库中的模块列表 (table DataInfo)
        /// </summary>
        public static List<DataInfo> GetDataInfo(string connectionString)
        {
            List<DataInfo> list = new List<DataInfo>();
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM DataInfo", conn))
            {
                // The using blocks dispose the reader first, then the command and the connection.
                conn.Open();
                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Each of the eight columns must exist, or the lookup by name throws. Text
                        // columns are read with "as string", so DBNull gives null instead of
                        // throwing. Convert runs only after a DBNull check, so a NULL flag becomes
                        // false and NULL days become 0, while any nonzero flag number becomes
                        // true.
                        list.Add(new DataInfo
                        {
                            Mkbh = dr["Mkbh"] as string,
                            Mkmch = dr["Mkmch"] as string,
                            Remark = dr["Remark"] as string,
                            State = dr["State"] as string,
                            Out_regDate = dr["Out_regDate"] as string,
                            Out_endDate = dr["Out_endDate"] as string,
                            Out_isRegForever = dr["Out_isRegForever"] != DBNull.Value && Convert.ToBoolean(dr["Out_isRegForever"]),
                            Out_days = dr["Out_days"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Out_days"])
                        });
                    }
                }
            }
            return list;
        }
    }

    /// <summary>
    /// 模块注册信息
    /// </summary>
    public class DataInfo
    {
        public string Remark { get; set; }
        public string Mkbh { get; set; }
        public string Mkmch { get; set; }
        public string State { get; set; }
        public string Out_regDate { get; set; }
        public string Out_endDate { get; set; }
        public bool Out_isRegForever { get; set; }
        /// <summary>
        /// For permanent modules this keeps the value loaded here, because ClassCkReg recomputes it
        /// only for the other rows.
        /// </summary>
        public int Out_days { get; set; }
    }

    /// <summary>
    /// 模块使用新key(true)或旧key(false)
    /// </summary>
    public class NewOrOld
    {
        public string Mkbh { get; set; }
        public bool NewOld { get; set; }
    }
}
