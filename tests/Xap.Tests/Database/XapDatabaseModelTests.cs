/*
 * Checks the Entity Framework metadata embedded in the XapDatabase assembly. The first test copies
 * the blank SQLite database to a temporary file. It compares every table, column type,
 * nullability, key and cascading foreign key with the store model, and it needs a version row. The
 * theory runs once for each of the two models. It matches conceptual entity types to the classes
 * tagged with EdmEntityType, scalar and navigation properties to their attributes, and
 * associations to the assembly's EdmRelationship attributes. It then checks that the mapping sends
 * every conceptual property to an existing column. The XML helpers match elements by local name
 * only, so schema namespaces do not matter.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace Xap.Tests.Database
{
    /// <summary>
    /// EF4 cannot load a model under Mono, so what the adapters need on .NET Framework is checked
    /// here piece by piece: the blank database against the store model, and the entity classes
    /// against the conceptual model and its mapping.
    /// </summary>
    public class XapDatabaseModelTests
    {
        /// <summary>
        /// The assembly holds the model resources, the blank database bytes and the entity classes.
        /// </summary>
        private static readonly Assembly Db = typeof(XapDatabase.XapDBAdapter).Assembly;

        /// <summary>
        /// The assert names the missing resource instead of failing later with a null stream.
        /// </summary>
        private static XElement Resource(string name)
        {
            using (var stream = Db.GetManifestResourceStream(name))
            {
                Assert.True(stream != null, "missing resource " + name);
                return XElement.Load(stream);
            }
        }

        /// <summary>
        /// Searches at any depth and ignores the XML namespace.
        /// </summary>
        private static IEnumerable<XElement> All(XElement root, string name)
        {
            return root.Descendants().Where(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// Looks at direct children only, and gives null when there is no such child.
        /// </summary>
        private static XElement Child(XElement parent, string name)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// The key's property names, in declaration order.
        /// </summary>
        private static List<string> Keys(XElement entityType)
        {
            return All(Child(entityType, "Key"), "PropertyRef").Select(p => (string)p.Attribute("Name")).ToList();
        }

        /// <summary>
        /// Each row comes back as strings, so database nulls read as empty strings.
        /// </summary>
        private static List<string[]> Rows(SqliteConnection connection, string sql)
        {
            var rows = new List<string[]>();
            using (var command = new SqliteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
            return rows;
        }

        [Fact]
        public void BlankDatabaseHoldsEveryTableColumnKeyAndRelationOfTheStoreModel()
        {
            XElement ssdl = Resource("XapDatabase.Sqlite.XapSqliteDB.ssdl");
            // A unique temporary name keeps runs apart. The connection is read-only, so the copy
            // is never changed.
            string file = Path.Combine(Path.GetTempPath(), "XapDB-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file, XapDatabase.Properties.Files.BlankXapDB);
            try
            {
                using (var connection = new SqliteConnection("Data Source=" + file + ";Read Only=True"))
                {
                    connection.Open();
                    var types = All(ssdl, "EntityType").ToDictionary(t => (string)t.Attribute("Name"));
                    foreach (XElement set in All(Child(ssdl, "EntityContainer"), "EntitySet"))
                    {
                        string table = (string)set.Attribute("Name");
                        // The set names its type qualified, as "Ns.T", so only the part after the
                        // last dot ("T") is looked up.
                        XElement type = types[((string)set.Attribute("EntityType")).Split('.').Last()];
                        List<string> keys = Keys(type);
                        // PRAGMA table_info: cid, name, type, notnull, default, pk
                        var columns = Rows(connection, "PRAGMA table_info(" + table + ")").ToDictionary(c => c[1]);
                        // table_info returns no rows for a missing table, so an empty result means
                        // the table is absent.
                        Assert.True(columns.Count > 0, "no table " + table);
                        foreach (XElement property in All(type, "Property"))
                        {
                            string name = (string)property.Attribute("Name");
                            Assert.True(columns.ContainsKey(name), table + " has no column " + name);
                            string[] column = columns[name];
                            // The declared SQLite type must match the store type, ignoring case.
                            Assert.Equal(((string)property.Attribute("Type")).ToLowerInvariant(), column[2].ToLowerInvariant());
                            bool notNull = column[3] == "1";
                            // A property with no Nullable attribute must map to a column that
                            // allows null.
                            Assert.True(notNull == ((string)property.Attribute("Nullable") == "false"), table + "." + name + " nullability");
                            // The pk field is 0 for a column outside the primary key and its
                            // position in the key otherwise, so any nonzero value means key.
                            Assert.True(keys.Contains(name) == (column[5] != "0"), table + "." + name + " key");
                        }
                        // Equal counts mean the table has no columns beyond the model's
                        // properties.
                        Assert.Equal(All(type, "Property").Count(), columns.Count);
                    }

                    foreach (XElement constraint in All(ssdl, "ReferentialConstraint"))
                    {
                        XElement principal = Child(constraint, "Principal"), dependent = Child(constraint, "Dependent");
                        // PRAGMA foreign_key_list: id, seq, table, from, to, on_update, on_delete, match
                        var foreignKeys = Rows(connection, "PRAGMA foreign_key_list(" + (string)dependent.Attribute("Role") + ")");
                        // Only the first PropertyRef of each side is compared, and deletes must
                        // cascade. Role names are used as table names.
                        Assert.Contains(foreignKeys, fk => fk[2] == (string)principal.Attribute("Role")
                            && fk[3] == (string)Child(dependent, "PropertyRef").Attribute("Name")
                            && fk[4] == (string)Child(principal, "PropertyRef").Attribute("Name")
                            && fk[6] == "CASCADE");
                    }

                    // GetDatabaseVersion reads this row; an unparsable value would read as 0.0.
                    var version = Rows(connection, "SELECT Value FROM metadatas WHERE EntryName = 'version'");
                    Assert.Single(version);
                    // The Version constructor parses the text, and the value must be above 0.0.
                    Assert.True(new Version(version[0][0]) > new Version());
                }
            }
            finally
            {
                // Pooled connections keep the file open, so the pools are cleared before the
                // delete.
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Maps CLR types to EDM primitive names. A scalar of a type not listed fails the test with
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, string> EdmTypes = new Dictionary<Type, string>
        {
            { typeof(long), "Int64" }, { typeof(int), "Int32" }, { typeof(short), "Int16" }, { typeof(byte), "Byte" },
            { typeof(string), "String" }, { typeof(double), "Double" }, { typeof(DateTime), "DateTime" }, { typeof(bool), "Boolean" },
        };

        [Theory]
        [InlineData("XapDatabase.Sqlite", "XapDatabase.Sqlite.XapSqliteDB", "XapSqliteDBEntities")]
        [InlineData("XapDBModel", "XapDatabase.XapDB", "XapDBEntities")]
        public void EntityClassesMatchTheConceptualModelAndEveryPropertyIsMapped(string edmNamespace, string resource, string container)
        {
            // The resource names are the given base name plus the conceptual, store and mapping
            // suffixes.
            XElement csdl = Resource(resource + ".csdl"), ssdl = Resource(resource + ".ssdl"), msl = Resource(resource + ".msl");
            Assert.Equal(edmNamespace, (string)csdl.Attribute("Namespace"));
            Assert.Equal(container, (string)Child(csdl, "EntityContainer").Attribute("Name"));
            var conceptual = All(csdl, "EntityType").ToDictionary(t => (string)t.Attribute("Name"));
            // Keyed by qualified name, to match the Relationship attribute of navigation
            // properties.
            var associations = All(csdl, "Association").ToDictionary(a => edmNamespace + "." + (string)a.Attribute("Name"));

            var classes = Db.GetTypes()
                .Select(t => new { Type = t, Edm = t.GetCustomAttribute<EdmEntityTypeAttribute>() })
                .Where(c => c.Edm != null && c.Edm.NamespaceName == edmNamespace).ToList();
            // The sorted lists being equal means each conceptual type has exactly one class and
            // each class has a type.
            Assert.Equal(conceptual.Keys.OrderBy(k => k), classes.Select(c => c.Edm.Name).OrderBy(k => k));
            foreach (var c in classes)
            {
                XElement type = conceptual[c.Edm.Name];
                var properties = All(type, "Property").ToDictionary(p => (string)p.Attribute("Name"));
                var scalars = c.Type.GetProperties().Where(p => p.GetCustomAttribute<EdmScalarPropertyAttribute>() != null).ToList();
                Assert.Equal(properties.Keys.OrderBy(k => k), scalars.Select(p => p.Name).OrderBy(k => k));
                foreach (PropertyInfo p in scalars)
                {
                    var edm = p.GetCustomAttribute<EdmScalarPropertyAttribute>();
                    XElement property = properties[p.Name];
                    // A nullable property is compared by its underlying type. For example, int?
                    // must be declared as "Int32".
                    Type clr = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    Assert.Equal(EdmTypes[clr], (string)property.Attribute("Type"));
                    // In the conceptual model a missing Nullable attribute means nullable, hence
                    // the comparison with "false".
                    Assert.True(edm.IsNullable == ((string)property.Attribute("Nullable") != "false"), c.Edm.Name + "." + p.Name + " nullability");
                    Assert.True(edm.EntityKeyProperty == Keys(type).Contains(p.Name), c.Edm.Name + "." + p.Name + " key");
                }
                // Each navigation property must name this model's relationship and the role that
                // the model gives it.
                foreach (PropertyInfo p in c.Type.GetProperties())
                {
                    var nav = p.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>();
                    if (nav == null) continue;
                    Assert.Equal(edmNamespace, nav.RelationshipNamespaceName);
                    Assert.Contains(All(type, "NavigationProperty"), n => (string)n.Attribute("Name") == p.Name
                        && (string)n.Attribute("Relationship") == edmNamespace + "." + nav.RelationshipName
                        && (string)n.Attribute("ToRole") == nav.TargetRoleName);
                }
            }

            // Every relationship the navigation properties name is declared on the assembly as in the model.
            var relationships = Db.GetCustomAttributes<EdmRelationshipAttribute>().Where(r => r.RelationshipNamespaceName == edmNamespace).ToList();
            // Equal counts together with the per-name lookups below mean no association lacks an
            // attribute.
            Assert.Equal(associations.Count, relationships.Count);
            foreach (EdmRelationshipAttribute r in relationships)
            {
                XElement association = associations[edmNamespace + "." + r.RelationshipName];
                var ends = All(association, "End").ToDictionary(e => (string)e.Attribute("Role"));
                Assert.Equal(edmNamespace + "." + r.Role1Type.GetCustomAttribute<EdmEntityTypeAttribute>().Name, (string)ends[r.Role1Name].Attribute("Type"));
                Assert.Equal(edmNamespace + "." + r.Role2Type.GetCustomAttribute<EdmEntityTypeAttribute>().Name, (string)ends[r.Role2Name].Attribute("Type"));
                // Only One is expected as "1". Any other multiplicity is expected as "*".
                Assert.Equal(r.Role1Multiplicity == System.Data.Metadata.Edm.RelationshipMultiplicity.One ? "1" : "*", (string)ends[r.Role1Name].Attribute("Multiplicity"));
                Assert.Equal(r.Role2Multiplicity == System.Data.Metadata.Edm.RelationshipMultiplicity.One ? "1" : "*", (string)ends[r.Role2Name].Attribute("Multiplicity"));
                // A foreign-key relationship must carry a referential constraint, and any other
                // relationship must not.
                Assert.Equal(r.IsForeignKey, Child(association, "ReferentialConstraint") != null);
            }

            // The mapping joins this container to the store container, and maps every property of
            // every entity set onto a column of its table.
            XElement mapping = All(msl, "EntityContainerMapping").Single();
            Assert.Equal(container, (string)mapping.Attribute("CdmEntityContainer"));
            Assert.Equal((string)Child(ssdl, "EntityContainer").Attribute("Name"), (string)mapping.Attribute("StorageEntityContainer"));
            var storeSets = All(Child(ssdl, "EntityContainer"), "EntitySet").ToDictionary(s => (string)s.Attribute("Name"));
            // Keyed by the store namespace plus the name, because store sets name their type that
            // way.
            var storeTypes = All(ssdl, "EntityType").ToDictionary(t => (string)ssdl.Attribute("Namespace") + "." + (string)t.Attribute("Name"));
            foreach (XElement set in All(Child(csdl, "EntityContainer"), "EntitySet"))
            {
                // Single requires exactly one mapping per entity set and one fragment inside it.
                XElement fragment = All(mapping, "EntitySetMapping").Single(m => (string)m.Attribute("Name") == (string)set.Attribute("Name")).Descendants().Single(e => e.Name.LocalName == "MappingFragment");
                XElement table = storeTypes[(string)storeSets[(string)fragment.Attribute("StoreEntitySet")].Attribute("EntityType")];
                var columns = All(table, "Property").Select(p => (string)p.Attribute("Name")).ToList();
                var mapped = All(fragment, "ScalarProperty").ToDictionary(s => (string)s.Attribute("Name"), s => (string)s.Attribute("ColumnName"));
                // A conceptual property missing from the fragment fails on the dictionary lookup.
                // A mapped column missing from the table fails Contains.
                foreach (XElement property in All(conceptual[((string)set.Attribute("EntityType")).Split('.').Last()], "Property"))
                    Assert.Contains(mapped[(string)property.Attribute("Name")], columns);
            }
            // The many-to-many link has its table.
            Assert.True(storeSets.ContainsKey((string)All(mapping, "AssociationSetMapping").Single().Attribute("StoreEntitySet")));
        }
    }
}
