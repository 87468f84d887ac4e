/*
 * Tests the plumbing around the steps: named sessions in the runner's session store, how
 * StorageException codes and other failures become step errors, how a connection is built from
 * binder fields, and how ThreadExecution runs a worker. Several tests go through Probe, a runtime
 * subclass that reaches the runtime's protected members. MapError here catches the
 * ActivityException that Probe.MapError must throw and returns it so a test can inspect its code
 * and message.
 */
using System;
using System.Threading;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Azure.Runtime;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Web.Constructs;
using AutoMate.Resources.Plugins.Azure;
using Automate.Plugins.AzureStorage.Constructs;
using Microsoft.WindowsAzure.StorageClient;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SessionServesLaterStepsUntilEndSessionDisposesIt()
        {
            var steps = new Steps();
            // The account, key and queue endpoint come from the shared connection attributes;
            // Timeout='30' is kept on the stored session.
            steps.Run("CreateSession", "SessionName='s1' Timeout='30'");
            var session = (AzureStorgeConfigConstruct)steps.Runner.Action.Sessions["s1"];
            Assert.Equal("devstoreaccount1", session.AccountName);
            Assert.Equal(Steps.Key, session.AccessKeyID);
            Assert.Equal(30, session.Timeout);
            Assert.Equal("http://127.0.0.1:10001/devstoreaccount1", session.QueueEndpoint);

            // Probe shares the runner's action and so its session store, and a binder naming
            // session s1 must get back the very object CreateSession stored.
            var probe = new Probe { Action = steps.Runner.Action };
            probe.Execute(new ExecuteArgs { Binder = new CredentialsControlBinder { Provider = ConnectionType.UseSession, SessionName = "s1" } });
            Assert.Same(session, probe.Connection);

            // EndSession clears the stored key and drops the name, so ending it again fails with
            // the quoted name in the message.
            steps.Run("EndSession", "SessionName='s1'");
            Assert.Null(session.AccessKeyID);
            var error = steps.Fails("EndSession", "SessionName='s1'");
            Assert.Contains("\"s1\"", error.Message);
        }

        /// <summary>
        /// Each row maps a library code to a step code and message; the container, blob and
        /// resource messages quote c, b and r from the ErrorArgs in MapError, and Unknown keeps the
        /// code name and the service text.
        /// </summary>
        [Theory]
        [InlineData(StorageErrorCode.AuthenticationFailure, AzureStorageError.CONNECT_AUTH_FAILED, R.ErrorAuthenticationFailure)]
        [InlineData(StorageErrorCode.AccountNotFound, AzureStorageError.CONNECT_ACCNOTFOUND, R.ErrorAccountNotFound)]
        [InlineData(StorageErrorCode.ServiceTimeout, AzureStorageError.CONNECT_TIMEOUT, R.ErrorServiceTimeout)]
        [InlineData(StorageErrorCode.AccessDenied, AzureStorageError.CONNECT_FAILED, R.ErrorAccessDenied)]
        [InlineData(StorageErrorCode.ContainerAlreadyExists, AzureStorageError.CONTAINER_ALREADY_EXISTS, "The container \"c\" already exists.")]
        [InlineData(StorageErrorCode.ContainerNotFound, AzureStorageError.CONTAINER_NOT_FOUND, "The container \"c\" does not exist.")]
        [InlineData(StorageErrorCode.BlobAlreadyExists, AzureStorageError.BLOB_ALREADY_EXISTS, "The blob \"b\" already exists.")]
        [InlineData(StorageErrorCode.BlobNotFound, AzureStorageError.BLOB_NOT_FOUND, "The blob \"b\" does not exist.")]
        [InlineData(StorageErrorCode.ResourceAlreadyExists, AzureStorageError.RESOURCE_ALREADY_EXISTS, "The resource \"r\" already exists.")]
        [InlineData(StorageErrorCode.ResourceNotFound, AzureStorageError.RESOURCE_NOT_FOUND, "The resource \"r\" does not exist.")]
        [InlineData(StorageErrorCode.Unknown, AzureStorageError.STORAGE_EXCEPTION, "The storage call failed: Unknown : service text")]
        public void StorageErrorCodesBecomeStepErrors(StorageErrorCode code, string expectedCode, string expectedMessage)
        {
            var error = MapError(new StorageException(code, "service text", null));
            Assert.Equal(expectedCode, error.Code);
            Assert.Equal(expectedMessage, error.Message);
        }

        [Theory]
        [InlineData("This operation is not permitted because the blob has snapshots.")]
        [InlineData("The specified container is being deleted. Try operation later.")]
        public void ConflictsThatAreNoDuplicatesKeepTheServiceText(string serviceText)
        {
            // ResourceAlreadyExists with these service texts is not a duplicate, so it gets the
            // generic code and keeps the text, unlike the row above with plain service text.
            var error = MapError(new StorageException(StorageErrorCode.ResourceAlreadyExists, serviceText, null));
            Assert.Equal(AzureStorageError.STORAGE_EXCEPTION, error.Code);
            Assert.Equal("The storage call failed: " + serviceText, error.Message);
        }

        [Fact]
        public void AFailureThatIsNoStorageExceptionKeepsItsMessage()
        {
            // A failure that is not a storage exception gets the generic code, with its own
            // message after the prefix.
            var error = MapError(new InvalidOperationException("no answer"));
            Assert.Equal(AzureStorageError.STORAGE_EXCEPTION, error.Code);
            Assert.Equal("The storage call failed: no answer", error.Message);
        }

        [Fact]
        public void ConnectionKeepsTheKeyAndProxyCredentialsOnlyWhereGiven()
        {
            var probe = new Probe();
            var binder = new CredentialsControlBinder { AccessKey = " ", ProxyPort = "8080", ProxyServer = "proxy", ProxyUser = "user", ProxyPassword = "secret" };
            var connection = probe.CreateClient(binder);
            // A whitespace-only key counts as none; the port is kept, but server and user are
            // dropped while ProxyType is not custom.
            Assert.Null(connection.AccessKeyID);
            Assert.Equal(8080, connection.Proxy.Port);
            Assert.Null(connection.Proxy.Server);
            Assert.Null(connection.Proxy.Username);

            // With Use_Custom_Proxy the server and both credentials are kept.
            binder.ProxyType = ProxyType.Use_Custom_Proxy;
            connection = probe.CreateClient(binder);
            Assert.Equal("proxy", connection.Proxy.Server);
            Assert.Equal("user", connection.Proxy.Username);
            Assert.Equal("secret", connection.Proxy.Password);

            // An empty password drops the username as well, while the server stays.
            binder.ProxyPassword = "";
            connection = probe.CreateClient(binder);
            Assert.Equal("proxy", connection.Proxy.Server);
            Assert.Null(connection.Proxy.Username);
        }

        [Fact]
        public void ThreadExecutionHandsOnAFailureAndEndsAnAbortedStep()
        {
            var probe = new Probe { Action = new TaskAction(Console.Out) };
            // The worker's exception reaches the caller with its type and message unchanged.
            var failure = Assert.Throws<InvalidOperationException>(() => ThreadExecution.Execute(() => { throw new InvalidOperationException("worker"); }, probe));
            Assert.Equal("worker", failure.Message);

            // With the action aborting, the thirty-second worker is not waited out, and the call
            // ends with AmAbortException.
            probe.Action.IsAborting = true;
            Assert.Throws<AmAbortException>(() => ThreadExecution.Execute(() => Thread.Sleep(30000), probe));
        }

        /// <summary>
        /// The names c, b and r set here are the ones the expected messages quote.
        /// </summary>
        private static AutoMateException MapError(Exception exception)
        {
            var args = new ErrorArgs { Container = "c", Blob = "b", Resource = "r" };
            return Assert.Throws<ActivityException>(() => new Probe().MapError(exception, args));
        }
    }
}
