/*
 * Keeps the open settings-file documents and the active one for the main window, and serves its
 * New, Open, Open Recent, Save, Save As and Exit commands. A successful open or save-as moves that
 * file to the top of the recent list, which is rewritten to a text file in the user's
 * application-data folder and read back when the model is built. The constructor opens one blank
 * document, so ActiveDocument starts non-null. Each command is created on first access and then
 * reused.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RazorSourceGenerator.ViewModel
{
    /// <summary>
    /// The main window's model: the open settings files shown as documents, the active one, and
    /// the File menu with its recent files, which are kept in a text file between sessions.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private const int MAX_RECENT_FILES = 10;
        private const string FILE_FILTER = "Config Files (*.config)|*.config|All Files (*.*)|*.*";
        /// <summary>
        /// One full path per line, newest first, as AddRecentFile writes it.
        /// </summary>
        private static readonly string RecentFilesName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RazorSourceGenerator", "RecentFiles.txt");

        private ConfigViewModel _activeDocument;

        private RelayCommand _newCommand;
        private RelayCommand _openCommand;
        private RelayCommand<string> _openRecentCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _exitCommand;

        public MainViewModel()
        {
            Files = new ObservableCollection<ConfigViewModel>();
            RecentFiles = new ObservableCollection<FileModel>();

            // In design mode, or when the file is missing, the recent list stays empty.
            if (!IsInDesignMode && File.Exists(RecentFilesName))
                ShowRecentFiles(File.ReadAllLines(RecentFilesName));

            // Starts with one unsaved document, so the window does not open empty.
            New();
        }

        public ObservableCollection<ConfigViewModel> Files { get; private set; }

        public ObservableCollection<FileModel> RecentFiles { get; private set; }

        public ConfigViewModel ActiveDocument
        {
            get
            {
                return _activeDocument;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same document
                // again, as a two-way binding may, raises no event.
                if (_activeDocument != value)
                {
                    _activeDocument = value;
                    RaisePropertyChanged("ActiveDocument");
                }
            }
        }

        private void New()
        {
            var document = new ConfigViewModel();
            Files.Add(document);
            ActiveDocument = document;
        }

        private void Open(string fileName)
        {
            try
            {
                // A file that is open already is only activated.
                var document = Files.FirstOrDefault(f => f.ConfigFileName == fileName);
                if (document == null)
                {
                    document = new ConfigViewModel();
                    // Load runs before Add, so a file that fails to load throws into the catch
                    // below and enters neither Files nor the recent list.
                    document.Load(fileName);
                    Files.Add(document);
                }
                ActiveDocument = document;
                // Also runs for a file that is already open, moving it to the top of the recent
                // list.
                AddRecentFile(fileName);
            }
            catch (Exception ex)
            {
                // Failures are shown in a box and not rethrown; if only the recent-file write
                // fails, the document is still open and active.
                Utils.ShowError(ex.Message);
            }
        }

        private void SaveAs()
        {
            // The dialog proposes the document's Name; Cancel leaves the document and the recent
            // list unchanged.
            var dialog = new SaveFileDialog() { Filter = FILE_FILTER, FileName = ActiveDocument.Name };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // If SaveAs throws, the new name does not reach the recent list.
                    ActiveDocument.SaveAs(dialog.FileName);
                    AddRecentFile(dialog.FileName);
                }
                catch (Exception ex)
                {
                    Utils.ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Puts fileName first in the recent files, drops its older entry and keeps the newest
        /// MAX_RECENT_FILES.
        /// </summary>
        private void AddRecentFile(string fileName)
        {
            // Example: with recent A, B, C and fileName B the result is B, A, C; with ten entries
            // and a new name D, D and the first nine old ones remain.
            var fileNames = new[] { fileName }.Concat(RecentFiles.Select(f => f.FullPath).Where(f => f != fileName))
                .Take(MAX_RECENT_FILES).ToArray();
            ShowRecentFiles(fileNames);

            // Needed on the first save, since WriteAllLines throws when the folder does not exist;
            // an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(RecentFilesName));
            // An exception here reaches the catch of Open or SaveAs and is shown as an error.
            File.WriteAllLines(RecentFilesName, fileNames);
        }

        private void ShowRecentFiles(string[] fileNames)
        {
            // Index counts from 1 in list order, and FileName keeps only the last part of the
            // path.
            RecentFiles.Clear();
            for (var i = 0; i < fileNames.Length; i++)
                RecentFiles.Add(new FileModel() { Index = i + 1, FullPath = fileNames[i], FileName = Path.GetFileName(fileNames[i]) });
        }

        #region Command API

        public RelayCommand NewCommand
        {
            get
            {
                // Created once and cached, so every binding gets the same command object.
                if (_newCommand == null)
                    _newCommand = new RelayCommand(New);

                return _newCommand;
            }
        }

        public RelayCommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    _openCommand = new RelayCommand(() =>
                    {
                        var dialog = new OpenFileDialog() { Filter = FILE_FILTER };
                        // Cancel in the dialog opens nothing.
                        if (dialog.ShowDialog() == true) Open(dialog.FileName);
                    });
                }

                return _openCommand;
            }
        }

        public RelayCommand<string> OpenRecentCommand
        {
            get
            {
                if (_openRecentCommand == null)
                    _openRecentCommand = new RelayCommand<string>(Open);

                return _openRecentCommand;
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(() =>
                    {
                        // Nothing to save when no document is active.
                        if (ActiveDocument == null) return;
                        // A new settings file has no file yet, so it is saved under a chosen name.
                        if (!File.Exists(ActiveDocument.ConfigFileName))
                        {
                            // File.Exists is false for a null or empty ConfigFileName, and for a
                            // file deleted since it was opened; both go through Save As.
                            SaveAs();
                            return;
                        }
                        try
                        {
                            ActiveDocument.Save();
                        }
                        catch (Exception ex)
                        {
                            Utils.ShowError(ex.Message);
                        }
                    });
                }

                return _saveCommand;
            }
        }

        public RelayCommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(() =>
                    {
                        // Does nothing when no document is active.
                        if (ActiveDocument != null) SaveAs();
                    });
                }

                return _saveAsCommand;
            }
        }

        public RelayCommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                    _exitCommand = new RelayCommand(() => Application.Current.Shutdown());

                return _exitCommand;
            }
        }

        #endregion
    }
}
