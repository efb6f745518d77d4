/*
 * Validation attribute that accepts null or empty text and otherwise requires an existing
 * directory, naming the property in its error message.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace RazorSourceGenerator
{
    class RequiredPathExistsAttribute : ValidationAttribute
    {

        public override bool IsValid(object value)
        {
            var path = value as string;
            if (string.IsNullOrEmpty(path)) return true;
            else if (Directory.Exists(path)) return true;
            else return false;
        }
        public override string FormatErrorMessage(string name)
        {
         
            return string.Format("{0} is not exists.", name);
        }
    }
}
