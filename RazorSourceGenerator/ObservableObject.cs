/*
 * Base class that gives the config objects property-change notification for data binding. It also
 * provides IDataErrorInfo validation driven by the DataAnnotations attributes on their properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Linq;

namespace RazorSourceGenerator
{
    public class ObservableObject : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public virtual string Error
        {
            get
            {
                var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // Without validateAllProperties set to true, TryValidateObject checks only
                // Required attributes, so Error does not report RequiredPathExists failures; those
                // appear only through the indexer.
                Validator.TryValidateObject(this, new ValidationContext(this, null, null), results);

                return (results.Count > 0) ? string.Join(System.Environment.NewLine, results.Select(r => r.ErrorMessage).ToArray()) : "";
            }
        }

        public virtual string this[string columnName]
        {
            get
            {
                ValidationContext context = new ValidationContext(this, null, null);
                context.MemberName = columnName;
                var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // The property is found by name through reflection, and its current value is
                // checked against all of its validation attributes. The messages are joined with
                // newlines, and an empty string means the value is valid.
                Validator.TryValidateProperty(GetType().GetProperty(columnName).GetValue(this, null),
                      context, results);

                if (results.Count > 0)
                {
                    return string.Join(System.Environment.NewLine, results.Select(r => r.ErrorMessage).ToArray());
                }
                else return string.Empty;
            }
        }
        private static ValidationAttribute[] GetValidations(System.Reflection.PropertyInfo property)
        {
            return (ValidationAttribute[])property.GetCustomAttributes(
                      typeof(ValidationAttribute), true);
        }
    }
}
