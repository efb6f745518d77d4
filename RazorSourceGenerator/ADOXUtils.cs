using System;
using System.Data;

namespace RazorSourceGeneratorADOX
{
    /// <summary>
    /// Reads Jet (Access) column descriptions through ADOX, a Windows COM library that is bound
    /// late through its ProgID, so it works only where ADOX and the Jet provider are installed.
    /// </summary>
    public class ADOXUtils
    {
        /// <summary>
        /// Returns one row per column of tableName, with COLUMN_NAME and COMMENTS (its Description).
        /// </summary>
        public static DataTable GetColumnsDescription(string connectionString, string tableName)
        {
            var dt = new DataTable();
            dt.Columns.Add("COLUMN_NAME", typeof(string));
            dt.Columns.Add("COMMENTS", typeof(string));

            dynamic catalog = Activator.CreateInstance(Type.GetTypeFromProgID("ADOX.Catalog", true));
            catalog.ActiveConnection = connectionString;
            foreach (dynamic column in catalog.Tables[tableName].Columns)
            {
                dt.Rows.Add(column.Name, column.Properties["Description"].Value as string);
            }
            return dt;
        }
    }
}
