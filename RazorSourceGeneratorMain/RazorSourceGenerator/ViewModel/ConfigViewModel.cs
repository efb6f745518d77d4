/*
 * Backs a configuration pane: it holds one GeneratorConfig with its file name, tracks unsaved
 * edits and exposes commands for editing, running and inspecting it. Load builds the config,
 * either new or read from a file, hooks property and collection events so that edits set IsDirty,
 * and creates a Generator from it. Save, SaveAs and the commands all act on that same config and
 * generator. RunCommand starts the generator on a background task with a cancellation token that
 * StopCommand cancels, and IsRunning with its inverse IsUIEnabled tells the UI when a run is
 * active. Schema data read from the database is cached in a SchemaInfoViewModel until the
 * connection string changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading;
using System.IO;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.ComponentModel.DataAnnotations;

namespace RazorSourceGenerator.ViewModel
{
    public class ConfigViewModel : PaneViewModel
    {
        /// <summary>
        /// Rebuilt by every Load from the current file name and config, so a loaded or saved-as
        /// file gets a generator for its own settings; it is also handed to the schema view-model.
        /// </summary>
        private Generator _generator;

        private GeneratorConfig _config;
        private string _configFileName;
        private string CAPTION = "RazorSourceGenerator";

        private bool _isRunning = false;
        /// <summary>
        /// Set through the change handlers and cleared by Load and Save; it drives the "*" in Title
        /// and TitleAlias.
        /// </summary>
        private bool _isDirty = false;
        /// <summary>
        /// Set when ConnectionString changes and cleared once ShowSchemaInfoCommand reloads the
        /// schema, so cached schema data is not reused for a different connection.
        /// </summary>
        private bool _isConnectionChanged = false;

        /// <summary>
        /// Created fresh for each run; StopCommand cancels whichever run started last.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// The continuation of the last run; it ends once that run has ended and cleared IsRunning.
        /// </summary>
        private System.Threading.Tasks.Task _runTask;

        private int _selectedTemplateIndex;

        /// <summary>
        /// One instance is reused for every folder selection.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog _folderBrowserDialog;
        private SchemaInfoView _schemaInfoView = null;
        /// <summary>
        /// Cached schema data, kept across dialog openings; it is replaced when the connection
        /// changes and dropped on a load error.
        /// </summary>
        private SchemaInfoViewModel _schemaInfo;

        #region Commands

        /// <summary>
        /// Each command below is created on the first read of its property, and the same instance
        /// is returned afterwards.
        /// </summary>
        private RelayCommand _selectFolderCommand;
        private RelayCommand _openConnStrHelpCommand;
        private RelayCommand _runCommand;
        private RelayCommand _stopCommand;
        private RelayCommand<string> _openFileCommand;
        private RelayCommand<string> _openFolderCommand;
        private RelayCommand<TemplateConfig> _openSQLEditorCommand;
        private RelayCommand _addTemplateCommand;
        private RelayCommand<TemplateConfig> _deleteTemplateCommand;
        private RelayCommand _testConnectionCommand;
        private RelayCommand _showSchemaInfoCommand;

        #endregion

        #region Properties

        public SchemaInfoViewModel SchemaInfoViewModel
        {
            get
            {
                return _schemaInfo;
            }
            set
            {
                if (_schemaInfo != value)
                {
                    _schemaInfo = value;
                    RaisePropertyChanged("SchemaInfoViewModel");
                }
            }
        }

        public string Name
        {
            get
            {
                // For a full path only the last segment is returned, e.g. "C:\cfg\web.xml" gives
                // "web.xml"; the untitled name comes back as it is.
                return Path.GetFileName(_configFileName);
            }
        }

        public string Title
        {
            get
            {
                // A name longer than 30 characters is cut to its first 30 plus "...", so a
                // 45-character path shows 33 characters. The format gives "name * -
                // RazorSourceGenerator" when dirty and "name  - RazorSourceGenerator", with two
                // spaces, when clean.
                var title = _configFileName;
                if (title == null) title = "";
                if (title.Length > 30) title = title.Substring(0, 30) + "...";
                var caption =  string.Format("{0} {1} - {2}", title, _isDirty ? "*" : "", CAPTION);
                // Reading Title also announces a TitleAlias change, so a binding on TitleAlias
                // refreshes whenever a Title notification makes its binding re-read.
                RaisePropertyChanged("TitleAlias");
                return caption;
            }
        }

        public string TitleAlias
        {
            get
            {
                // Shows the file name plus "*" when dirty; CAPTION appears only when the file name
                // is null or empty.
                return !string.IsNullOrEmpty(_configFileName) ?
                    string.Format("{0} {1}", Name, _isDirty ? "*" : "")
                    : CAPTION;
            }
        }

        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                // The Title notification is raised even when the value is unchanged, and no
                // IsDirty notification is raised.
                _isDirty = value;
                RaisePropertyChanged("Title");
            }
        }

        public string ConfigFileName
        {
            get
            {
                return _configFileName;
            }
            set
            {
                if (_configFileName != value)
                {
                    _configFileName = value;
                    RaisePropertyChanged("ConfigFileName");
                    RaisePropertyChanged("Name");
                    RaisePropertyChanged("Title");
                }
            }
        }

        public GeneratorConfig GeneratorConfig
        {
            get
            {
                return _config;
            }
            set
            {
                // Replacing the config does not move any event handlers; Load attaches them after
                // setting it.
                _config = value;
                RaisePropertyChanged("GeneratorConfig");
            }
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                // IsUIEnabled is notified too, because it is computed from _isRunning and raises
                // nothing itself.
                if (!_isRunning.Equals(value))
                {
                    _isRunning = value;
                    RaisePropertyChanged("IsRunning");
                    RaisePropertyChanged("IsUIEnabled");
                }
            }
        }

        public bool IsUIEnabled
        {
            get { return !_isRunning; }
        }

        public System.Windows.Visibility UIVisibility
        {
            // Always Hidden, whatever the state.
            get { return Visibility.Hidden; }
        }

        public int SelectedTemplateIndex
        {
            get
            {
                return _selectedTemplateIndex;
            }
            set
            {
                _selectedTemplateIndex = value;
                RaisePropertyChanged("SelectedTemplateIndex");
            }
        }
        #endregion

        public ConfigViewModel()
        {
            // Design mode gets fixed sample data so the designer can render bindings without files
            // or a database; no generator or folder dialog is created in that branch.
            if (IsInDesignMode)
            {
                _config = new GeneratorConfig()
                {
                    ConnectionString = "test db",
                    TableNames = "TableNames",
                    TableCatalog = "TableCatalog",
                    TableType = "TableType",
                    WorkDir = "WorkDir",
                    TableFilter = "TableFilter",
                    TableSchema = "Schema",
                    CommentSchema = "CommentSchema",
                    Templates = new System.Collections.ObjectModel.ObservableCollection<TemplateConfig>()
                    {
                        new TemplateConfig()
                        {
                            Name = "name1",
                            OutputFileName = "filename1",
                            Enabled = true,
                            Encoding = "utf-8 without signature",
                            FileName = "filename2",
                            Append = false,
                            ClearOutputDir = true
                        }
                    }
                };

                IsRunning = false;
            }
            else
            {
                // At run time the pane starts with a fresh untitled config.
                Load();

                _folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            }
        }

        /// <summary>
        /// A null name creates an empty config called "Untitiled"; otherwise the config is read
        /// from the file through GeneratorUtils.LoadConfig.
        /// </summary>
        public void Load(string fileName = null)
        {
            if (fileName == null)
            {
                GeneratorConfig = new GeneratorConfig();
                ConfigFileName = "Untitiled";
            }
            else
            {
                GeneratorConfig = GeneratorUtils.LoadConfig(fileName);
                ConfigFileName = fileName;
            }

            // Reset after the new config is in place; the handlers are attached only below, so
            // building or reading the config does not mark it dirty.
            IsDirty = false;
            IsRunning = false;

            GeneratorConfig.PropertyChanged += GeneratorConfig_PropertyChanged;
            // Templates present now get a property handler here; templates added later get it in
            // Templates_CollectionChanged.
            GeneratorConfig.Templates.CollectionChanged += Templates_CollectionChanged;

            foreach (var item in GeneratorConfig.Templates)
                item.PropertyChanged += GeneratorConfig_PropertyChanged;

            // A new generator is built for every load, so it always works on the config just
            // loaded.
            _generator = new Generator(ConfigFileName, GeneratorConfig);

            // Selects the first template, even when the list is empty.
            SelectedTemplateIndex = 0;
        }

        #region Events

        void Templates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removes and resets, which still mark the config dirty.
            if (e.NewItems != null)
                foreach (TemplateConfig item in e.NewItems)
                    item.PropertyChanged += GeneratorConfig_PropertyChanged;

            IsDirty = true;
        }

        void GeneratorConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Flags the schema cache as outdated for ShowSchemaInfoCommand.
            if(e.PropertyName == "ConnectionString")
                _isConnectionChanged = true;

            IsDirty = true;
        }

        #endregion

        public void Save(string fileName = null)
        {
            // A null name keeps the current file name, so Save() overwrites the loaded file; a
            // name given here also becomes the pane's file name and updates Title.
            ConfigFileName = fileName == null ? _configFileName : fileName;

            GeneratorUtils.SaveConfig(_config, ConfigFileName);
            IsDirty = false;
        }

        /// <summary>
        /// Saves the config under a new file whose folder becomes the new WorkDir; when
        /// copyTemplate is set, each template file is first resolved against the old WorkDir and
        /// the new folder by GeneratorUtils.GetActualFileName and copied across.
        /// </summary>
        public void SaveAs(string fileName, bool copyTemplate = true)
        {
            var dirName = Path.GetDirectoryName(fileName);

            if (copyTemplate)
            {
                foreach (var item in _config.Templates)
                {
                    var srcTemplateFile = GeneratorUtils.GetActualFileName(_config.WorkDir, item.FileName);

                    var targetTemplateFile = GeneratorUtils.GetActualFileName(dirName, item.FileName);
                    var targetDir = Path.GetDirectoryName(targetTemplateFile);

                    if (!Directory.Exists(targetDir))
                        Directory.CreateDirectory(targetDir);
                    // A template that is already in place (same folder, or a rooted path) is not
                    // copied. File.Copy without overwrite throws if another target exists. That
                    // stops SaveAs before WorkDir changes or anything is saved.
                    if (!string.Equals(Path.GetFullPath(srcTemplateFile), Path.GetFullPath(targetTemplateFile), StringComparison.OrdinalIgnoreCase))
                        File.Copy(srcTemplateFile, targetTemplateFile);
                }
            }

            // Templates with relative names now resolve against the new folder, where the copies
            // were placed.
            _config.WorkDir = dirName;

            // Save writes under the new name, then Load reads it back, which replaces
            // GeneratorConfig, rebuilds the generator and hooks the change handlers onto the
            // reloaded objects.
            Save(fileName);
            Load(fileName);
        }

        public bool Validate()
        {
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // This overload of TryValidateObject checks only [Required] attributes, not range or
            // length rules.
            var isValid = Validator.TryValidateObject(_config, new ValidationContext(_config, null, null), results);

            if (isValid)
                isValid = _config.Templates.ToList().All(t => Validator.TryValidateObject(t, new ValidationContext(t, null, null), results));

            if (!isValid)
            {
                Utils.ShowError("Invalid Input, please modify and try again.");
                return false;
            }
            else
                return true;
        }

        #region Command API

        public RelayCommand SelectFolderCommand
        {
            get
            {
                if (_selectFolderCommand == null)
                {
                    _selectFolderCommand = new RelayCommand(() =>
                        {
                            var result = _folderBrowserDialog.ShowDialog();

                            if (result == DialogResult.OK)
                            {
                                // Trailing backslashes are trimmed before comparing, so "C:\work\"
                                // and "C:\work" count as the same folder; a null WorkDir counts as
                                // empty and triggers no warning.
                                var oldDir = _config.WorkDir != null ? _config.WorkDir.TrimEnd('\\') : "";
                                _config.WorkDir = _folderBrowserDialog.SelectedPath;

                                if (!string.IsNullOrEmpty(oldDir) && oldDir != _config.WorkDir)
                                {
                                    Utils.ShowWarn("WorkDir has been changed.");

                                    // Relative template paths were resolved against the old
                                    // WorkDir, so each is rooted there to keep pointing at the
                                    // same file; e.g. oldDir C:\a with templates\t.txt becomes
                                    // C:\a\templates\t.txt.
                                    foreach (var template in _config.Templates)
                                    {
                                        //把相对路径设置为绝对路径
                                        if(!Path.IsPathRooted(template.FileName))
                                            template.FileName = Path.Combine(oldDir, template.FileName);
                                    }
                                }



                            }
                        });
                }

                return _selectFolderCommand;
            }
        }

        public RelayCommand OpenConnStrHelpCommand
        {
            get
            {
                if (_openConnStrHelpCommand == null)
                {
                    _openConnStrHelpCommand = new RelayCommand(() =>
                    {
                        ConnectionStringHelp help = new ConnectionStringHelp();
                        help.Owner = System.Windows.Application.Current.MainWindow;
                        var dialogResult = help.ShowDialog();

                        // ShowDialog returns a nullable bool, and only an explicit true copies the
                        // chosen connection string.
                        if (dialogResult.HasValue && dialogResult.Value)
                        {
                            _config.ConnectionString = help.SelectedConnectionString;
                        }
                    });
                }

                return _openConnStrHelpCommand;
            }
        }

        public RelayCommand RunCommand
        {
            get
            {
                if (_runCommand == null)
                {
                    _runCommand = new RelayCommand(() =>
                        {
                            // A stopped run that has not ended yet still works on the generator,
                            // so no second run starts beside it.
                            if (_runTask != null && !_runTask.IsCompleted) return;
                            if (!Validate()) return;

                            // Set before the task starts so the UI disables editing at once.
                            IsRunning = true;
                         
                            _cancelTokenSource = new CancellationTokenSource();

                            // Start is called on this task below, so RunAsync must return it
                            // unstarted; the continuation is attached before the run begins.
                            var task = _generator.RunAsync(_cancelTokenSource.Token);

                            // Without options the continuation runs whether the run completes,
                            // faults or is cancelled, so IsRunning is cleared in each case, and
                            // _runTask completes only after that.
                            _runTask = task.ContinueWith(t =>
                            {
                                IsRunning = false;
                                
                            });

                            task.Start();

                        });
                }

                return _runCommand;
            }
        }

        public RelayCommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                {
                    _stopCommand = new RelayCommand(() =>
                        {
                            if (_cancelTokenSource != null)
                            {
                                // Cancel(true) lets an exception from a registered callback
                                // surface here at once instead of being aggregated.
                                _cancelTokenSource.Cancel(true);
                                // Cleared at once so the UI re-enables, even though the run may
                                // still be ending.
                                IsRunning = false;
                            }
                        });
                }

                return _stopCommand;
            }
        }

        public RelayCommand<string> OpenFileCommand
        {
            get
            {
                if (_openFileCommand == null)
                {
                    _openFileCommand = new RelayCommand<string>(filename =>
                    {

                        // An empty name or a missing WorkDir only shows an error; nothing is
                        // created.
                        if (string.IsNullOrEmpty(filename))
                        {
                            Utils.ShowError("FileName is empty.");
                        }
                        else if (string.IsNullOrEmpty(_config.WorkDir) || !Directory.Exists(_config.WorkDir))
                        {
                            Utils.ShowError("WorkDir is empty or not exists.");
                        }
                        else
                        {
                            // The name is resolved against WorkDir by
                            // GeneratorUtils.GetActualFileName; a missing folder and an empty file
                            // are created so that Notepad opens an existing file.
                            filename = GeneratorUtils.GetActualFileName(_config.WorkDir, filename);

                            var dir = Path.GetDirectoryName(filename);

                            if (!Directory.Exists(dir))
                                Directory.CreateDirectory(dir);

                            if (!File.Exists(filename))
                                File.WriteAllText(filename, "");

                            // The path is quoted so that a path with spaces stays one argument.
                            System.Diagnostics.Process.Start("notepad.exe", "\"" + GeneratorUtils.GetActualFileName(_config.WorkDir, filename) + "\"");
                        }
                    });
                }

                return _openFileCommand;
            }
        }

        public RelayCommand<string> OpenFolderCommand
        {
            get
            {
                if (_openFolderCommand == null)
                {
                    _openFolderCommand = new RelayCommand<string>(folder =>
                    {
                        if (string.IsNullOrEmpty(folder))
                        {
                            Utils.ShowError("FileName is empty.");
                        }
                        else if (string.IsNullOrEmpty(_config.WorkDir) || !Directory.Exists(_config.WorkDir))
                        {
                            Utils.ShowError("WorkDir is empty or not exists.");
                        }
                        else
                        {
                            // A relative entry is treated as a file path: its folder part is
                            // joined to WorkDir and created if missing, e.g. output\some_file_name
                            // opens WorkDir\output.
                            if (!Path.IsPathRooted(folder))
                            {
                                folder = Path.Combine(_config.WorkDir, Path.GetDirectoryName(folder));
                                if (!Directory.Exists(folder))
                                    Directory.CreateDirectory(folder);
                            }
                            else if(folder != _config.WorkDir)
                            {
                                // A rooted path other than WorkDir is taken as a file, and its
                                // parent folder is opened; WorkDir itself opens as it is.
                                folder = Path.GetDirectoryName(folder);
                            }
                           
                            System.Diagnostics.Process.Start("Explorer.exe", "\"" + folder + "\"");
                        }
                    });
                }

                return _openFolderCommand;
            }
        }
        
        public RelayCommand<TemplateConfig> OpenSQLEidtorCommand
        {
            get
            {
                if (_openSQLEditorCommand == null)
                {
                    _openSQLEditorCommand = new RelayCommand<TemplateConfig>(item =>
                    {
                        // A new dialog each time, prefilled from the template; edits are copied
                        // back only on OK, so Cancel leaves the template untouched.
                        SQLEidtor sqlEditor = new SQLEidtor();
                        sqlEditor.Owner = System.Windows.Application.Current.MainWindow;

                        sqlEditor.txtSQL.Text = item.SQL;
                        sqlEditor.chkLoopInSQLResult.IsChecked = item.LoopInSQLResult;
                        
                        var dialogResult = sqlEditor.ShowDialog();
                        
                        if (dialogResult.HasValue && dialogResult.Value)
                        {
                            item.SQL = sqlEditor.txtSQL.Text;
                            item.LoopInSQLResult = sqlEditor.chkLoopInSQLResult.IsChecked.Value;
                        }
                    });
                }

                return _openSQLEditorCommand;
            }
        }

        public RelayCommand AddTemplateCommand
        {
            get
            {
                if (_addTemplateCommand == null)
                {
                    _addTemplateCommand = new RelayCommand(() =>
                        {
                            // Count is read before Add, so with two templates the new one is
                            // template_3 with the file templates\template_3.txt. Adding raises
                            // CollectionChanged, which hooks the new item and marks the config
                            // dirty.
                            _config.Templates.Add(new TemplateConfig()
                            {
                                Name = "template_" + (_config.Templates.Count + 1),
                                Encoding = "utf-8 without signature",
                                FileName = "templates\\template_" + (_config.Templates.Count + 1) + ".txt",
                                OutputFileName = "output\\some_file_name"
                            });

                            // Selects the template just added, which is last in the list.
                            SelectedTemplateIndex = _config.Templates.Count - 1;
                        });
                }

                return _addTemplateCommand;
            }
        }

        public RelayCommand<TemplateConfig> DeleteItemCommand
        {
            get
            {
                if (_deleteTemplateCommand == null)
                {
                    _deleteTemplateCommand = new RelayCommand<TemplateConfig>(item =>
                        {
                            // The name fills the {0} placeholder of the message.
                            var result = Utils.ShowConfirmOKCancel("Delete this template \"{0}\" ?", item.Name);

                            if (result == System.Windows.MessageBoxResult.OK)
                            {
                                _config.Templates.Remove(item);

                                // Selection moves back one place, clamped at 0; e.g. deleting with
                                // index 2 selected selects 1, and with 0 selected it stays at 0.
                                var index = SelectedTemplateIndex - 1;
                                if (index < 0) index = 0;
                                SelectedTemplateIndex = index;
                            }
                        });
                }

                return _deleteTemplateCommand;
            }
        }

        public RelayCommand TestConnectionCommand
        {
            get
            {
                if (_testConnectionCommand == null)
                {
                    _testConnectionCommand = new RelayCommand(() =>
                        {
                            try
                            {
                                // Any exception from the connection test, whatever its type, is
                                // shown as its message instead of escaping the command.
                                _generator.TestConnection();
                                Utils.ShowInfo("Connected Successfully.");
                            }
                            catch (Exception ex)
                            {
                                Utils.ShowError(ex.Message);
                            }
                        });
                }

                return _testConnectionCommand;
            }
        }

        public RelayCommand ShowSchemaInfoCommand
        {
            get
            {
                if (_showSchemaInfoCommand == null)
                {
                    _showSchemaInfoCommand = new RelayCommand(() =>
                        {
                            try
                            {

                                // The view is new on every opening, but its data context is the
                                // cached _schemaInfo, so checked tables and loaded details persist
                                // between openings.
                                _schemaInfoView = new SchemaInfoView();
                                _schemaInfoView.Owner = System.Windows.Application.Current.MainWindow;

                                // The schema is read from the database only on first use or after
                                // ConnectionString has changed.
                                if (_schemaInfo == null || _isConnectionChanged )
                                {
                                    _schemaInfo = new SchemaInfoViewModel(this._generator);
                                    _schemaInfo.Load();
                                    _isConnectionChanged = false;
                                }

                                _schemaInfoView.DataContext = _schemaInfo;
                                var dialogResult = _schemaInfoView.ShowDialog();

                                // On OK the checked tables become a comma-separated list, e.g.
                                // Orders and Customers give "Orders,Customers"; Cancel leaves
                                // TableNames unchanged.
                                if (_schemaInfo.TableSchemas != null && dialogResult.HasValue && dialogResult.Value)
                                    _config.TableNames = string.Join(",", _schemaInfo.TableSchemas.Where(t => t.IsChecked).Select(t => t.TableName).ToArray());
                            }
                            catch (Exception ex)
                            {
                                Utils.ShowError(ex.Message);
                                // Dropping the cache forces a fresh load on the next opening.
                                _schemaInfo = null;
                            }
                        });
                }

                return _showSchemaInfoCommand;
            }
        }

        #endregion
    }
}
