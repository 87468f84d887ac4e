/*
 * Carries out table-storage steps: table listing and upkeep, single-entity changes, filtered
 * listing and deletion, and copying a table's entities to and from comma-separated files. Every
 * request uses a table client that Service builds anew with the timeout applied, passes the shared
 * Context and runs inside the inherited Run. Listings come back as DataSet rows with property
 * values turned to text by ToText. DownloadEntities and UploadEntities form a pair: ToText writes
 * the text forms that Column.ConvertToStandardType parses, and header cells of the form Name:Type
 * carry each column's type between them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AutoMate.Plugins.Types;
using Microsoft.VisualBasic.FileIO;
using Microsoft.WindowsAzure.Storage.Table;

namespace Automate.Plugins.AzureStorage.Client
{
    /// <summary>
    /// The table and entity calls of the steps, made through the storage library's table
    /// service.
    /// </summary>
    public class TableClient : AzureStorageClient
    {
        public DataSet ListTables(string prefix)
        {
            var result = NewDataSet("Name");
            // ToList reads the whole paged listing while still inside Run, instead of lazily after
            // Run has returned.
            foreach (var table in Run(() => Service().ListTables(prefix, null, Context).ToList()))
            {
                AddRow(result, new Dictionary<string, object> { { "Name", table.Name } });
            }
            return result;
        }

        public void CreateTable(string name)
        {
            // Create fails with a storage error when a table of that name already exists.
            Run(() => Table(name).Create(null, Context));
        }

        public void DeleteTable(string name)
        {
            Run(() => Table(name).Delete(null, Context));
        }

        public void InsertEntity(string name, GenericEntity entity)
        {
            // An insert fails when an entity with the same PartitionKey and RowKey already exists.
            Run(() => Table(name).Execute(TableOperation.Insert(new DynamicTableEntity(entity.PartitionKey, entity.RowKey, null, entity.Properties)), null, Context));
        }

        /// <summary>
        /// Gives the entity found by the keys the properties of entity in place of its own; when
        /// entity carries other keys, it is stored under them and the old one deleted.
        /// </summary>
        public void UpdateEntity(string name, string partitionKey, string rowKey, GenericEntity entity)
        {
            Run(() =>
            {
                var table = Table(name);
                // The "*" ETag makes the replace unconditional, but it still fails when no entity
                // has the old keys, and then nothing further runs.
                var found = new DynamicTableEntity(partitionKey, rowKey, "*", entity.Properties);
                table.Execute(TableOperation.Replace(found), null, Context);
                // When the keys change, the entity already replaced under the old keys is copied
                // to the new keys and then deleted; for example, (p, r1) updated to (p, r2) leaves
                // only (p, r2). These are separate requests, so if the new keys are taken the
                // insert fails and the old entity keeps the new properties.
                if (entity.PartitionKey != partitionKey || entity.RowKey != rowKey)
                {
                    table.Execute(TableOperation.Insert(new DynamicTableEntity(entity.PartitionKey, entity.RowKey, null, entity.Properties)), null, Context);
                    table.Execute(TableOperation.Delete(found), null, Context);
                }
            });
        }

        public void DeleteEntity(string name, string partitionKey, string rowKey)
        {
            // The "*" ETag deletes whatever version is stored; the delete still fails when no
            // entity has these keys.
            Run(() => Table(name).Execute(TableOperation.Delete(new DynamicTableEntity(partitionKey, rowKey) { ETag = "*" }), null, Context));
        }

        /// <summary>
        /// Deletes every entity that the filter matches, all with a blank one.
        /// </summary>
        public void DeleteEntities(string name, string query)
        {
            Run(() =>
            {
                var table = Table(name);
                // Query returns a list, so all matches are read before the first delete is sent.
                foreach (var entity in Query(table, query))
                {
                    // Each delete carries the ETag that the query read, so it fails if the entity
                    // changed in between; deletes already sent stay done.
                    table.Execute(TableOperation.Delete(entity), null, Context);
                }
            });
        }

        public DataSet ListEntities(string name, string query)
        {
            var result = NewDataSet("PartitionKey", "RowKey", "Timestamp");
            foreach (var entity in Run(() => Query(Table(name), query)))
            {
                var values = new Dictionary<string, object>
                {
                    { "PartitionKey", entity.PartitionKey },
                    { "RowKey", entity.RowKey },
                    { "Timestamp", entity.Timestamp }
                };
                foreach (var property in entity.Properties)
                {
                    // Properties become text, while Timestamp is kept as the value the library
                    // gives.
                    values[property.Key] = ToText(property.Value);
                }
                AddRow(result, values);
            }
            return result;
        }

        /// <summary>
        /// Writes the table as comma-separated text: PartitionKey, RowKey, then the properties that
        /// any entity has (includeNullValues) or that every entity has.
        /// </summary>
        public void DownloadEntities(string name, string file, bool useColumnHeader, bool includeColumnTypes, bool includeNullValues)
        {
            // A null filter makes Query read the whole table.
            var entities = Run(() => Query(Table(name), null));
            var columns = new List<string>();
            var types = new Dictionary<string, EdmType>();
            // Columns keep the order in which property names first appear, and each column takes
            // its type from the first entity that has it: A {Age} then B {Age, City} gives Age,
            // City.
            foreach (var property in entities.SelectMany(entity => entity.Properties))
            {
                if (!types.ContainsKey(property.Key))
                {
                    columns.Add(property.Key);
                    types[property.Key] = property.Value.PropertyType;
                }
            }
            if (!includeNullValues)
            {
                // With the example above, City is dropped because A lacks it, and only Age is
                // written.
                columns.RemoveAll(column => entities.Any(entity => !entity.Properties.ContainsKey(column)));
            }

            var lines = new List<string>();
            if (useColumnHeader)
            {
                // With types the header reads PartitionKey,RowKey,Age:Int32, using the EdmType
                // name that UploadEntities parses back.
                lines.Add(CsvLine(new[] { "PartitionKey", "RowKey" }.Concat(columns.Select(column => includeColumnTypes ? column + ":" + types[column] : column))));
            }
            foreach (var entity in entities)
            {
                lines.Add(CsvLine(new[] { entity.PartitionKey, entity.RowKey }.Concat(columns.Select(column =>
                    entity.Properties.ContainsKey(column) ? ToText(entity.Properties[column]) : string.Empty))));
            }
            // WriteAllLines replaces any file already at that path.
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Inserts each row of a comma-separated file as an entity. With useColumnHeader the first
        /// line names the columns, a :Type converting the column's cells; without, the first two
        /// columns are PartitionKey and RowKey and the others are named by their place (Column3...).
        /// An empty cell sets no property.
        /// </summary>
        public void UploadEntities(string name, string file, bool useColumnHeader)
        {
            var rows = new List<string[]>();
            // Keeping white space means a cell that CsvLine quoted for leading or trailing spaces
            // comes back unchanged.
            using (var parser = new TextFieldParser(file) { HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false })
            {
                parser.SetDelimiters(",");
                while (!parser.EndOfData)
                {
                    rows.Add(parser.ReadFields());
                }
            }
            // An empty file has no header even with useColumnHeader set.
            var header = useColumnHeader && rows.Count > 0 ? rows[0] : null;
            // Without a header the widest row sets the names; for 4 cells: PartitionKey, RowKey,
            // Column3, Column4. With no rows Max gives null, so there are no columns.
            var columns = header == null
                ? Enumerable.Range(0, rows.Max(row => (int?)row.Length) ?? 0).Select(index => index < 2 ? new[] { "PartitionKey", "RowKey" }[index] : "Column" + (index + 1)).ToArray()
                : header.Select(column => column.Split(':')[0]).ToArray();
            // A header cell without a colon, or any column when there is no header, takes the type
            // String.
            var types = header == null ? Enumerable.Repeat("String", columns.Length).ToArray() : header.Select(column => column.Contains(':') ? column.Split(':')[1] : "String").ToArray();

            Run(() =>
            {
                var table = Table(name);
                // The header line is skipped so that it is not inserted as an entity.
                foreach (var row in rows.Skip(header == null ? 0 : 1))
                {
                    var entity = new DynamicTableEntity();
                    for (int index = 0; index < row.Length; index++)
                    {
                        // Key cells are assigned even when they are empty; only other empty cells
                        // are left out.
                        if (columns[index] == "PartitionKey")
                        {
                            entity.PartitionKey = row[index];
                        }
                        else if (columns[index] == "RowKey")
                        {
                            entity.RowKey = row[index];
                        }
                        else if (row[index].Length > 0)
                        {
                            // A cell that does not parse as its type throws here, and rows
                            // inserted before it stay in the table.
                            entity.Properties.Add(columns[index], Column.ConvertToStandardType(row[index], types[index]));
                        }
                    }
                    table.Execute(TableOperation.Insert(entity), null, Context);
                }
            });
        }

        private List<DynamicTableEntity> Query(CloudTable table, string filter)
        {
            // An empty or blank filter becomes null, which queries every entity.
            var query = new TableQuery { FilterString = string.IsNullOrWhiteSpace(filter) ? null : filter };
            return table.ExecuteQuery(query, null, Context).ToList();
        }

        /// <summary>
        /// A property's value as text that Column.ConvertToStandardType reads back.
        /// </summary>
        private static string ToText(EntityProperty property)
        {
            // Each text form is one that ConvertToStandardType reads back as the same type.
            switch (property.PropertyType)
            {
                case EdmType.Binary:
                    return Convert.ToBase64String(property.BinaryValue);
                case EdmType.DateTime:
                    // The round-trip "o" format keeps the fractional seconds and the kind of time.
                    return property.DateTime.Value.ToString("o", CultureInfo.InvariantCulture);
                case EdmType.Double:
                    // "R" writes enough digits for double.Parse to give back the same value.
                    return property.DoubleValue.Value.ToString("R", CultureInfo.InvariantCulture);
                default:
                    // Other types use their invariant text: a Boolean gives True or False and a
                    // Guid its hyphenated form, both of which parse back.
                    return Convert.ToString(property.PropertyAsObject, CultureInfo.InvariantCulture);
            }
        }

        private static string CsvLine(IEnumerable<string> cells)
        {
            // A cell is quoted when it holds a comma, quote or line break, or has leading or
            // trailing spaces, and inner quotes are doubled: a"b becomes "a""b", and " x" becomes
            // " x" inside quotes.
            return string.Join(",", cells.Select(cell => cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 && cell.Trim() == cell
                ? cell
                : "\"" + cell.Replace("\"", "\"\"") + "\""));
        }

        private CloudTableClient Service()
        {
            // Each call builds a new client, so the timeout is applied to every request.
            var service = Account.CreateCloudTableClient();
            // The calls pass null request options, so the defaults set here are the ones that
            // apply.
            SetTimeout(service.DefaultRequestOptions);
            return service;
        }

        private CloudTable Table(string name)
        {
            // Getting a table reference sends no request.
            return Service().GetTableReference(name);
        }
    }

    /// <summary>
    /// A table entity: its keys and its properties by name, each a typed value.
    /// </summary>
    public class GenericEntity
    {
        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public IDictionary<string, EntityProperty> Properties { get; } = new Dictionary<string, EntityProperty>();
    }

    /// <summary>
    /// A table column's values.
    /// </summary>
    public static class Column
    {
        /// <summary>
        /// The text as a value of the table type named: String, Int32, Int64, Double, Boolean,
        /// DateTime, Guid or Binary (base64). Text that is no such value fails.
        /// </summary>
        public static EntityProperty ConvertToStandardType(string value, string type)
        {
            // The type name is matched ignoring case, so int32 works, while a name that is not an
            // EdmType throws ArgumentException.
            switch ((EdmType)Enum.Parse(typeof(EdmType), type, true))
            {
                case EdmType.Int32:
                    return new EntityProperty(int.Parse(value, CultureInfo.InvariantCulture));
                case EdmType.Int64:
                    return new EntityProperty(long.Parse(value, CultureInfo.InvariantCulture));
                case EdmType.Double:
                    return new EntityProperty(double.Parse(value, CultureInfo.InvariantCulture));
                case EdmType.Boolean:
                    return new EntityProperty(bool.Parse(value));
                case EdmType.DateTime:
                    // Text without an offset is taken as UTC, and text with an offset is converted
                    // to UTC, so +02:00 moves the time two hours back.
                    return new EntityProperty(DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                case EdmType.Guid:
                    return new EntityProperty(Guid.Parse(value));
                case EdmType.Binary:
                    return new EntityProperty(Convert.FromBase64String(value));
                default:
                    // Only String reaches this case, and it keeps the text as it is.
                    return new EntityProperty(value);
            }
        }
    }
}
