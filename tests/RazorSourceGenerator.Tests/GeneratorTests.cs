/*
 * xUnit tests that run the Generator end to end against the sample database, writing each test's
 * templates into a fresh temporary folder and reading back the files produced. Each test instance
 * subscribes to the static Generator.LogReport event to collect log lines, and in Dispose it
 * unsubscribes and deletes its folder. The expectations pin the sample data: tables customer and
 * order_item, the view customer_total, and two customers, Ann Lee and Bo Chen. Because the log
 * event and Console are process-wide, the assembly turns off parallel test runs.
 */
using System.Text;
using RazorSourceGenerator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RazorSourceGenerator.Tests
{
    /// <summary>
    /// Runs the generator against the sample database that db/start-mariadb.sh loads.
    /// </summary>
    public class GeneratorTests : IDisposable
    {
        /// <summary>
        /// MySQLProv is the only provider that OleDbConnection.Open in this program accepts; the
        /// remaining keys reach MySqlConnector unchanged.
        /// </summary>
        public const string ConnectionString = "Provider=MySQLProv;Server=localhost;Database=razorgen_sample;User Id=razorgen;Password=razorgen";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, used as
        /// both WorkDir and the output root.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("razorgen").FullName;
        private readonly List<string> _log = new List<string>();

        public GeneratorTests()
        {
            // The method group appends every logged message in order; Run joins them with \n.
            Generator.LogReport += _log.Add;
        }

        public void Dispose()
        {
            Generator.LogReport -= _log.Add;
            // The recursive delete also removes all generated output.
            Directory.Delete(_dir, true);
        }

        private TemplateConfig Template(string name, string text, string output, string sql = null)
        {
            File.WriteAllText(Path.Combine(_dir, name + ".cshtml"), text);
            // FileName is relative; the tests rely on the generator reading it from WorkDir.
            return new TemplateConfig { Name = name, FileName = name + ".cshtml", OutputFileName = output, SQL = sql };
        }

        private GeneratorConfig Config(params TemplateConfig[] templates)
        {
            var config = new GeneratorConfig { WorkDir = _dir, ConnectionString = ConnectionString };
            foreach (var t in templates) config.Templates.Add(t);
            return config;
        }

        private string Run(GeneratorConfig config)
        {
            new Generator(Path.Combine(_dir, "test.config"), config).Run();
            // Returns every line this instance has logged so far, so a second Run call also
            // returns the first one's lines.
            return string.Join("\n", _log);
        }

        private string Output(string name)
        {
            return File.ReadAllText(Path.Combine(_dir, name));
        }

        [Fact]
        public void ConsoleMainRunsTheSettingsFile()
        {
            var file = Path.Combine(_dir, "test.config");
            GeneratorUtils.SaveConfig(Config(Template("Names", "@Model.TableName", "out/{TableFileName}.txt")), file);
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            // Main gets an empty input, so any Console.ReadLine it makes returns null at once
            // instead of waiting.
            Console.SetIn(TextReader.Null);
            // Console.Out is restored in finally, so later tests write to the real console even if
            // Main throws.
            try { GeneratorConsole.Main(new[] { file }); }
            finally { Console.SetOut(stdout); }

            Assert.Contains("Generate Begin >>>", console.ToString());
            Assert.Contains("  customer -> Names OK", console.ToString());
            // {TableFileName} turns order_item into OrderItem, while the template writes the raw
            // name; the \r\n appears because order_item is not the last item.
            Assert.Equal("order_item\r\n", Output("out/OrderItem.txt"));
        }

        [Fact]
        public void GenBySchemaWritesEveryTableAndViewWithColumnsAndPosition()
        {
            var log = Run(Config(Template("Entity",
                "@Model.TableName @Model.Context.Index/@Model.Context.Count @Model.Context.IsFirst @Model.Context.IsLast\n" +
                "@foreach (var c in Model.Columns) {\n@:@c.ColumnName @c.IsKey @c.DataType @c.Description\n}",
                "{TableName}/{TableFileName}.cs")));

            Assert.Contains("  customer_total -> Entity OK", log);
            var customer = Output("customer/Customer.cs");
            // Context.Index starts at 0 and Count covers all three objects, with the tables ahead
            // of the view: customer 0, order_item 1, customer_total 2.
            Assert.StartsWith("customer 0/3 True False", customer);
            // IsKey is True for the key column, DataType is the .NET type name and Description is
            // the text set for the column in the sample database.
            Assert.Contains("id True System.Int32 Customer id", customer);
            Assert.Contains("email False System.String Mail address", customer);
            Assert.StartsWith("order_item 1/3 False False", Output("order_item/OrderItem.cs"));
            Assert.StartsWith("customer_total 2/3 False True", Output("customer_total/CustomerTotal.cs"));
        }

        /// <summary>
        /// TableFilter is a regular expression matched against each name and TableNames a
        /// comma-separated list; in the third case both apply: "_" keeps order_item and
        /// customer_total, the list keeps customer and order_item, which leaves only OrderItem.
        /// </summary>
        [Theory]
        [InlineData("^cust", null, "Customer,CustomerTotal")]
        [InlineData(null, "order_item,customer", "Customer,OrderItem")]
        [InlineData("_", "customer,order_item", "OrderItem")]
        public void GenBySchemaFiltersTables(string tableFilter, string tableNames, string expected)
        {
            var config = Config(Template("Name", "@Model.TableName", "out/{TableFileName}"));
            config.TableFilter = tableFilter;
            config.TableNames = tableNames;
            Run(config);

            // Sorted, because the order in which the generator writes files is not the order being
            // compared.
            var files = Directory.GetFiles(Path.Combine(_dir, "out")).Select(Path.GetFileName).OrderBy(f => f);
            Assert.Equal(expected, string.Join(",", files));
        }

        [Fact]
        public void OneItemIsBothFirstAndLast()
        {
            const string position = "@Model.Context.IsFirst @Model.Context.IsLast";
            var config = Config(
                Template("Schema", position, "schema.txt"),
                Template("Loop", position, "loop.txt", "select name from customer where id = 1"));
            // Only the second template loops over the SQL rows; its query yields one row, so both
            // templates render exactly one item.
            config.Templates[1].LoopInSQLResult = true;
            config.TableNames = "customer";
            Run(config);

            Assert.Equal("True True", Output("schema.txt"));
            Assert.Equal("True True", Output("loop.txt"));
        }

        [Fact]
        public void GenBySqlWritesOneOutputOrOnePerRow()
        {
            // Without LoopInSQLResult the whole result goes to one render as Model.Result, and
            // Context.Count is its row count; Bo Chen's email renders as nothing.
            var single = Template("All", "@Model.Context.Count:@foreach (var r in Model.Result) {<text>@r.name=@r.email;</text>}", "all.txt",
                "select name, email from customer order by id");
            // {id} in the output name comes from each row's id column, giving one file per row,
            // and the row's columns are members of Model itself.
            var loop = Template("Row", "@Model.name @Model.Context.Index", "customer_{id}.txt", "select id, name from customer");
            loop.LoopInSQLResult = true;
            var log = Run(Config(single, loop));

            Assert.Contains("  All OK", log);
            Assert.Equal("2:Ann Lee=ann@example.com;Bo Chen=;", Output("all.txt"));
            // Only the last row's output lacks the trailing line break.
            Assert.Equal("Ann Lee 0\r\n", Output("customer_1.txt"));
            Assert.Equal("Bo Chen 1", Output("customer_2.txt"));
        }

        [Fact]
        public void BadSqlIsReportedAsSqlError()
        {
            // A failing query is logged with the SQLError tag and writes no output file.
            var log = Run(Config(Template("Bad", "x", "bad.txt", "select * from no_such_table")));

            Assert.Contains("Error: [SQLError]", log);
            Assert.False(File.Exists(Path.Combine(_dir, "bad.txt")));
        }

        [Fact]
        public void IncludedTemplatesAreInlinedAndDisabledOrIncludingOnesMakeNoOutput()
        {
            var header = Template("Header", "// header of @Model.TableName", "header.txt");
            header.IsIncluding = true;
            var disabled = Template("Off", "off", "off.txt");
            disabled.Enabled = false;
            // The include marker is replaced by the Header template's text before rendering, so
            // the header renders with this template's model; Header itself, marked IsIncluding,
            // and the disabled Off write nothing.
            var config = Config(header, Template("Body", "${include(Header.cshtml)}\nbody", "body.txt"), disabled);
            config.TableNames = "customer";
            Run(config);

            Assert.Equal("// header of customer\nbody", Output("body.txt"));
            Assert.False(File.Exists(Path.Combine(_dir, "header.txt")));
            Assert.False(File.Exists(Path.Combine(_dir, "off.txt")));
        }

        [Fact]
        public void AppendAfterClearingTheOutputDirectory()
        {
            var stale = Path.Combine(_dir, "out", "stale.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "old");
            // The template's own leading and trailing \n do not appear in the output: each item
            // comes out trimmed, and items are joined with \r\n.
            var all = Template("All", "\n@Model.TableName\n", "out/all.txt");
            all.Append = true;
            all.ClearOutputDir = true;
            var each = Template("Each", "@Model.TableName", "out/{TableFileName}.txt");
            each.ClearOutputDir = true;
            var config = Config(all, each);
            Run(config);
            // After a second run all.txt still holds three entries, not six, so clearing drops the
            // first run's text; all.txt survives even though Each also clears out/.
            Run(config);

            Assert.False(File.Exists(stale));
            Assert.Equal("customer\r\norder_item\r\ncustomer_total", Output("out/all.txt"));
            Assert.Equal("customer\r\n", Output("out/Customer.txt"));
        }

        /// <summary>
        /// The same one-character template must come out as different bytes for each Encoding name,
        /// with or without a leading signature.
        /// </summary>
        [Theory]
        [InlineData("utf-8 with signature", new byte[] { 0xEF, 0xBB, 0xBF, 0xE4, 0xB8, 0xAD })]
        [InlineData("utf-8 without signature", new byte[] { 0xE4, 0xB8, 0xAD })]
        [InlineData("gb2312", new byte[] { 0xD6, 0xD0 })]
        public void OutputIsWrittenInTheTemplateEncoding(string encoding, byte[] expected)
        {
            // Giving the template a SQL query makes it render once instead of once per table.
            var t = Template("Enc", "中", "enc.txt", "select 1");
            t.Encoding = encoding;
            Run(Config(t));

            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(_dir, "enc.txt")));
        }

        [Fact]
        public void FailingTemplatesAreListedUnderErrorTable()
        {
            // Bad fails for every table because Model has no such member, while Good still writes
            // its files.
            var config = Config(Template("Good", "ok", "{TableName}.txt"), Template("Bad", "@Model.NoSuchMember", "bad.txt"));
            config.TableNames = "customer,order_item";
            var log = Run(config);

            Assert.Contains("  customer -> Good OK", log);
            Assert.Contains("  customer -> Bad ERR:", log);
            // The error table lists each table with a failed template, one per line, right before
            // the GenBySchema end line.
            Assert.EndsWith("--- Error Table ---\ncustomer\norder_item", log.Substring(0, log.IndexOf("\n--GenBySchema End")));
        }

        [Fact]
        public void SettingsRoundTripKeepsSqlAsCData()
        {
            var file = Path.Combine(_dir, "test.config");
            // The < and && in the query would need escaping in XML; the assertion shows they are
            // kept in a CDATA section instead.
            var config = Config(Template("Q", "x", "q.txt", "select * from t where a < 1 && b > 2"));
            config.Templates[0].LoopInSQLResult = true;
            GeneratorUtils.SaveConfig(config, file);

            Assert.Contains("<SQL><![CDATA[select * from t where a < 1 && b > 2]]></SQL>", File.ReadAllText(file));
            var loaded = GeneratorUtils.LoadConfig(file);
            Assert.Equal(ConnectionString, loaded.ConnectionString);
            Assert.Equal("select * from t where a < 1 && b > 2", loaded.Templates[0].SQL);
            Assert.True(loaded.Templates[0].LoopInSQLResult);
            // Enabled comes back true, and Tip reads (GenBySQL) for this template with SQL.
            Assert.True(loaded.Templates[0].Enabled);
            Assert.Equal("(GenBySQL)", loaded.Templates[0].Tip);
        }

        [Fact]
        public void ValidationReportsMissingValuesAndMissingWorkDir()
        {
            // The folder under _dir is never created, so the WorkDir check fails, and
            // ConnectionString is left unset.
            var config = new GeneratorConfig { WorkDir = Path.Combine(_dir, "missing") };

            // Error shows the ConnectionString message even though WorkDir fails too; the indexer
            // gives the message for one property.
            Assert.Equal("The ConnectionString field is required.", config.Error);
            Assert.Equal("WorkDir is not exists.", config["WorkDir"]);
            Assert.Equal("The FileName field is required.", new TemplateConfig()["FileName"]);
            // A valid config gives an empty string, not null.
            Assert.Equal("", Config().Error);
        }

        [Fact]
        public void TestConnectionRefusesAWrongPassword()
        {
            var config = Config();
            // The first call must succeed with the right password; a null settings path is
            // accepted here.
            new Generator(null, config).TestConnection();
            config.ConnectionString = ConnectionString.Replace("Password=razorgen", "Password=wrong");

            var ex = Assert.ThrowsAny<Exception>(() => new Generator(null, config).TestConnection());
            Assert.Contains("Access denied", ex.Message);
        }

        [Fact]
        public void RunAsyncStopsWhenTheTokenIsCancelled()
        {
            var source = new CancellationTokenSource();
            // Cancels from inside the log handler as soon as schema generation begins, before any
            // table file is written.
            Action<string> cancel = msg => { if (msg == "--GenBySchema Begin--") source.Cancel(); };
            Generator.LogReport += cancel;
            try
            {
                var task = new Generator(null, Config(Template("Name", "x", "{TableName}.txt"))).RunAsync(source.Token);
                // RunAsync hands back a task that has not been started, so the test starts it;
                // Start on a task that is already running would throw.
                task.Start();
                task.Wait();
            }
            finally { Generator.LogReport -= cancel; }

            // The cancellation is logged as an error, and the end line is still written.
            Assert.Contains("Error: The operation was canceled.", _log);
            Assert.Contains("Generate End <<<", _log);
            Assert.Empty(Directory.GetFiles(_dir, "*.txt"));
        }
    }
}
