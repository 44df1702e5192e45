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
                .GetField(GetEnumName(enumValue))
                .GetCustomAttributes(typeof(T), true)
                .OfType<T>()
                .FirstOrDefault();
        }        

        /// <summary>
        /// The name a value is declared under first; ToString may give any of the names that
        /// share the value.
        /// </summary>
        internal static string GetEnumName(Enum enumValue)
        {
            return enumValue.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.GetValue(null).Equals(enumValue))
                .Select(f => f.Name)
                .DefaultIfEmpty(enumValue.ToString())
                .First();
        }
    }
}
