/*
 * Runs each queue step against the development account and checks its effect through a queue
 * reference built in the constructor for this test's unique name. The constructor only makes the
 * reference. Tests that need the queue create it themselves, directly or through Messages, and the
 * missing-queue test relies on it never being created. Count refreshes the attributes and reads
 * the service's approximate message count, which tests use to see whether a step took or deleted
 * messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AutoMate.Plugins.Azure.Actions;
using Microsoft.WindowsAzure.Storage.Queue;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    public class QueueTests
    {
        private readonly Steps steps = new Steps();
        /// <summary>
        /// Prefix q plus ten GUID hex digits, unique to each test instance.
        /// </summary>
        private readonly string name = Steps.Unique("q");
        private readonly CloudQueue queue;

        public QueueTests()
        {
            // Only a reference with no service call, so the queue does not exist until Create.
            queue = Steps.Account.CreateCloudQueueClient().GetQueueReference(name);
        }

        [Fact]
        public void CreateQueueCreatesIt()
        {
            steps.Run("CreateQueue", "QueueName='" + name + "'");
            Assert.True(queue.Exists());
        }

        [Fact]
        public void DeleteQueueDeletesIt()
        {
            queue.Create();
            steps.Run("DeleteQueue", "QueueName='" + name + "'");
            Assert.False(queue.Exists());
        }

        [Fact]
        public void AMissingQueueIsNamedInTheError()
        {
            // The queue was never created, so the step fails with the generic resource code and
            // names the queue.
            var error = steps.Fails("ClearQueue", "QueueName='" + name + "'");
            Assert.Equal(AzureStorageError.RESOURCE_NOT_FOUND, error.Code);
            Assert.Contains(name, error.Message);
        }

        [Fact]
        public void ClearQueueRemovesEveryMessage()
        {
            Messages("a", "b");
            steps.Run("ClearQueue", "QueueName='" + name + "'");
            Assert.Equal(0, Count());
        }

        [Fact]
        public void ListQueuesListsThoseOfThePrefixWithTheirMetadata()
        {
            // Metadata set before Create is sent with the creation call.
            queue.Metadata["owner"] = "ops";
            queue.Create();
            var listing = steps.Run("ListQueues", "Prefix='" + name + "' ListingDetail='Metadata' Dataset='l'").Datasets["l"];
            Assert.Equal(new[] { name }, Steps.Column(listing, "Name"));
            Assert.Equal(new[] { "ops" }, Steps.Column(listing, "owner"));
        }

        [Fact]
        public void SetQueueMetaDataMergesOrReplaces()
        {
            queue.Metadata["a"] = "1";
            queue.Create();
            // Without ClearMetadata the child key b is added beside the existing a.
            steps.Run("SetQueueMetaData", "QueueName='" + name + "'", "<MetaData Name='b' Value='2'/>");
            queue.FetchAttributes();
            Assert.Equal(new[] { "a", "b" }, queue.Metadata.Keys.OrderBy(key => key));
            // ClearMetadata replaces the whole set, leaving only c.
            steps.Run("SetQueueMetaData", "QueueName='" + name + "' ClearMetadata='yes'", "<MetaData Name='c' Value='3'/>");
            queue.FetchAttributes();
            Assert.Equal(new[] { "c" }, queue.Metadata.Keys);
        }

        [Fact]
        public void PutMessageAddsTheTextOrTheFilesText()
        {
            queue.Create();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "from file");
            // TimeToLive='600' gives a ten-minute life, e.g. sent now and expiring before now plus
            // eleven minutes, which the last assertion checks with a minute's slack.
            steps.Run("PutMessage", "QueueName='" + name + "' Content='from text' TimeToLive='600'");
            steps.Run("PutMessage", "QueueName='" + name + "' File='" + file + "'");
            // Peeking reads without taking, in arrival order: the text message, then the file's.
            var messages = queue.PeekMessages(CloudQueueMessage.MaxNumberOfMessagesToPeek).ToList();
            Assert.Equal(new[] { "from text", "from file" }, messages.Select(message => message.AsString));
            Assert.True(messages[0].ExpirationTime < DateTimeOffset.UtcNow.AddMinutes(11));
        }

        [Fact]
        public void PutMessageOfAMissingFileFails()
        {
            Assert.Equal(AzureStorageError.FileNotExist, steps.Fails("PutMessage", "QueueName='" + name + "' File='/no/such/file'").Code);
        }

        [Fact]
        public void PeekMessagesReadsWithoutTaking()
        {
            Messages("a", "b");
            var peeked = steps.Run("PeekMessages", "QueueName='" + name + "' Dataset='p'").Datasets["p"];
            Assert.Equal(new[] { "a", "b" }, Steps.Column(peeked, "Text"));
            Assert.Equal(2, Count());
        }

        [Fact]
        public void GetMessageTakesTheNextIntoTheFileAndDeletesIt()
        {
            Messages("a", "b");
            var file = Path.Combine(Path.GetTempPath(), name);
            // FILE receives the first message's text, and the taken message is deleted, leaving
            // one of the two.
            var taken = steps.Run("GetMessage", "QueueName='" + name + "' Dataset='m' VISIBILITY='' FILE='" + file + "'").Datasets["m"];
            Assert.Equal(new[] { "a" }, Steps.Column(taken, "Text"));
            Assert.Equal("a", File.ReadAllText(file));
            Assert.Equal(1, Count());
        }

        [Fact]
        public void GetMessageWithoutDeleteLeavesTheMessageToComeBack()
        {
            Messages("a");
            // VISIBILITY='1' hides the message for one second and DELETE='no' keeps it, so after
            // 1.5 seconds it can be taken again.
            steps.Run("GetMessage", "QueueName='" + name + "' Dataset='m' VISIBILITY='1' DELETE='no'");
            Thread.Sleep(1500);
            Assert.Equal("a", queue.GetMessage().AsString);
        }

        [Fact]
        public void GetMessageOntoAnExistingFileFailsAndLeavesTheMessage()
        {
            Messages("a");
            // The existing temp file makes the step fail, and the message can still be peeked
            // afterwards, so the failure did not delete it.
            var error = steps.Fails("GetMessage", "QueueName='" + name + "' Dataset='m' VISIBILITY='' FILE='" + Path.GetTempFileName() + "'");
            Assert.Equal(AzureStorageError.FileAlreadyExist, error.Code);
            Assert.Equal("a", queue.PeekMessage().AsString);
        }

        [Fact]
        public void GetAllMessagesTakesThemAllIntoFilesNamedByTheirIds()
        {
            Messages("a", "b", "c");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            // Folder receives one file per message, named by the message Id.
            var taken = steps.Run("GetAllMessages", "QueueName='" + name + "' Dataset='all' Folder='" + folder + "'").Datasets["all"];
            Assert.Equal(new[] { "a", "b", "c" }, Steps.Column(taken, "Text"));
            // Reads each file named in the Id column and expects it to hold that row's Text.
            Assert.Equal(Steps.Column(taken, "Text"), Steps.Column(taken, "Id").Select(id => File.ReadAllText(Path.Combine(folder, id))));
            Assert.Equal(0, Count());
        }

        [Fact]
        public void DeleteMessageDeletesATakenMessage()
        {
            Messages("a");
            var message = queue.GetMessage();
            // The pop receipt from the direct GetMessage goes in as PostReceipt; the delete needs
            // both it and the Id.
            steps.Run("DeleteMessage", "QueueName='" + name + "' Id='" + message.Id + "' PostReceipt='" + message.PopReceipt + "'");
            Assert.Equal(0, Count());
        }

        /// <summary>
        /// Creates the queue and then adds each text in order, so call it at most once per test.
        /// </summary>
        private void Messages(params string[] texts)
        {
            queue.Create();
            foreach (var text in texts)
            {
                queue.AddMessage(new CloudQueueMessage(text));
            }
        }

        private int Count()
        {
            // ApproximateMessageCount is only filled by FetchAttributes, so this call must come
            // before reading it.
            queue.FetchAttributes();
            return queue.ApproximateMessageCount.Value;
        }
    }
}
