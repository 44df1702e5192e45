namespace XapDatabase.Sqlite
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [EdmEntityType(NamespaceName="XapDatabase.Sqlite", Name="metadata")]
    public partial class metadata : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new metadata object.
        /// </summary>
        /// <param name="entryName">Initial value of the EntryName property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static metadata Createmetadata(global::System.String entryName, global::System.String value)
        {
            metadata metadata = new metadata();
            metadata.EntryName = entryName;
            metadata.Value = value;
            return metadata;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String EntryName
        {
            get
            {
                return _EntryName;
            }
            set
            {
                if (_EntryName != value)
                {
                    OnEntryNameChanging(value);
                    ReportPropertyChanging("EntryName");
                    _EntryName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("EntryName");
                    OnEntryNameChanged();
                }
            }
        }
        private global::System.String _EntryName;
        partial void OnEntryNameChanging(global::System.String value);
        partial void OnEntryNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();

        #endregion
    
    }
}
