using System;
using System.Data;

namespace WMS.Class
{
    public static class DataRowExtension
    {
        /// <summary>The column's value, or null for an empty or missing column name or a DBNull value.</summary>
        public static object TryGet(this DataRow row, string column)
        {
            if (row == null || string.IsNullOrEmpty(column) || !row.Table.Columns.Contains(column))
                return null;
            object v = row[column];
            return v == DBNull.Value ? null : v;
        }
    }
}
