/*
 * Declares plain data shapes for printable items, plus a helper that reads the column names a SQL
 * query returns. Each shape holds a shared Rec rectangle and whichever pen, brush, font, string
 * format or image that kind needs to draw. Barencode itself has no members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using SelectForms;
using System.Windows.Forms;
using System.Data;

namespace AllCanPaint.Code
{
    class Barencode
    {

    }
    class PrintModel
    {
        internal Rectangle Rec { get; set; }
    }
    class RectanglePrint : PrintModel
    {
        internal Pen Pen { get; set; }
    }
    class LineRectanglePrint : PrintModel
    {
        internal Pen Pen { get; set; }
    }
    class LabelPrint : PrintModel
    {
        internal Brush Brush { get; set; }
    }
    class LinePrint : PrintModel
    {
        internal Pen Pen { get; set; }
    }
    class TextPrint : PrintModel
    {
        internal string Title { get; set; }
        internal Brush Brush { get; set; }
        internal Font Font { get; set; }
        internal StringFormat Format { get; set; }
    }
    class PicturePrint : PrintModel
    {
        internal Image Pic { get; set; }
    }

    class TransSql
    {
        public static List<string> GetZiDuan(string sql)
        {
            try
            {
                DataTable dt = new SqlRun.SqlExec(WMS.PubVar.sqlstr).RunSqlReturnTable(sql, new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@djbh", "###") });
                return (from DataColumn d in dt.Columns
                        select d.ColumnName).ToList();
            }
            catch (Exception ex)
            {
                MessageBoxShowSpace.MessageBoxShow.ShowWarn(ex.Message);
                return new List<string>();
            }
        }
    }
}
