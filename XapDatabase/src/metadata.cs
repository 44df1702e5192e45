/*
 * Maps the XapDBModel "metadata" entity for Entity Framework as two non-nullable strings, both
 * marked as key members, so a row is identified by its name and value together. Each setter
 * reports to the change tracker before and after a real change.
 */
namespace XapDatabase
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="metadata")]
    public class metadata : EntityObject
    {
        private string _EntryName;
        private string _Value;

        /// <summary>
        /// Both values go through the property setters, so each gets the same non-null check.
        /// </summary>
        public static metadata Createmetadata(string entryName, string value)
        {
            return new metadata { EntryName = entryName, Value = value };
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public string EntryName
        {
            get
            {
                return this._EntryName;
            }
            set
            {
                // Assigning an equal value is skipped, so no change is reported.
                if (this._EntryName != value)
                {
                    this.ReportPropertyChanging("EntryName");
                    // Passing false makes SetValidValue reject null with an exception.
                    this._EntryName = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("EntryName");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public string Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                // Because Value is part of the key, changing it changes the entity's identity.
                if (this._Value != value)
                {
                    this.ReportPropertyChanging("Value");
                    this._Value = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Value");
                }
            }
        }
    }
}
