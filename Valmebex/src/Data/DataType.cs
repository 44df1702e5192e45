/*
 * Wraps a DataTypeEnum value so it can show and parse a localised description. Descriptions come
 * from the Language resource manager under a key built from the enum value's name, with a
 * bracketed upper-case name as the fallback when no text exists. Implicit conversions let the
 * wrapper and the bare enum stand in for each other, and equality and hashing follow the wrapped
 * value only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Resources;
using System.Reflection;
using Valmebex.Data;
using Valmebex.Utilities;

namespace Valmebex.Data
{
    /// <summary>
    /// DataType strings are now taken from a RESX file in the ElmeTia project.
    /// To add a new data type, insert it into the enumeration and then add a string to the resx file.
    /// This class will automatically retrieve the string for the currently housed DataTypeEnum value.
    /// </summary>
    public class DataType
    {
        private DataTypeEnum m_DateTypeEnum = DataTypeEnum.Unknown;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DalleRex.CommonData.Language", Assembly.GetExecutingAssembly());

         public DataType(DataTypeEnum value)
         {
            m_DateTypeEnum = value;
         }

         public DataType():this(DataTypeEnum.Unknown)
         {
         }

         public DataTypeEnum Value
         {
             get { return m_DateTypeEnum; }
             set { m_DateTypeEnum = value; }
         }

         public String Description
         {
             get { return GetDescription(Value); }
         }

         private static String GetDescription(DataTypeEnum value)
         {
             return GetDescription(value, CultureInfo.CurrentUICulture);
         }

         /// <summary>
         /// The key is "sDatatype_" plus the name AttributeHelper.GetEnumName returns. If that name
         /// is Pressure, the lookup is sDatatype_Pressure, and a missing or empty entry is shown as
         /// &lt;PRESSURE&gt;.
         /// </summary>
         private static String GetDescription(DataTypeEnum value, CultureInfo culture)
         {
             var resourceText = Language.ResourceManager.GetString(String.Format("sDatatype_{0}", AttributeHelper.GetEnumName(value)), culture);
             if(String.IsNullOrEmpty(resourceText))
             {
                 return "<"+AttributeHelper.GetEnumName(value).ToUpper()+">";
             }
             else
             {
                 return resourceText;
             }
         }         

         /// <summary>
         /// The value must not be null, because reading its field from a null reference throws
         /// NullReferenceException.
         /// </summary>
         public static implicit operator DataTypeEnum(DataType value)
         {
             return value.m_DateTypeEnum;
         }

         public static implicit operator DataType(DataTypeEnum value)
         {
             return new DataType(value);
         }

         /// <summary>
         /// Two wrappers are equal when their enum values match. Any other non-null object falls
         /// back to the base reference comparison, so a boxed DataTypeEnum never equals a wrapper
         /// here.
         /// </summary>
         public override bool Equals(object obj)
         {
             if (obj == null)
                 return false;

             if (obj is DataType)
                 return this.Value == (obj as DataType).Value;
             else
                 return base.Equals(obj);
         }

         public override int GetHashCode()
         {
             return this.Value.GetHashCode();
         }

         public override string ToString()
         {
             return this.Description;
         }

         public String ToString(CultureInfo culture)
         {
             return GetDescription(Value, culture);
         }

         /// <summary>
         /// Each enum value is tried, in the order Enum.GetValues returns, against its
         /// invariant-culture and current-UI-culture descriptions. The first exact, case-sensitive
         /// match wins, and with no match result stays null and false is returned.
         /// </summary>
         public static Boolean TryParse(String text, out DataType result)
         {   
             result=null;
             
             foreach (var item in (DataTypeEnum[])Enum.GetValues(typeof(DataTypeEnum)))
             {
                 if (text == GetDescription(item, CultureInfo.InvariantCulture) || text == GetDescription(item, CultureInfo.CurrentUICulture))
                 {
                     result = new DataType(item);
                     return true;
                 }
             }
             return false;
         }

         public static DataType Parse(String text)
         {
             DataType result;
             if (!TryParse(text, out result))
                 throw new FormatException("Unrecognised data type string.");
             return result;
         }


     
    }
}
