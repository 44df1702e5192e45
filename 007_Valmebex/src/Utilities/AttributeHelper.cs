using System;
using System.Linq;
using System.Reflection;


namespace Valmebex.Utilities
{
    /// <summary>
    /// Helper class for retrieving attributes from various sources.
    /// </summary>
    public class AttributeHelper
    {        
        /// <summary>
        /// Finds the attribute on the enum field named by the value. A value that is not a defined
        /// member has no field, so GetField returns null and this throws.
        /// </summary>
        public static T GetEnumValueAttribute<T>(Enum enumValue) where T : Attribute
        {
            return enumValue.GetType()
                .GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(T), true)
                .OfType<T>()
                .FirstOrDefault();
        }        
    }
}
