/*
 * Static helpers for a code generator: resolving relative file paths against a working directory,
 * turning underscore- or space-separated table names into PascalCase, reading and writing
 * GeneratorConfig as XML, and flattening DataTable rows into dynamic objects. The only state the
 * methods share is one serializer, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RazorSourceGenerator
{
    /// <summary>
    /// Impliment a GeneratorUtils
    /// </summary>
    public class GeneratorUtils
    {
        /// <summary>
        /// Built once and used by both LoadConfig and SaveConfig.
        /// </summary>
        private static XmlSerializer _xmlSerialzer = new XmlSerializer(typeof(GeneratorConfig));

        /// <summary>
        /// GetActualFileName
        /// </summary>
        /// <param name="workDir">Work Directory</param>
        /// <param name="fileName">File Name</param>
        public static string GetActualFileName(string workDir, string fileName)
        {
            // Null, empty and rooted names come back unchanged. Only relative names are joined to
            // workDir, so "cfg.xml" under "C:\gen" becomes "C:\gen\cfg.xml".
            if (!string.IsNullOrEmpty(fileName) && !Path.IsPathRooted(fileName))
            {
                return System.IO.Path.Combine(workDir, fileName);
            }

            return fileName;
        }

        /// <summary>
        /// ConvName
        /// </summary>
        /// <param name="tableName">The table Name</param>
        public static string ConvName(string tableName)
        {
            // For example, "ORDER_item detail" is lowered and split into "order", "item" and
            // "detail".
            var compos = tableName.ToLower().Split('_', ' ');
            // Each piece gets an upper-case first letter, then the pieces are joined:
            // "OrderItemDetail".
            var temp = string.Join("", compos.Select(s => char.ToUpper(s[0]) + s.Substring(1)).ToArray());
            return char.ToUpper(temp[0]) + temp.Substring(1, temp.Length - 1);
        }

        /// <summary>
        /// LoadConfig
        /// </summary>
        /// <param name="fileName">File Name</param>
        public static GeneratorConfig LoadConfig(string fileName)
        {
            using (var fs = File.OpenRead(fileName))
            {
                return _xmlSerialzer.Deserialize(fs) as GeneratorConfig;
            }
        }

        /// <summary>
        /// SaveConfig
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="fileName">File NAme</param>
        public static void SaveConfig(GeneratorConfig config, string fileName)
        {
            // File.Create overwrites any existing file at this path.
            using (var fs = File.Create(fileName))
            {
                _xmlSerialzer.Serialize(fs, config);
            }
        }

        /// <summary>
        /// 將 DataTable 的每一列轉成動態物件，欄位值皆為字串
        /// </summary>
        public static IEnumerable<object> ConvertTableToDynamicCollection(DataTable table)
        {
            // Each row is folded over its columns into an ExpandoObject keyed by column name, with
            // every value stored through ToString.
            var query =
          from row in table.AsEnumerable()
          select (dynamic)row.Table.Columns.Cast<DataColumn>().Aggregate(new System.Dynamic.ExpandoObject() as IDictionary<string, object>,
              (a, col) => { a[col.ColumnName] = row[col.ColumnName].ToString(); return a; });
            // ToList runs the query now, so callers get a fixed list rather than a query that is
            // re-run on each enumeration.
            return query.ToList();
        }
    }
}
