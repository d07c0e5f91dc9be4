namespace WMS
{
    /// <summary>Values the host program sets for the libraries.</summary>
    public static class PubVar
    {
        /// <summary>Connection string of the WMS database (MySqlConnector syntax); set by the host.</summary>
        public static string sqlstr;
    }
}
