/*
 * Integration tests that drive the plugin's table actions through the Steps helper against a real
 * storage account, then check the result directly with the storage client. xUnit builds a new
 * instance for each test, so each test gets its own `name` from Steps.Unique and its own `table`
 * reference. Most tests create the table themselves, directly or through Insert. Entity reads the
 * stored state back for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using AutoMate.Plugins.Azure.Actions;
using Automate.Plugins.AzureStorage.Client;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    public class TableTests
    {
        private readonly Steps steps = new Steps();
        private readonly string name = Steps.Unique("t");
        /// <summary>
        /// Only a client-side reference; the constructor makes no storage call, so the table does
        /// not exist until a test creates it.
        /// </summary>
        private readonly CloudTable table;

        public TableTests()
        {
            table = Steps.Account.CreateCloudTableClient().GetTableReference(name);
        }

        [Fact]
        public void ListTablesListsThoseOfThePrefix()
        {
            table.Create();
            Steps.Account.CreateCloudTableClient().GetTableReference(name + "b").Create();
            // The prefix is this test's own name, so the listing should hold exactly the two
            // tables created here; the expected order puts `name` before its `b` variant.
            var listing = steps.Run("ListTables", "Prefix='" + name + "' Dataset='l'").Datasets["l"];
            Assert.Equal(new[] { name, name + "b" }, Steps.Column(listing, "Name"));
        }

        [Fact]
        public void CreateTableCreatesIt()
        {
            steps.Run("CreateTable", "TableName='" + name + "'");
            Assert.True(table.Exists());
        }

        [Fact]
        public void AnExistingTableIsNamedInTheError()
        {
            table.Create();
            // The table already exists, so the action must fail, and the message must carry the
            // table name.
            var error = steps.Fails("CreateTable", "TableName='" + name + "'");
            Assert.Equal(AzureStorageError.RESOURCE_ALREADY_EXISTS, error.Code);
            Assert.Contains(name, error.Message);
        }

        [Fact]
        public void DeleteTableDeletesIt()
        {
            table.Create();
            steps.Run("DeleteTable", "TableName='" + name + "'");
            Assert.False(table.Exists());
        }
    
        [Fact]
        public void InsertEntityStoresTypedPropertiesAndSkipsRowsWithoutNameOrType()
        {
            table.Create();
            // Of the three properties, only Age has both a Name and a Type; Untyped lacks a Type
            // and the third lacks a Name, so both are dropped.
            steps.Run("InsertEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1'",
                "<Property Name='Age' Value='41' Type='Int32'/><Property Name='Untyped' Value='x'/><Property Value='y' Type='String'/>");
            var entity = Entity("p", "1");
            Assert.Equal(new[] { "Age" }, entity.Properties.Keys);
            Assert.Equal(41, entity.Properties["Age"].Int32Value);
        }

        [Fact]
        public void AnEntityInsertedTwiceAlreadyExists()
        {
            // Insert creates the table if needed and stores p/1, so the second insert of the same
            // keys must fail.
            Insert("p", "1");
            var error = steps.Fails("InsertEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1'");
            Assert.Equal(AzureStorageError.RESOURCE_ALREADY_EXISTS, error.Code);
        }

        [Fact]
        public void UpdateEntityReplacesThePropertiesInPlaceOrUnderNewKeys()
        {
            Insert("p", "1", "old");
            // The stored entity held A='old'; after the update only B remains, so the properties
            // are replaced, not merged.
            steps.Run("UpdateEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1'", "<Property Name='B' Value='new' Type='String'/>");
            Assert.Equal(new[] { "B" }, Entity("p", "1").Properties.Keys);

            // With NewPartitionKey and NewRowKey the entity moves: p/1 disappears and q/2 holds
            // only the new property.
            steps.Run("UpdateEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1' NewPartitionKey='q' NewRowKey='2'", "<Property Name='C' Value='moved' Type='String'/>");
            Assert.Null(Entity("p", "1"));
            Assert.Equal("moved", Entity("q", "2").Properties["C"].StringValue);

            // p/1 was moved away above, so updating it again reports not found.
            Assert.Equal(AzureStorageError.RESOURCE_NOT_FOUND, steps.Fails("UpdateEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1'").Code);
        }

        [Fact]
        public void DeleteEntityDeletesIt()
        {
            Insert("p", "1");
            steps.Run("DeleteEntity", "TableName='" + name + "' PartitionKey='p' RowKey='1'");
            Assert.Null(Entity("p", "1"));
        }

        [Fact]
        public void DeleteEntitiesDeletesOnlyWhatTheQueryMatches()
        {
            Insert("a", "1");
            Insert("a", "2");
            Insert("b", "1");
            steps.Run("DeleteEntities", "TableName='" + name + "' QUERY=\"PartitionKey eq 'a'\"");
            // Of the entities a/1, a/2 and b/1, only partition b should survive.
            Assert.Equal(new[] { "b" }, table.ExecuteQuery(new TableQuery()).Select(entity => entity.PartitionKey));
        }

        [Fact]
        public void ListEntitiesListsWhatTheQueryMatchesWithAColumnForEachProperty()
        {
            Insert("a", "1", "x");
            Insert("b", "1", "y");
            var listing = steps.Run("ListEntities", "TableName='" + name + "' Dataset='l' Query=\"PartitionKey eq 'b'\"").Datasets["l"];
            // The dataset has the three system columns, then one column per property; Timestamp is
            // listed, while the CSV download below has no Timestamp column.
            Assert.Equal(new[] { "PartitionKey", "RowKey", "Timestamp", "A" }, listing.Columns.Cast<System.Data.DataColumn>().Select(column => column.ColumnName));
            Assert.Equal(new[] { "y" }, Steps.Column(listing, "A"));
        }

        [Fact]
        public void DownloadEntitiesWritesEveryPropertyOrOnlyThoseOfEveryEntity()
        {
            // The value holds a comma and quotes, so in CSV it is wrapped in quotes with each
            // inner quote doubled.
            Insert("p", "1", "a, \"quoted\"");
            var second = new DynamicTableEntity("p", "2");
            second.Properties["A"] = new EntityProperty("b");
            second.Properties["N"] = new EntityProperty(7);
            table.Execute(TableOperation.Insert(second));
            var file = Path.Combine(Path.GetTempPath(), name + ".csv");

            steps.Run("DownloadEntities", "TableName='" + name + "' FILE='" + file + "' INCLUDECOLUMNTYPES='yes'");
            // Entity p/1 has no N, so its row ends in an empty field after the comma. The header
            // carries the types as Name:Type.
            Assert.Equal(new[] { "PartitionKey,RowKey,A:String,N:Int32", "p,1,\"a, \"\"quoted\"\"\",", "p,2,b,7" }, File.ReadAllLines(file));
            // OVERWRITE is needed because the file from the first run still exists. With
            // INCLUDENULLVALUES='no', only properties present on every entity are written, so N is
            // dropped for both rows. USECOLUMNHEADER='no' removes the header line.
            steps.Run("DownloadEntities", "TableName='" + name + "' FILE='" + file + "' OVERWRITE='yes' INCLUDENULLVALUES='no' USECOLUMNHEADER='no'");
            Assert.Equal(new[] { "p,1,\"a, \"\"quoted\"\"\"", "p,2,b" }, File.ReadAllLines(file));
        }

        [Fact]
        public void TheFileStepsKeepAnExistingFileAndNeedAFileToUpload()
        {
            // Path.GetTempFileName creates the file, so without OVERWRITE the download must refuse
            // it. The table itself was never created.
            var error = steps.Fails("DownloadEntities", "TableName='" + name + "' FILE='" + Path.GetTempFileName() + "'");
            Assert.Equal(AzureStorageError.FILE_EXISTS, error.Code);
            error = steps.Fails("UploadEntities", "TableName='" + name + "' File='/no/such/file.csv'");
            Assert.Equal(AzureStorageError.FILE_NOT_FOUND, error.Code);
        }

        [Fact]
        public void UploadEntitiesReadsBackADownloadWithHeaderAndTypes()
        {
            // One property per storage type, including text that needs CSV quoting, so the round
            // trip covers every converter.
            var original = new DynamicTableEntity("p", "1");
            original.Properties["Text"] = new EntityProperty("a, \"b\"");
            original.Properties["Count"] = new EntityProperty(42L);
            original.Properties["Ratio"] = new EntityProperty(0.1);
            original.Properties["Flag"] = new EntityProperty(true);
            original.Properties["When"] = new EntityProperty(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            original.Properties["Id"] = new EntityProperty(Guid.NewGuid());
            original.Properties["Bytes"] = new EntityProperty(new byte[] { 1, 2, 255 });
            table.Create();
            table.Execute(TableOperation.Insert(original));
            var file = Path.Combine(Path.GetTempPath(), name + ".csv");
            steps.Run("DownloadEntities", "TableName='" + name + "' FILE='" + file + "' INCLUDECOLUMNTYPES='yes'");

            var copy = Steps.Account.CreateCloudTableClient().GetTableReference(name + "copy");
            copy.Create();
            // The upload goes into a separate table and gives no type attribute; the types come
            // from the Name:Type header of the download.
            steps.Run("UploadEntities", "TableName='" + name + "copy' File='" + file + "'");
            var uploaded = (DynamicTableEntity)copy.Execute(TableOperation.Retrieve("p", "1")).Result;
            // Both sides are sorted by key so the comparison does not depend on property order.
            Assert.Equal(original.Properties.OrderBy(property => property.Key), uploaded.Properties.OrderBy(property => property.Key));
        }

        /// <summary>
        /// Assert.Equal compares the boxed values, so the parsed value must have the exact CLR type
        /// given: "-5" with Int32 must give an int, not a long.
        /// </summary>
        [Theory]
        [InlineData("String", "text", "text")]
        [InlineData("Int32", "-5", -5)]
        [InlineData("Int64", "9000000000", 9000000000L)]
        [InlineData("Double", "2.5", 2.5)]
        [InlineData("Boolean", "true", true)]
        public void ConvertToStandardTypeReadsTheNamedType(string type, string text, object value)
        {
            Assert.Equal(value, Column.ConvertToStandardType(text, type).PropertyAsObject);
        }

        [Fact]
        public void ConvertToStandardTypeReadsDatesGuidsAndBase64AndRefusesTextThatIsNoNumber()
        {
            // A date written with a space between date and time must be read as that instant.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), Column.ConvertToStandardType("2026-01-02 03:04:05", "DateTime").DateTime);
            Assert.Equal(Guid.Empty, Column.ConvertToStandardType(Guid.Empty.ToString(), "Guid").GuidValue);
            Assert.Equal(new byte[] { 1, 2 }, Column.ConvertToStandardType("AQI=", "Binary").BinaryValue);
            // Text that is no number throws FormatException rather than yielding a default value.
            Assert.Throws<FormatException>(() => Column.ConvertToStandardType("ten", "Int32"));
        }

        /// <summary>
        /// CreateIfNotExists lets a test call Insert several times on one table. Each entity gets
        /// the single string property A, which defaults to "v". A second insert of the same keys
        /// fails.
        /// </summary>
        private void Insert(string partitionKey, string rowKey, string value = "v")
        {
            table.CreateIfNotExists();
            var entity = new DynamicTableEntity(partitionKey, rowKey);
            entity.Properties["A"] = new EntityProperty(value);
            table.Execute(TableOperation.Insert(entity));
        }

        /// <summary>
        /// Retrieve yields a null Result when the keys are not found, which the Assert.Null checks
        /// above rely on.
        /// </summary>
        private DynamicTableEntity Entity(string partitionKey, string rowKey)
        {
            return (DynamicTableEntity)table.Execute(TableOperation.Retrieve(partitionKey, rowKey)).Result;
        }
    }
}
