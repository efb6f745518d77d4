/*
 * Holds one table or view name for the schema dialog, with a checked flag that raises change
 * notification, and fetches the table's column schema from the shared Generator only when Load is
 * called; until then TableSchema is null.
 */
using System.Data;
using GalaSoft.MvvmLight;

namespace RazorSourceGenerator.ViewModel
{
    /// <summary>
    /// One table or view in the schema info dialog: whether it is checked for TableNames, and its
    /// column schema, loaded on demand.
    /// </summary>
    public class TableSchemaViewModel : ViewModelBase
    {
        private Generator _generator;
        private bool _isChecked;
        private DataTable _tableSchema;

        public TableSchemaViewModel(Generator generator, string tableName)
        {
            _generator = generator;
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        public DataTable TableSchema
        {
            get
            {
                return _tableSchema;
            }
            private set
            {
                _tableSchema = value;
                RaisePropertyChanged("TableSchema");
            }
        }

        public void Load()
        {
            // Each call asks the generator again and replaces the table, raising a change even for
            // identical data, since the setter does not compare values.
            TableSchema = _generator.GetColumnSchemasBase(TableName);
        }
    }
}
