/*
 * Defines Entity Framework entity classes for sites, logging functions, data points, alarms and
 * saved data views, and converts each of them to and from a Valmebex.Data counterpart. Each scalar
 * setter brackets its store with ReportPropertyChanging and ReportPropertyChanged, so an attached
 * context records the edit. Navigation properties go through the RelationshipManager under names
 * built as "XapDBModel." plus the relationship, matching the assembly-level EdmRelationship
 * attributes. Conversions towards Valmebex.Data carry a related site along where the entity has
 * one. Conversions back build detached entities that hold only the foreign key ids. The
 * HasConflict methods let callers find another row that would duplicate the one being saved.
 */
namespace XapDatabase
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    // Entity classes of the SQL Server model (EDM namespace XapDBModel, XapDB.csdl). They hold the
    // same tables as the XapDatabase.Sqlite classes, which are bound to their own EDM namespace.

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="site")]
    public class site : EntityObject
    {
        /// <summary>
        /// Backing fields for the mapped columns; only the property setters should write them, so
        /// every change is reported.
        /// </summary>
        private long _id;
        private string _name;
        private string _phonenum;
        private int? _serialnum;
        private string _loggerfamily;

        /// <summary>
        /// Assigns through the property setters, so name and loggerfamily pass the non-null check;
        /// phonenum and serialnum stay null.
        /// </summary>
        public static site Createsite(long id, string name, string loggerfamily)
        {
            return new site { id = id, name = name, loggerfamily = loggerfamily };
        }

        /// <summary>
        /// The entity key; reading and writing it goes through this property, like every other
        /// mapped column.
        /// </summary>
        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long id
        {
            get { return this._id; }
            set
            {
                // The equality check means setting the key to the value it already holds reports
                // no change; any other value is reported like any other column.
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("id");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string name
        {
            get { return this._name; }
            // SetValidValue with false rejects a null name by throwing, because the column is
            // declared non-nullable; phonenum below passes true and accepts null.
            set { this.ReportPropertyChanging("name"); this._name = StructuralObject.SetValidValue(value, false); this.ReportPropertyChanged("name"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        public string phonenum
        {
            get { return this._phonenum; }
            set { this.ReportPropertyChanging("phonenum"); this._phonenum = StructuralObject.SetValidValue(value, true); this.ReportPropertyChanged("phonenum"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        public int? serialnum
        {
            get { return this._serialnum; }
            set { this.ReportPropertyChanging("serialnum"); this._serialnum = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("serialnum"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string loggerfamily
        {
            get { return this._loggerfamily; }
            set { this.ReportPropertyChanging("loggerfamily"); this._loggerfamily = StructuralObject.SetValidValue(value, false); this.ReportPropertyChanged("loggerfamily"); }
        }

        /// <summary>
        /// The site's alarms; the getter hands back the collection the RelationshipManager keeps
        /// for FK_alarm_0_0, seen from the alarm end.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_alarm_0_0", "alarm")]
        public EntityCollection<alarm> alarms
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<alarm>("XapDBModel.FK_alarm_0_0", "alarm"); }
            set
            {
                // A null value is ignored, so the setter never clears the relationship; it only
                // hands a collection to the RelationshipManager.
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<alarm>("XapDBModel.FK_alarm_0_0", "alarm", value);
            }
        }

        /// <summary>
        /// The site's logging functions, read from FK_loggingfunction_0_0 in the same way as
        /// alarms.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_loggingfunction_0_0", "loggingfunction")]
        public EntityCollection<loggingfunction> loggingfunctions
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<loggingfunction>("XapDBModel.FK_loggingfunction_0_0", "loggingfunction"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<loggingfunction>("XapDBModel.FK_loggingfunction_0_0", "loggingfunction", value);
            }
        }

        /// <summary>
        /// Delegates to CreateSite, so a null entity converts to null and the related objects are
        /// not copied.
        /// </summary>
        public static implicit operator Valmebex.Data.Site(site item)
        {
            return CreateSite(item);
        }

        /// <summary>
        /// Copies the five columns into a new Valmebex.Data.Site; loggingfunction and alarm call it
        /// to fill in their ParentSite, and it returns null for a missing site.
        /// </summary>
        internal static Valmebex.Data.Site CreateSite(site item)
        {
            if (item == null) return null;
            Valmebex.Data.Site site = new Valmebex.Data.Site(item.name, item.loggerfamily);
            site.ID = item.id;
            site.PhoneNumber = item.phonenum;
            site.SerialNumber = item.serialnum;
            return site;
        }

        /// <summary>
        /// Builds a new, detached entity from the Site's values; it holds no alarms or logging
        /// functions, and attaching it is left to the caller.
        /// </summary>
        public static implicit operator site(Valmebex.Data.Site item)
        {
            if (item == null) return null;
            site site = Createsite(item.ID, item.SiteName, item.LoggerFamily);
            site.phonenum = item.PhoneNumber;
            site.serialnum = item.SerialNumber;
            return site;
        }

        /// <summary>
        /// True when another site already uses one of the given site's identifiers; item must not
        /// be null. For example, with this id 3 and serialnum 1234, a Site with ID 5 and
        /// SerialNumber 1234 conflicts, while one with ID 3 never does.
        /// </summary>
        public bool HasConflict(Valmebex.Data.Site item)
        {
            if (id == item.ID)
                return false;
            // Each identifier takes part only when the Site gives it, so a Site with no serial
            // number, phone number or name matches nothing and the result stays false.
            bool b = false;
            if (item.SerialNumber.HasValue)
                b |= (serialnum == item.SerialNumber);
            if (item.PhoneNumber != null)
                b |= (phonenum == item.PhoneNumber);
            if (item.SiteName != null)
                b |= (name == item.SiteName);
            return b;
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="loggingfunction")]
    public class loggingfunction : EntityObject
    {
        /// <summary>
        /// Column fields; datatype, units and readingstype hold the numbers of Valmebex.Data enums,
        /// cast in the conversions below.
        /// </summary>
        private long _id;
        private byte _datatype;
        private short _units;
        private string _channelindex;
        private long _site_id;
        private byte _readingstype;

        /// <summary>
        /// Sets all six non-null columns through the setters; the site relationship is left empty
        /// and only site_id links it.
        /// </summary>
        public static loggingfunction Createloggingfunction(long id, byte datatype, short units, string channelindex, long site_id, byte readingstype)
        {
            return new loggingfunction { id = id, datatype = datatype, units = units, channelindex = channelindex, site_id = site_id, readingstype = readingstype };
        }

        /// <summary>
        /// Key property; like site.id, it reports only when the value really changes.
        /// </summary>
        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long id
        {
            get { return this._id; }
            set
            {
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("id");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public byte datatype
        {
            get { return this._datatype; }
            set { this.ReportPropertyChanging("datatype"); this._datatype = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("datatype"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public short units
        {
            get { return this._units; }
            set { this.ReportPropertyChanging("units"); this._units = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("units"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string channelindex
        {
            get { return this._channelindex; }
            // The channel index is stored as a string and may not be null.
            set { this.ReportPropertyChanging("channelindex"); this._channelindex = StructuralObject.SetValidValue(value, false); this.ReportPropertyChanged("channelindex"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public long site_id
        {
            get { return this._site_id; }
            set { this.ReportPropertyChanging("site_id"); this._site_id = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("site_id"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public byte readingstype
        {
            get { return this._readingstype; }
            set { this.ReportPropertyChanging("readingstype"); this._readingstype = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("readingstype"); }
        }

        /// <summary>
        /// The data points recorded for this logging function, kept under FK_data_0_0.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_data_0_0", "datum")]
        public EntityCollection<datum> data
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<datum>("XapDBModel.FK_data_0_0", "datum"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<datum>("XapDBModel.FK_data_0_0", "datum", value);
            }
        }

        /// <summary>
        /// Reads and writes the site through siteReference, so both views of the
        /// FK_loggingfunction_0_0 relationship stay in step.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_loggingfunction_0_0", "site")]
        public site site
        {
            get { return this.siteReference.Value; }
            set { this.siteReference.Value = value; }
        }

        /// <summary>
        /// The reference end of FK_loggingfunction_0_0; the site property above only wraps its
        /// Value.
        /// </summary>
        [Browsable(false), DataMember]
        public EntityReference<site> siteReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<site>("XapDBModel.FK_loggingfunction_0_0", "site"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<site>("XapDBModel.FK_loggingfunction_0_0", "site", value);
            }
        }

        /// <summary>
        /// The saved data views that include this logging function; saveddataview is many-to-many,
        /// so either side may list the other.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "saveddataview", "dataview")]
        public EntityCollection<dataview> dataviews
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<dataview>("XapDBModel.saveddataview", "dataview"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<dataview>("XapDBModel.saveddataview", "dataview", value);
            }
        }

        /// <summary>
        /// Delegates to CreateLoggingFunction, so a null entity converts to null.
        /// </summary>
        public static implicit operator Valmebex.Data.LoggingFunction(loggingfunction item)
        {
            return CreateLoggingFunction(item);
        }

        /// <summary>
        /// The stored numbers are cast straight to their enums without a range check, unlike
        /// dataview.viewtype; the parent site is converted too and is null when the relation holds
        /// none.
        /// </summary>
        internal static Valmebex.Data.LoggingFunction CreateLoggingFunction(loggingfunction item)
        {
            if (item == null) return null;
            Valmebex.Data.LoggingFunction loggingfunction = new Valmebex.Data.LoggingFunction((Valmebex.Data.DataTypeEnum)item.datatype, (Valmebex.Data.UnitsEnum)item.units, item.channelindex, (Valmebex.Data.ReadingsTypeEnum)item.readingstype);
            loggingfunction.ID = item.id;
            loggingfunction.ParentSiteID = item.site_id;
            loggingfunction.ParentSite = XapDatabase.site.CreateSite(item.site);
            return loggingfunction;
        }

        /// <summary>
        /// The result carries ParentSiteID as site_id but no site reference; DataTypeIndex and
        /// ReadingsType must fit a byte and UnitsIndex a short, the widths of their columns.
        /// </summary>
        public static implicit operator loggingfunction(Valmebex.Data.LoggingFunction item)
        {
            if (item == null) return null;
            return Createloggingfunction(item.ID, (byte)item.DataTypeIndex, (short)item.UnitsIndex, item.ChannelIndex, item.ParentSiteID, (byte)item.ReadingsType);
        }

        /// <summary>
        /// True when a different row has the same channel, readings type and data type. For
        /// example, with this id 7, channel "2", readings type 1 and data type 0, an item with ID 8
        /// and the same three values conflicts; a change in any one of the three clears it.
        /// </summary>
        public bool HasConflict(Valmebex.Data.LoggingFunction item)
        {
            // The same id is the row itself, never a conflict.
            if (id.Equals(item.ID))
                return false;
            return (channelindex == item.ChannelIndex) && (readingstype == (int)item.ReadingsType) && (datatype == (int)item.DataTypeIndex);
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="datum")]
    public class datum : EntityObject
    {
        /// <summary>
        /// A datum has no id of its own: timestamp and loggingfunction_id together form its key, so
        /// one logging function holds at most one reading per timestamp.
        /// </summary>
        private double? _value;
        private DateTime _timestamp;
        private long _loggingfunction_id;

        /// <summary>
        /// A null value is allowed and is stored as null.
        /// </summary>
        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        public double? value
        {
            get { return this._value; }
            set { this.ReportPropertyChanging("value"); this._value = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("value"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public DateTime timestamp
        {
            get { return this._timestamp; }
            set
            {
                // Key column: the equality check keeps a write of the same time from reporting a
                // change.
                if (this._timestamp != value)
                {
                    this.ReportPropertyChanging("timestamp");
                    this._timestamp = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("timestamp");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long loggingfunction_id
        {
            get { return this._loggingfunction_id; }
            set
            {
                // Second key column, guarded the same way as timestamp.
                if (this._loggingfunction_id != value)
                {
                    this.ReportPropertyChanging("loggingfunction_id");
                    this._loggingfunction_id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("loggingfunction_id");
                }
            }
        }

        /// <summary>
        /// Reads and writes the owning logging function through loggingfunctionReference, under
        /// FK_data_0_0.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_data_0_0", "loggingfunction")]
        public loggingfunction loggingfunction
        {
            get { return this.loggingfunctionReference.Value; }
            set { this.loggingfunctionReference.Value = value; }
        }

        [Browsable(false), DataMember]
        public EntityReference<loggingfunction> loggingfunctionReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<loggingfunction>("XapDBModel.FK_data_0_0", "loggingfunction"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<loggingfunction>("XapDBModel.FK_data_0_0", "loggingfunction", value);
            }
        }

        /// <summary>
        /// Only the foreign key id is copied, not the logging function object, so no related entity
        /// is read for a reading.
        /// </summary>
        public static implicit operator Valmebex.Data.Data(datum item)
        {
            if (item == null) return null;
            return new Valmebex.Data.Data() { ParentID = item.loggingfunction_id, Timestamp = item.timestamp, Value = item.value };
        }

        /// <summary>
        /// A detached datum built from the three values; the three setters report each value as a
        /// change.
        /// </summary>
        public static implicit operator datum(Valmebex.Data.Data item)
        {
            if (item == null) return null;
            return new datum() { loggingfunction_id = item.ParentID, timestamp = item.Timestamp, value = item.Value };
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="alarm")]
    public class alarm : EntityObject
    {
        /// <summary>
        /// Column fields; site_id links the alarm to its site through FK_alarm_0_0.
        /// </summary>
        private long _id;
        private DateTime _timestamp;
        private string _description;
        private long _site_id;

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long id
        {
            get { return this._id; }
            set
            {
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("id");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public DateTime timestamp
        {
            get { return this._timestamp; }
            set { this.ReportPropertyChanging("timestamp"); this._timestamp = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("timestamp"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string description
        {
            get { return this._description; }
            set { this.ReportPropertyChanging("description"); this._description = StructuralObject.SetValidValue(value, false); this.ReportPropertyChanged("description"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public long site_id
        {
            get { return this._site_id; }
            set { this.ReportPropertyChanging("site_id"); this._site_id = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("site_id"); }
        }

        /// <summary>
        /// Wraps siteReference.Value, the site end of FK_alarm_0_0.
        /// </summary>
        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "FK_alarm_0_0", "site")]
        public site site
        {
            get { return this.siteReference.Value; }
            set { this.siteReference.Value = value; }
        }

        [Browsable(false), DataMember]
        public EntityReference<site> siteReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<site>("XapDBModel.FK_alarm_0_0", "site"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<site>("XapDBModel.FK_alarm_0_0", "site", value);
            }
        }

        /// <summary>
        /// Copies the columns and converts the related site with site.CreateSite, which yields a
        /// null ParentSite when the alarm's site is not there.
        /// </summary>
        public static implicit operator Valmebex.Data.Alarm(alarm item)
        {
            if (item == null) return null;
            return new Valmebex.Data.Alarm()
            {
                Description = item.description,
                ID = item.id,
                ParentSiteID = item.site_id,
                ParentSite = XapDatabase.site.CreateSite(item.site),
                TimeStamp = item.timestamp
            };
        }

        /// <summary>
        /// Goes the other way with site_id only; ParentSite is not turned back into an entity.
        /// </summary>
        public static implicit operator alarm(Valmebex.Data.Alarm item)
        {
            if (item == null) return null;
            return new alarm() { description = item.Description, id = item.ID, site_id = item.ParentSiteID, timestamp = item.TimeStamp };
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="XapDBModel", Name="dataview")]
    public class dataview : EntityObject
    {
        /// <summary>
        /// Column fields; viewtype holds the number of a DynamicRangeEnum member and resolvefromnow
        /// is a plain flag.
        /// </summary>
        private long _id;
        private string _title;
        private DateTime _datastart;
        private DateTime _dataend;
        private DateTime _timestamp;
        /// <summary>
        /// Stored as a short; the conversion below checks it against DynamicRangeEnum before using
        /// it.
        /// </summary>
        private short _viewtype;
        private bool _resolvefromnow;

        [DataMember, EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long id
        {
            get { return this._id; }
            set
            {
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("id");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        public string title
        {
            get { return this._title; }
            set { this.ReportPropertyChanging("title"); this._title = StructuralObject.SetValidValue(value, true); this.ReportPropertyChanged("title"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public DateTime datastart
        {
            get { return this._datastart; }
            set { this.ReportPropertyChanging("datastart"); this._datastart = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("datastart"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public DateTime dataend
        {
            get { return this._dataend; }
            set { this.ReportPropertyChanging("dataend"); this._dataend = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("dataend"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public DateTime timestamp
        {
            get { return this._timestamp; }
            set { this.ReportPropertyChanging("timestamp"); this._timestamp = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("timestamp"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public short viewtype
        {
            get { return this._viewtype; }
            set { this.ReportPropertyChanging("viewtype"); this._viewtype = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("viewtype"); }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public bool resolvefromnow
        {
            get { return this._resolvefromnow; }
            set { this.ReportPropertyChanging("resolvefromnow"); this._resolvefromnow = StructuralObject.SetValidValue(value); this.ReportPropertyChanged("resolvefromnow"); }
        }

        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("XapDBModel", "saveddataview", "loggingfunction")]
        public EntityCollection<loggingfunction> loggingfunctions
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<loggingfunction>("XapDBModel.saveddataview", "loggingfunction"); }
            set
            {
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<loggingfunction>("XapDBModel.saveddataview", "loggingfunction", value);
            }
        }

        /// <summary>
        /// Builds the view with ViewType None and an empty list, then sets the type and adds the
        /// included logging functions.
        /// </summary>
        public static implicit operator Valmebex.Data.DView(dataview item)
        {
            if (item == null) return null;
            Valmebex.Data.DView view = new Valmebex.Data.DView()
            {
                DataEnd = item.dataend,
                DataStart = item.datastart,
                ID = item.id,
                Title = item.title,
                Timestamp = item.timestamp,
                ViewType = global::Valmebex.Data.DynamicRangeEnum.None,
                IncludedLoggingFunctions = new System.Collections.Generic.List<Valmebex.Data.LoggingFunction>()
            };
            // Only a stored number that names a DynamicRangeEnum member is cast; any other number
            // leaves None in place and logs a warning naming the value, so a bad row still loads.
            if (Enum.IsDefined(typeof(Valmebex.Data.DynamicRangeEnum), Convert.ToInt32(item.viewtype)))
                view.ViewType = (global::Valmebex.Data.DynamicRangeEnum)item.viewtype;
            else
                Valmebex.Utilities.Log.Warning(typeof(dataview).ToString(), string.Format("Could not convert data view type value '{0}' to a {1}. Used 'None'.", item.viewtype, typeof(Valmebex.Data.DynamicRangeEnum)));
            // Each included logging function is converted with CreateLoggingFunction, which also
            // converts that function's site.
            foreach (var function in item.loggingfunctions)
                view.IncludedLoggingFunctions.Add(loggingfunction.CreateLoggingFunction(function));
            return view;
        }

        /// <summary>
        /// A detached entity with the scalar columns; resolvefromnow and the included logging
        /// functions are not copied, and the ViewType is stored as its number cast to short.
        /// </summary>
        public static implicit operator dataview(Valmebex.Data.DView item)
        {
            if (item == null) return null;
            return new dataview()
            {
                dataend = item.DataEnd,
                datastart = item.DataStart,
                id = item.ID,
                title = item.Title,
                timestamp = item.Timestamp,
                viewtype = (short)item.ViewType
            };
        }
    }
}
