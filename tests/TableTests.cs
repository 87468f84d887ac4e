using AutoMate.Plugins.Azure.Actions;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    public class TableTests
    {
        private readonly Steps steps = new Steps();
        private readonly string name = Steps.Unique("t");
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
    }
}
