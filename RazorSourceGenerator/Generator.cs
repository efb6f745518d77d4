/*
 * Generates source files by merging Razor templates with database metadata or SQL query results,
 * both read through OleDb. Run splits the enabled, non-include templates into two groups: those
 * with SQL go through GenBySql, and the rest go through GenBySchema, which renders them once per
 * table or view. Each render builds a dynamic model and expands ${include(...)} markers from the
 * per-run template cache. It then runs RazorEngine, resolves {Name} placeholders in the output
 * path, and writes the text. A shared dynamic context carries Index, Count, IsFirst and IsLast to
 * the templates. Progress and errors go only through the static LogReport event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using RazorEngine;
namespace RazorSourceGenerator
{
	/// <summary>
	/// Holds per-run state (template cache, written directories, cancellation token), so one
	/// instance should run one generation at a time.
	/// </summary>
	public class Generator
	{
        /// <summary>
        /// Static, so every handler added here receives messages from all Generator instances.
        /// </summary>
        public static event Action<string> LogReport;

        static Generator()
        {
            LogReport += msg => Console.WriteLine(msg);
            // Code-page encodings such as gb2312 or windows-1252 are available only once this
            // provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public const string DEFAULT_CONFIG_NAME = "Sample.config";

		private GeneratorConfig _config;
        /// <summary>
        /// Stays default(CancellationToken) when Run is called directly, so CheckCancellation never
        /// throws in that case.
        /// </summary>
        private CancellationToken _cancelToken;
        /// <summary>
		/// Key: template file name, Value: template content
		/// </summary>
		private Dictionary<string, string> _templatePools = new Dictionary<string, string>();
        /// <summary>
        /// Output directories written in this run; ClearOutputDir leaves them alone, so one
        /// template's clear does not delete what another template has just written there.
        /// </summary>
        private HashSet<string> _writtenDirs = new HashSet<string>();

		/// <summary>
		/// Used for the log header and kept out of deletion in ClearOutputDir, which compares paths
		/// by exact string equality.
		/// </summary>
		private string _configFileName;

		public Generator(string configFileName, GeneratorConfig config)
		{
			_config = config;
			_configFileName = configFileName;
		}

        /// <summary>
        /// The task is created but not started, so the caller must call Start on it. The token is
        /// stored first, so CheckCancellation inside Run sees it.
        /// </summary>
        public Task RunAsync(CancellationToken cancelToken)
        {
            _cancelToken = cancelToken;
            return new Task(Run, cancelToken);
        }

		/// <summary>
		/// Success only means Open did not throw; the connection is closed again at once, and any
		/// failure reaches the caller as an exception.
		/// </summary>
		public void TestConnection()
		{
			var connectionString = _config.ConnectionString;
			using (var conn = new OleDbConnection(connectionString))
			{
				conn.Open();
			}
		}

		/// <summary>
		/// Any exception that escapes GenBySql or GenBySchema is caught here and logged. This
		/// includes the OperationCanceledException from CheckCancellation. The finally block still
		/// logs the elapsed seconds, for example 2534 ms as 2.534.
		/// </summary>
		public void Run()
		{
			var sw = new Stopwatch();
            sw.Start();
			try
			{
				if(!Directory.Exists(_config.WorkDir)) Directory.CreateDirectory(_config.WorkDir);
				// Templates are cached per run, and the cache is rebuilt here so template files
				// edited between runs are read again. Written directories are counted per run too.
				_templatePools = new Dictionary<string, string>();
				_writtenDirs = new HashSet<string>();

				OnLogReport(string.Format("[{0}]", Path.GetFileName(_configFileName)));
				OnLogReport("Generate Begin >>>");
				OnLogReport(_config.ConnectionString);

				// Templates marked IsIncluding are left out here, because they are only pulled
				// into other templates through ${include(...)}. The query is deferred, so each
				// Count() and foreach below enumerates it again.
				var templates = from t in _config.Templates
								where t.Enabled && !t.IsIncluding
								select t;

				//generate templates by SQL
				var sqlFilterTemplate = from t in templates
										where !string.IsNullOrEmpty(t.SQL)
										select t;
				if (sqlFilterTemplate.Count() > 0)
				{
					OnLogReport("--GenBySQL Begin--");
					GenBySql(sqlFilterTemplate);
					OnLogReport("--GenBySQL End--");
				}

				//generate templates by schema
                var schemaFilterTemplate = from t in templates
                                           where string.IsNullOrEmpty(t.SQL)
										   select t;
                if (schemaFilterTemplate.Count() > 0)
                {
                    OnLogReport("--GenBySchema Begin--");
                    GenBySchema(schemaFilterTemplate);
                    OnLogReport("--GenBySchema End--");
                }
			}
			catch (Exception ex)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				OnLogReport("Error: " + ex.Message);
			}
            finally
            {
                sw.Stop();
                OnLogReport("Generate End <<<");
                OnLogReport(string.Format("[{0}s] was executed.", sw.ElapsedMilliseconds / 1000D));
            }
		}

        /// <summary>
        /// Called between units of work, never in the middle of writing a file. The exception it
        /// raises is not caught per template or per table, so it ends the whole run.
        /// </summary>
        private void CheckCancellation()
        {
            if (_cancelToken.IsCancellationRequested)
            {
                _cancelToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Generate templates by SQL
        /// </summary>
        /// <param name="templates"></param>
        private void GenBySql(IEnumerable<TemplateConfig> templates)
        {
            // One context object is shared by all SQL templates; each template overwrites Count,
            // Index, IsFirst and IsLast.
            dynamic context = new ExpandoObject();
            foreach (var t in templates)
            {
                // Outside the try, so cancellation stops the loop instead of being logged as a
                // single template failure.
                CheckCancellation();
                try
                {
                    ParseAndOutputBySql(t, context);
                    OnLogReport(string.Format("  {0} OK", t.Name));
                }
                catch (Exception ex)
                {
                    OnLogReport("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Generate templates by database table schema.
        /// </summary>
        /// <param name="templates"></param>
        private void GenBySchema(IEnumerable<TemplateConfig> templates)
        {
            // A table is added once for each template that failed on it, so the same name can
            // appear more than once.
            var errNameList = new List<string>();
            try
            {
                CheckCancellation();
                var all = GetDbSchema();
                OnLogReport("GetDbSchema Successfully.");
                // Schema failures such as a bad connection are not caught here. They propagate to
                // Run after the finally block reports any failed tables.
                var rows = all.AsEnumerable();

                //filter by table name pattern
                if (!string.IsNullOrEmpty(_config.TableFilter))
                {
                    // Regex.IsMatch finds a match anywhere in the name unless the pattern is
                    // anchored; for example, "User" matches both "User" and "UserRole".
                    rows = rows.Where(r => Regex.IsMatch(r["TABLE_NAME"].ToString(), _config.TableFilter));
                }

                //filter by table name
                if (!string.IsNullOrEmpty(_config.TableNames))
                {
                    // Entries are compared exactly and are not trimmed, so "A, B" yields " B",
                    // which matches no table.
                    var tableNames = _config.TableNames.Split(',');
                    rows = rows.Where(r => tableNames.Contains(r["TABLE_NAME"].ToString()));
                }

                dynamic context = new ExpandoObject();
                var i = 0;
                // Count is set once, but rows.Count() is called again inside the loop; each call
                // re-runs the deferred filters over the schema rows.
                context.Count = rows.Count();
                foreach (DataRow r in rows)
                {
                    context.Index = i;
                    var tableName = r["TABLE_NAME"].ToString();

                    //generate code for this table
                    foreach (var t in templates)
                    {
                        CheckCancellation();
                        // IsFirst and IsLast are worked out per table, not per template, so every
                        // template sees the same position for the same table. With three tables,
                        // indexes 0, 1 and 2 give first, middle and last. A single table is both
                        // first and last.
                        if (i == 0) { context.IsFirst = true;  context.IsLast = rows.Count() == 1; }
                        else if (i == rows.Count() - 1) { context.IsFirst = false; context.IsLast = true; }
                        else { context.IsFirst = false; context.IsLast = false; }
                        try
                        {
                            if (t.Enabled && !t.IsIncluding)
                            {
                                this.ParseAndOutputBySchema(tableName, t, context);
                                OnLogReport(string.Format("  {0} -> {1} OK", tableName, t.Name));
                            }
                        }
                        catch (Exception ex)
                        {
                            OnLogReport(string.Format("  {0} -> {1} ERR:{2}", tableName, t.Name, ex.Message));
                            errNameList.Add(tableName);
                        }
                    }
                    // The index advances per table, after all templates for that table have run.
                    i++;
                }
            }
            finally
            {
                // The finally block still prints the failed tables when an exception, including
                // cancellation, ends the loop early.
                if (errNameList.Count > 0)
                {
                    OnLogReport("--- Error Table ---");
                    errNameList.ForEach(OnLogReport);
                }
            }
        }

        /// <summary>
        /// Copies nothing; the null check covers the case where every handler, including the
        /// console one, has been removed.
        /// </summary>
        private void OnLogReport(string msg)
        {
            if (LogReport != null) LogReport(msg);
        }


		/// <summary>
		/// Get the data base schema and exchange to the table info
		/// </summary>
		/// <returns>Returns a System.Data.DataTable that describes the tables and views of the database. </returns>
		public System.Data.DataTable GetDbSchema(bool allSchema = false)
		{
			var connectionString = _config.ConnectionString;
			using (var conn = new OleDbConnection(connectionString))
			{
				conn.Open();

                // An empty config value becomes null, which OleDb treats as no restriction on that
                // position of the restriction array (catalog, schema, table name, type).
                var tableCatalog = string.IsNullOrEmpty(_config.TableCatalog) ? null : _config.TableCatalog;
                var tableSchema = string.IsNullOrEmpty(_config.TableSchema) ? null : _config.TableSchema;
                var tableType = string.IsNullOrEmpty(_config.TableType) ? null : _config.TableType;
                // Normalizes the shared config, so GenBySchema's IsNullOrEmpty test also holds
                // after this call.
                _config.TableNames = _config.TableNames ?? "";

                var schemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                    new object[] { tableCatalog, tableSchema, null, "TABLE" });

                var viewsSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                    new object[] { tableCatalog, tableSchema, null, "VIEW" });
                // Views are appended to the table rows, so both are rendered through the same
                // template loop.
                schemaTable.Merge(viewsSchema, true);

                return schemaTable;
			}
		}

        #region Parse Template

        /// <summary>
        /// Deletes only files directly in the output directory, not subdirectories. A directory
        /// already written in this run is skipped, so for two templates sharing one folder, the
        /// second template's clear keeps the first template's output.
        /// </summary>
        private void ClearOutputDir(bool clear, string outputFileName)
        {
            if (clear)
            {
                var dir = Path.GetDirectoryName(outputFileName);
                if (Directory.Exists(dir) && !_writtenDirs.Contains(dir))
                {
                    var files = Directory.GetFiles(dir);
                    files.Where(f => f != this._configFileName).ToList().ForEach(File.Delete);
                }
            }
        }

        /// <summary>
        /// Columns comes from a separate connection for each table and template. The same context
        /// object is attached to the model, so templates read the current Index and IsFirst.
        /// </summary>
        private void ParseAndOutputBySchema(string tableName, TemplateConfig templateConfig,dynamic context)
        {
            dynamic model = new ExpandoObject();
            model.TableName = tableName;
            model.Columns = GetColumnSchemas(tableName);
            model.Context = context;
            model.TableFileName = GeneratorUtils.ConvName(model.TableName);
            var content = ParseTemplate(templateConfig.FileName, model);

            var outputFile = ParseFileName(templateConfig.OutputFileName, model);
            // The clear happens only for the first table, before its file is written. OutputResult
            // then records the directory, so later tables do not clear it again.
            if (context.IsFirst) ClearOutputDir(templateConfig.ClearOutputDir, outputFile);
            OutputResult(outputFile, templateConfig.Encoding, content, templateConfig.Append, context);
        }

        /// <summary>
        /// With LoopInSQLResult, each row (a string-valued expando) becomes its own model and
        /// output. Otherwise the whole list is exposed as model.Result and rendered once.
        /// </summary>
        private void ParseAndOutputBySql(TemplateConfig templateConfig,dynamic context)
        {
            dynamic model = new ExpandoObject();
            try
            {
                model.Result = GetSQLResult(templateConfig.SQL);
            }
            catch (Exception ex)
            {
                // The [SQLError] prefix separates query failures from template or write failures
                // in the message that GenBySql logs.
                throw new Exception("[SQLError]" + ex.Message, ex);
            }
            var i = 0;
            // With zero rows and LoopInSQLResult set, the loop body never runs, so no file is
            // written or cleared.
            context.Count = model.Result.Count;
            if (templateConfig.LoopInSQLResult)
            {
                foreach (dynamic row in model.Result)
                {
                    context.Index = i;
                    if (i == 0){ context.IsFirst = true; context.IsLast = model.Result.Count == 1; }
                    else if (i == model.Result.Count - 1) { context.IsFirst = false; context.IsLast = true; }
                    else { context.IsFirst = false;  context.IsLast = false; }

                    // Adds a Context key to the row, so the template sees the columns and the
                    // position side by side.
                    row.Context = context;
                    var content = ParseTemplate(templateConfig.FileName, row);

                    var outputFile = ParseFileName(templateConfig.OutputFileName, row);
                    if (context.IsFirst) ClearOutputDir(templateConfig.ClearOutputDir, outputFile);
                    OutputResult(outputFile, templateConfig.Encoding, content, templateConfig.Append, context);
                    i++;
                }
            }
            else
            {
                context.Index = 0;
                context.IsFirst = true;
                context.IsLast = true;

                model.Context = context;
                var content = ParseTemplate(templateConfig.FileName, model);

                var outputFile = ParseFileName(templateConfig.OutputFileName, model);
                // A single render is both first and last, so the clear is always attempted here,
                // still subject to the written-directory check.
                ClearOutputDir(templateConfig.ClearOutputDir, outputFile);
                OutputResult(outputFile, templateConfig.Encoding, content, templateConfig.Append, context);
            }
        }

		/// <summary>
		/// 输出整理后的结果到指定的文件.
		/// </summary>
		/// <param name="outputFileName"></param>
		/// <param name="result"></param>
		/// <param name="encoding"></param>
        /// <param name="append"></param>
		private void OutputResult(string outputFileName, string encoding, string result, bool append, dynamic context)
		{
			// The directory is recorded before the write, so a later ClearOutputDir in this run
			// never deletes it, even if this write fails.
			var dir = Path.GetDirectoryName(outputFileName);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			_writtenDirs.Add(dir);
			// Leading and trailing CR/LF are stripped and one CRLF is put back unless this is the
			// last item. With Append, three rows "a", "b", "c" become "a\r\nb\r\nc" with no
			// trailing newline.
			result = result.Trim(new char[] { '\r', '\n' });
            if (!context.IsLast) result += "\r\n";
			var outputEncoding = Encoding.Default;
            // An empty name means UTF-8. The name is lowercased, so "UTF-8 With Signature" selects
            // the BOM variant, and plain "utf-8" selects Encoding.UTF8, which also writes a byte
            // order mark.
            encoding = string.IsNullOrEmpty(encoding) ? "utf-8" : encoding.ToLower();
            if (encoding.StartsWith("utf-8"))
            {
                if (encoding == "utf-8 without signature") outputEncoding = new UTF8Encoding(false);
                else if (encoding == "utf-8 with signature") outputEncoding = new UTF8Encoding(true);
                else outputEncoding = Encoding.UTF8;
            }
            else
            {
                // Names such as gb2312 resolve here only because the static constructor registered
                // the code-page provider; an unknown name throws, and that template fails.
                outputEncoding = Encoding.GetEncoding(encoding);
            }

            if (append) File.AppendAllText(outputFileName, result, outputEncoding);
            else File.WriteAllText(outputFileName, result, outputEncoding);
		}

		/// <summary>
		/// 将模板与数据合并.
		/// </summary>
		/// <param name="templateFileName">模板的文件名</param>
		/// <param name="model">数据对象</param>
		/// <returns></returns>
		private string ParseTemplate(string templateFileName, dynamic model)
		{
			// The template comes from the per-run cache, so the file is read from disk once per
			// run.
			var template = GetTemplate(templateFileName);

			//先处理包含模板
			template = ReplaceIncludeTemplate(templateFileName, template);

			return Razor.Parse(template, model);
		}

		/// <summary>
		/// 由于采用 RazorEngine 库合并模板，但它不支持模板嵌套，这就是为什么该类会从自建的池中读取模块，而不是调用库的一些内置函数。为此做了一些折中。
		/// </summary>
		/// <param name="template"></param>
		/// <returns></returns>
		private string ReplaceIncludeTemplate(string templateFileName, string template)
		{
			// Matches ${include(name)} case-insensitively; the name may contain any character
			// except braces and is taken lazily up to the first ")}".
			var regExpInclude = new Regex(@"(?is)\$\{include\(([^\{\}]*?)\)\}");
			bool hasReplacedAction = false;
			// Included text is inserted raw and is not scanned again in this call. Because the
			// expanded result is cached, any include markers it brings in are expanded on the next
			// render of the same template.
			var rtn = regExpInclude.Replace(template, m =>
			{
				if (m.Groups.Count < 2) return m.Groups[0].Value;
				else
				{
					hasReplacedAction = true;
					var templateFileName2 = m.Groups[1].Value;
					var template2 = GetTemplate(templateFileName2);
					return template2;
				}
			});

			// Caching the expanded text under the outer name lets later renders skip the include
			// files. Only a template that had at least one marker is overwritten.
			if(hasReplacedAction) _templatePools[templateFileName] = rtn;            

			return rtn;
		}

		/// <summary>
		/// Keys are the names as written in the config or the include marker, so two spellings of
		/// one path are read and cached separately.
		/// </summary>
		private string GetTemplate(string templateFileName)
		{
			string template = "";
			if (!_templatePools.ContainsKey(templateFileName))
			{
				template = File.ReadAllText(GeneratorUtils.GetActualFileName(_config.WorkDir, templateFileName));
				_templatePools[templateFileName] = template;
			}
			else template = _templatePools[templateFileName];

			return template;
		}

		/// <summary>
		/// 解析带变量的文件名.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="model"></param>
		/// <returns></returns>
		private string ParseFileName(string fileName,  dynamic model)
		{
            // Placeholders are word characters inside braces. With TableName "Orders",
            // "{TableName}.cs" becomes "Orders.cs".
            var dict = (IDictionary<string, object>)model;
			var regExp = new Regex(@"(?<=\{)[\w\d_]+(?=\})");
			var matches = regExp.Matches(fileName);
			foreach (Match m in matches)
			{
				var key = m.Groups[0].Value;
				var fn = "{" + key + "}";
				// A key missing from the model throws KeyNotFoundException. A value that is not a
				// string, such as Columns, is replaced by the key's own name.
				fileName = fileName.Replace(fn, (dict[key] as string) ?? key);
			}

			// The expanded name is resolved against WorkDir through GeneratorUtils, the same
			// helper that locates template files.
			fileName = GeneratorUtils.GetActualFileName(_config.WorkDir, fileName);
			return fileName;
		}


		/// <summary>
		/// 获取指定表的schema.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public IEnumerable<dynamic> GetColumnSchemas(string tableName)
		{
			var allSchema = GetColumnSchemasBase(tableName);
			return GeneratorUtils.ConvertTableToDynamicCollection(allSchema);
		}


		/// <summary>
		/// 获取指定的sql查询的结果
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
        private IEnumerable<dynamic> GetSQLResult(string sql)
		{
            // All rows are read into memory before the connection closes, so the caller may
            // enumerate the result after this method returns.
            using (var conn = new OleDbConnection(_config.ConnectionString))
            {
                using (var comm = new OleDbCommand())
                {
                    comm.Connection = conn;
                    comm.CommandText = sql;
                    conn.Open();
                    using (var r = comm.ExecuteReader())
                    {
                        var list = new List<dynamic>();
                        while (r.Read())
                        {
                            var dict = new ExpandoObject();
                            var dictTable = ((IDictionary<string, object>)dict);
                            for (var i = 0; i < r.FieldCount; i++)
                            {
                                // Every value becomes a string and DBNull becomes "", so templates
                                // and file-name placeholders can treat all fields as text. A
                                // repeated column name keeps the later column's value.
                                var val = r.GetValue(i) ?? "";
                                dictTable[r.GetName(i)] = Convert.IsDBNull(val) ? "" : Convert.ToString(val);
                            }
                            list.Add(dict);
                        }
                        return list;
                    }
                }
            }
		}
		#endregion

		#region Get Table Schema

		/// <summary>
		/// The query returns no rows, so only the reader's schema table is used; KeyInfo adds key
		/// and base-table details to it. A Description column is then filled from the
		/// provider-specific comment lookup.
		/// </summary>
		public DataTable GetColumnSchemasBase(string tableName)
		{
			var connectionString = _config.ConnectionString;
			using (var conn = new OleDbConnection(connectionString))
			{
				using (var comm = new OleDbCommand())
				{
                    comm.Connection = conn;
                    var provider = conn.Provider.ToUpper();
                    if (provider.Contains("SQLOLEDB"))
                    {
                        // For SQL Server the name is bracket-quoted with "]" doubled; "a]b"
                        // becomes "[a]]b]".
                        comm.CommandText = "select * from [" + (tableName ?? "").Replace("]", "]]") + "] where 1=2";
                    }
                    else
                    {
                        comm.CommandText = "select * from " + tableName + " where 1=2";
                    }

					conn.Open();
                    // The comment lookup runs on the same open connection, before the reader is
                    // opened.
                    var descriptions = GetColumnComments(conn, tableName);
					using (OleDbDataReader r = comm.ExecuteReader(CommandBehavior.KeyInfo))
					{					 
						DataTable schema = r.GetSchemaTable();
						var descriptionCol = schema.Columns.Add("Description", typeof(string));
						foreach (DataRow row in schema.Rows)
						{
							if (descriptions != null && descriptions.Rows.Count > 0)
							{
								// Columns are matched by exact, case-sensitive name. An unmatched
								// column, or a provider without a comment lookup, leaves
								// Description as DBNull.
								DataRow row2 = descriptions.AsEnumerable().FirstOrDefault(d => d["COLUMN_NAME"].ToString() == row["ColumnName"].ToString());
								// The as cast stores null when COMMENTS is not a string.
								if (row2 != null) row[descriptionCol] = row2["COMMENTS"] as string;
							}
						}
						return schema;
					}
				}
			}
		}

        /// <summary>
        /// The provider name is uppercased and tested in order, so a name containing both ORACLE
        /// and SQLOLEDB takes the Oracle branch; any other provider returns null.
        /// </summary>
        private DataTable GetColumnComments(OleDbConnection conn, string tableName)
        {
            DataTable dt = null;
            var provider = conn.Provider.ToUpper();
            if (provider.Contains("ORACLE") ||provider.Contains("MSDAORA"))
            {
                dt =  GetOracleColumnExtensionInfo(conn, tableName);
            }
            else if (provider.Contains("SQLOLEDB"))
            {
                dt = GetSqlServerExtensionInfo(conn, tableName); 
            }
            else if (provider.Contains("MYSQL"))
            {
                dt = GetMySQLExtensionInfo(conn, tableName);
            }
            else if(provider.Contains("MICROSOFT.JET.OLEDB"))
            {
                dt = RazorSourceGeneratorADOX.ADOXUtils.GetColumnsDescription(conn.ConnectionString, tableName);
            }
            return dt;
        }

        /// <summary>
        /// 取列扩展信息.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DataTable GetOracleColumnExtensionInfo(OleDbConnection conn, string tableName)
        {
            // OleDb binds "?" parameters by position, so the order of AddWithValue calls matters
            // and the parameter names are ignored.
            var sqlComments = "select COLUMN_NAME, COMMENTS from sys.all_col_comments where owner = ? and table_name = ?";
            // CommentSchema overrides TableSchema only when it is set; if both are empty, "" is
            // sent as the owner.
            var commentSchema = string.IsNullOrEmpty(_config.CommentSchema) ? _config.TableSchema : _config.CommentSchema; //有可能数据库的schema与OleDb返回的不一样
            using (var adapter = new OleDbDataAdapter(sqlComments, conn))
            {
                adapter.SelectCommand.Parameters.AddWithValue("@owner", commentSchema ?? "");
                adapter.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? "");
                var commentsDt = new DataTable();
                adapter.Fill(commentsDt);
                return commentsDt;
            }
        }

        private DataTable GetSqlServerExtensionInfo(OleDbConnection conn, string tableName)
        {
            // The level0 type is 'user', and the schema fills the first "?". The results are
            // aliased to COLUMN_NAME and COMMENTS so GetColumnSchemasBase can read every provider
            // the same way.
            var sqlComments = "select objname as COLUMN_NAME, cast(value as varchar) as COMMENTS from sys.fn_listextendedproperty(NULL, 'user', ?, 'table', ?, 'column', NULL)";
            var commentSchema = string.IsNullOrEmpty(_config.CommentSchema) ? _config.TableSchema : _config.CommentSchema; //有可能数据库的schema与OleDb返回的不一样
            using (var adapter = new OleDbDataAdapter(sqlComments, conn))
            {
                adapter.SelectCommand.Parameters.AddWithValue("@schema", commentSchema ?? "");
                adapter.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? "");
                var commentsDt = new DataTable();
                adapter.Fill(commentsDt);
                return commentsDt;
            }
        }

        private DataTable GetMySQLExtensionInfo(OleDbConnection conn, string tableName)
        {
            // Rows are filtered only by table name, not by schema; when several schemas have the
            // table, FirstOrDefault in GetColumnSchemasBase takes the first matching column.
            var sqlComments = "select COLUMN_NAME, column_comment as COMMENTS from information_schema.columns where table_name=?";
            using (var adapter = new OleDbDataAdapter(sqlComments, conn))
            {
                adapter.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? "");
                var commentsDt = new DataTable();
                adapter.Fill(commentsDt);
                return commentsDt;
            }
        }

		#endregion Get Table Schema

	}
}
