/*
 * Holds the generator's settings as bindable objects that XmlSerializer maps to and from a
 * RazorGeneratorConfig document. The document has one GeneratorConfig with the connection, work
 * directory and table-selection strings, plus a list of TemplateConfig entries. Each setter stores
 * the value and raises PropertyChanged through ObservableObject only when the value differs, so a
 * bound view refreshes once per real change. The Required and RequiredPathExists attributes are
 * the rules that ObservableObject's validation reads.
 */
using System.ComponentModel.DataAnnotations;

using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace RazorSourceGenerator
{
    /// <summary>
    /// The root element name differs from the class name, so a saved file must use
    /// RazorGeneratorConfig as its top element.
    /// </summary>
    [XmlRoot(ElementName="RazorGeneratorConfig")]
    public class GeneratorConfig : ObservableObject
    {
        string _connectionString;
        string _workDir;
        string _tableSchema;
        string _tableCatalog;
        string _tableType;
        string _tableNames;
        string _tableFilter;
        string _commentSchema;

        public GeneratorConfig()
        {
            // Created here so that a config built in code, or loaded from a file without a
            // Templates element, has an empty template list rather than null.
            Templates = new ObservableCollection<TemplateConfig>();
        }
        /// <summary>
        /// Empty text passes RequiredPathExists, so Required is what rejects a missing value; a
        /// non-empty value must name an existing directory.
        /// </summary>
        [RequiredPathExists]
        [Required()]
        public string WorkDir
        {
            // Relative forms are resolved against the process's current directory at the time of
            // the first read. The result is written back into the field without raising
            // PropertyChanged. "." becomes the current directory itself, and with a current
            // directory of C:\gen the value ".\out" becomes C:\gen\out. Only these two forms are
            // handled; other relative paths stay as given. Because the field is rewritten, saving
            // the config after a read stores the absolute path.
            get {
                if (_workDir == ".") _workDir = System.Environment.CurrentDirectory;
                else if (_workDir != null && _workDir.StartsWith(".\\")) _workDir =  System.IO.Path.Combine(System.Environment.CurrentDirectory,_workDir.Substring(2));
                return _workDir;
            }
            set {
                if (_workDir != value) {
                    _workDir = value;
                    RaisePropertyChanged("WorkDir");
                }
            }
        }
        [Required()]
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                if(_connectionString != value){
                    _connectionString = value;
                    RaisePropertyChanged("ConnectionString");
                }
            }
        }
        public string TableSchema { get { return _tableSchema; } set {if(_tableSchema != value){_tableSchema = value; RaisePropertyChanged("TableSchema");} } }
        public string CommentSchema { get { return _commentSchema; } set {if(_commentSchema != value){_commentSchema = value; RaisePropertyChanged("CommentSchema");} } }
        public string TableCatalog { get { return _tableCatalog; } set {if(_tableCatalog != value){_tableCatalog = value; RaisePropertyChanged("TableCatalog");} } }
        public string TableType { get { return _tableType; } set {if(_tableType != value){_tableType = value; RaisePropertyChanged("TableType");} } }
        public string TableNames { get { return _tableNames; } set {if(_tableNames != value){_tableNames = value; RaisePropertyChanged("TableNames");} } }
        public string TableFilter { get { return _tableFilter; } set {if(_tableFilter != value){_tableFilter = value; RaisePropertyChanged("TableFilter");} } }
        /// <summary>
        /// Each template is written as a Template element inside the Templates element.
        /// </summary>
        [XmlArrayItem(ElementName="Template",Type=typeof(TemplateConfig))]
        public ObservableCollection<TemplateConfig> Templates { get; set; }
    }
    /// <summary>
    /// One entry of the Templates list; Tip and TipSQL are derived display text and are left out of
    /// the XML.
    /// </summary>
    public class TemplateConfig : ObservableObject
    {
        string _name;
        string _fileName;
        string _outputFileName;

        string _sql;
        bool _loopInSQLResult;
        bool _enabled;
        bool _clearOutputDir;
        bool _append;
        bool _isIncluding;
        string _encoding;

        public TemplateConfig()
        {
            // Enabled starts true, so a template element with no Enabled value loads as enabled,
            // while the other flags default to false.
            _enabled = true;
        }
        [XmlAttribute]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }
        [Required()]
        public string FileName { get {
            return _fileName;
        }
        set {
            if(_fileName != value){
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }}
        /// <summary>
        /// Tip depends on this flag, so its change is announced as well.
        /// </summary>
        public bool IsIncluding { get { return _isIncluding; } set { if (_isIncluding != value) { _isIncluding = value; RaisePropertyChanged("Tip"); RaisePropertyChanged("IsIncluding"); } } }
        public string OutputFileName { get {
            return _outputFileName;
        }
        set {
            if(_outputFileName != value){
                _outputFileName = value;
                RaisePropertyChanged("OutputFileName");
            }
        }}
        /// <summary>
        /// SQL is not serialized under its own name; SQLNode carries the text instead. Changing SQL
        /// also raises Tip and TipSQL, whose text depends on whether SQL is empty.
        /// </summary>
        [XmlIgnore]
        public string SQL
        {
            get
            {
                return _sql;
            }
            set
            {
                if (_sql != value)
                {
                    _sql = value;
                    RaisePropertyChanged("SQL");
                    RaisePropertyChanged("Tip");
                    RaisePropertyChanged("TipSQL");
                }
            }
        }


        public bool LoopInSQLResult
        {
            get
            {
                return _loopInSQLResult;
            }
            set
            {
                if (_loopInSQLResult != value)
                {
                    _loopInSQLResult = value;
                    RaisePropertyChanged("LoopInSQLResult");
                }
            }
        }
        /// <summary>
        /// Serialized as the element named SQL in place of the SQL property. The getter wraps the
        /// text in a CDATA section made from a throwaway XmlDocument, so characters such as &lt;
        /// and &amp; are saved without escaping. The setter copies the node's Value back through
        /// SQL, so loading raises the same notifications as an edit. A null node clears SQL.
        /// </summary>
        [XmlElement("SQL")]
        public System.Xml.XmlNode SQLNode
        {
            get {
                var doc = new System.Xml.XmlDocument();
                return doc.CreateCDataSection(SQL);
            }
            set {
                if (value != null)
                {
                    SQL = value.Value;
                    
                }
                else {
                    SQL = null;
                }
            }
        }
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged("Enabled");
                }
            }
        }
        public bool ClearOutputDir
        {
            get
            {
                return _clearOutputDir;
            }
            set
            {
                if (_clearOutputDir != value)
                {
                    _clearOutputDir = value;
                    RaisePropertyChanged("ClearOutputDir");
                }
            }
        }
        public bool Append
        {
            get
            {
                return _append;
            }
            set
            {
                if (_append != value)
                {
                    _append = value;
                    RaisePropertyChanged("Append");
                }
            }
        }
        public string Encoding { get { return _encoding; } set { if (_encoding != value) { _encoding = value; RaisePropertyChanged("Encoding"); } } }
        [XmlIgnore]
        public string Tip { get {
            // IsIncluding takes precedence over SQL: an including template shows (Including)
            // whatever its SQL is. Otherwise, null or empty SQL gives (GenBySchema), and any other
            // text gives (GenBySQL).
            if (_isIncluding) return "(Including)";
            return string.IsNullOrEmpty(_sql) ? "(GenBySchema)":"(GenBySQL)"; } private set { } }
        /// <summary>
        /// Reports only whether SQL is set, not its text.
        /// </summary>
        [XmlIgnore]
        public string TipSQL { get { return string.IsNullOrEmpty(_sql) ? "SQL(null)" : "SQL(...)"; } private set { } }
    }
}
