using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using System.Runtime.CompilerServices;

// The entity classes are mapped by their Edm attributes (EF4 attribute-based mapping); these are
// the relationships that their navigation properties name, for both models.
[assembly: EdmSchema]
[assembly: EdmRelationship("XapDatabase.Sqlite", "FK_alarm_0_0", "site", RelationshipMultiplicity.One, typeof(XapDatabase.Sqlite.site), "alarm", RelationshipMultiplicity.Many, typeof(XapDatabase.Sqlite.alarm), true)]
[assembly: EdmRelationship("XapDatabase.Sqlite", "FK_loggingfunction_0_0", "site", RelationshipMultiplicity.One, typeof(XapDatabase.Sqlite.site), "loggingfunction", RelationshipMultiplicity.Many, typeof(XapDatabase.Sqlite.loggingfunction), true)]
[assembly: EdmRelationship("XapDatabase.Sqlite", "FK_data_0_0", "loggingfunction", RelationshipMultiplicity.One, typeof(XapDatabase.Sqlite.loggingfunction), "datum", RelationshipMultiplicity.Many, typeof(XapDatabase.Sqlite.datum), true)]
[assembly: EdmRelationship("XapDatabase.Sqlite", "saveddataview", "dataview", RelationshipMultiplicity.Many, typeof(XapDatabase.Sqlite.dataview), "loggingfunction", RelationshipMultiplicity.Many, typeof(XapDatabase.Sqlite.loggingfunction))]
[assembly: EdmRelationship("XapDBModel", "FK_alarm_0_0", "site", RelationshipMultiplicity.One, typeof(XapDatabase.site), "alarm", RelationshipMultiplicity.Many, typeof(XapDatabase.alarm), true)]
[assembly: EdmRelationship("XapDBModel", "FK_loggingfunction_0_0", "site", RelationshipMultiplicity.One, typeof(XapDatabase.site), "loggingfunction", RelationshipMultiplicity.Many, typeof(XapDatabase.loggingfunction), true)]
[assembly: EdmRelationship("XapDBModel", "FK_data_0_0", "loggingfunction", RelationshipMultiplicity.One, typeof(XapDatabase.loggingfunction), "datum", RelationshipMultiplicity.Many, typeof(XapDatabase.datum), true)]
[assembly: EdmRelationship("XapDBModel", "saveddataview", "dataview", RelationshipMultiplicity.Many, typeof(XapDatabase.dataview), "loggingfunction", RelationshipMultiplicity.Many, typeof(XapDatabase.loggingfunction))]

[assembly: InternalsVisibleTo("Xap.Tests")]
