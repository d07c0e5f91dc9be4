/*
 * Saves a DataTable and its schema as an XML file in a Data folder beside the executable. Any
 * failure goes to LogHelper, so callers never see an exception.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace WMS.Class
{
    public static class DataAndFile
    {
        /// <summary>Writes the table with its schema to Data/&lt;name&gt;.xml next to the program; never throws.</summary>
        public static void DataSetToFile(DataTable dt, string name)
        {
            try
            {
                string dir = Path.Combine(Application.StartupPath, "Data");
                Directory.CreateDirectory(dir);
                // Each character that is not allowed in a file name becomes '_', so a name such as
                // a/b gives a_b.xml.
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                // WriteXml needs a table name. An unnamed table is renamed Table, and the rename
                // changes the caller's table.
                if (string.IsNullOrEmpty(dt.TableName))
                    dt.TableName = "Table";
                // Backslash is a legal file-name character on some systems, so it is replaced here
                // as well.
                dt.WriteXml(Path.Combine(dir, name.Replace('\\', '_') + ".xml"), XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorMsg("DataSetToFile", ex);
            }
        }
    }
}
