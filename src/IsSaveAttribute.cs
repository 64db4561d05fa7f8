// Ignore Spelling: Sav

using System;

namespace peldeTec
{
    /// <summary>
    /// Marks which properties SqlDB writes. A non-empty SaveTable limits the property to table
    /// names containing that text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field,
    AllowMultiple = false, Inherited = true)]
    public sealed class IsSaveAttribute : Attribute
    {
        public string SaveTable = string.Empty;

        public IsSaveAttribute() 
        {

        }

        public IsSaveAttribute(string saveTable) 
        {
            SaveTable = saveTable;    
        }
    }
}
