/*
 * Lists the database tables for the schema dialog. Load asks the shared Generator for the schema
 * table and adds one TableSchemaViewModel per row, and each table's details are loaded only when
 * that table is first selected.
 */
using System.Collections.ObjectModel;
using System.Data;
using GalaSoft.MvvmLight;

namespace RazorSourceGenerator.ViewModel
{
    public class SchemaInfoViewModel : ViewModelBase
    {
        private Generator _generator;

        public SchemaInfoViewModel(Generator generator)
        {
            _generator = generator;
            TableSchemas = new ObservableCollection<TableSchemaViewModel>();
        }

        public ObservableCollection<TableSchemaViewModel> TableSchemas { get; set; }
        private TableSchemaViewModel _selectedTableSchema;

        public TableSchemaViewModel SelectedTableSchema
        {
            get
            {
                return _selectedTableSchema;
            }
            set
            {
                if (_selectedTableSchema != value)
                {
                    _selectedTableSchema = value;

                    // Details load lazily on first selection; once TableSchema is set, selecting
                    // the table again does not reload it.
                    if (_selectedTableSchema != null && _selectedTableSchema.TableSchema == null)
                    {
                        _selectedTableSchema.Load();
                    }

                    RaisePropertyChanged("SelectedTableSchema");
                }
            }
        }

        public void Load()
        {
            var dt = _generator.GetDbSchema(true);

            foreach (DataRow row in dt.Rows)
            {
                // Rows are appended to the existing list, each named from its TABLE_NAME column.
                TableSchemas.Add(new TableSchemaViewModel(_generator, row["TABLE_NAME"].ToString()));
            }
        }
    }
}
