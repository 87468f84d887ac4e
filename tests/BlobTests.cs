/*
 * Drives each blob and container step through the shared Steps runner against the development
 * account, then reads the result back through the storage library's own client. Each test sets up
 * state with the Container and Blob helpers, which both work on the container named by this
 * instance's name field. It then runs one or more steps from attribute strings and checks the
 * stored state, the step's variables and datasets, or the code and message that Steps.Fails
 * returns. xUnit builds a new instance for every test, so each test gets its own runner and
 * container name and tests do not share containers.
 */
using System.IO;
using System.Linq;
using System.Net;
using AutoMate.Plugins.Azure.Actions;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    public class BlobTests
    {
        /// <summary>
        /// A runner of this test's own, so its session store and output are not shared with other
        /// tests.
        /// </summary>
        private readonly Steps steps = new Steps();
        /// <summary>
        /// A separate client, used only to set up and verify state, not the step under test.
        /// </summary>
        private readonly CloudBlobClient blobs = Steps.Account.CreateCloudBlobClient();
        /// <summary>
        /// Prefix c plus ten lowercase hex digits of a new GUID, e.g. c3f9a1b2c4d, which fits the
        /// lowercase-only rule for container names.
        /// </summary>
        private readonly string name = Steps.Unique("c");

        [Fact]
        public void CreateContainerCreatesItWithPublicAccessAndMetadata()
        {
            // MetaData children become container metadata, and PublicAccess takes the access level
            // by its name.
            steps.Run("CreateContainer", "ContainerName='" + name + "' PublicAccess='Container'", "<MetaData Name='owner' Value='ops'/>");
            var container = blobs.GetContainerReference(name);
            // The reference's Metadata stays empty until FetchAttributes fills it, so the check
            // below depends on this call.
            container.FetchAttributes();
            Assert.Equal("ops", container.Metadata["owner"]);
            Assert.Equal(BlobContainerPublicAccessType.Container, container.GetPermissions().PublicAccess);
        }

        [Fact]
        public void AnExistingContainerIsNamedInTheError()
        {
            Container();
            // The container already exists from the line above, so creating it again must fail
            // with the duplicate code and name the container.
            var error = steps.Fails("CreateContainer", "ContainerName='" + name + "'");
            Assert.Equal(AzureStorageError.CONTAINER_ALREADY_EXISTS, error.Code);
            Assert.Contains(name, error.Message);
        }

        [Fact]
        public void DeleteContainerDeletesIt()
        {
            var container = Container();
            steps.Run("DeleteContainer", "ContainerName='" + name + "'");
            Assert.False(container.Exists());
        }

        [Fact]
        public void ListContainersListsThoseOfThePrefixWithTheirMetadata()
        {
            var container = Container();
            container.Metadata["owner"] = "ops";
            // A key called name checks that metadata does not overwrite the listing's Name column,
            // which must still hold the container names.
            container.Metadata["name"] = "not the container's";
            container.SetMetadata();
            // A second container under the same prefix with no metadata; its owner cell reads as
            // an empty string.
            blobs.GetContainerReference(name + "b").Create();
            var listing = steps.Run("ListContainers", "Prefix='" + name + "' ListingDetail='Metadata' Dataset='l'").Datasets["l"];
            // Both names start with the prefix, so Prefix limits the listing to exactly these two,
            // in name order.
            Assert.Equal(new[] { name, name + "b" }, Steps.Column(listing, "Name"));
            Assert.Equal(new[] { "ops", "" }, Steps.Column(listing, "owner"));
        }

        [Fact]
        public void UpdateContainerMergesOrReplacesMetadataAndPolicies()
        {
            var container = Container();
            container.Metadata["a"] = "1";
            container.SetMetadata();
            var permissions = new BlobContainerPermissions();
            permissions.SharedAccessPolicies["p1"] = new SharedAccessBlobPolicy { Permissions = SharedAccessBlobPermissions.Read };
            container.SetPermissions(permissions);

            // First pass, without clear flags: key b and policy p2 are added beside a and p1, and
            // PublicAccessMode sets blob-level access.
            steps.Run("UpdateContainer", "ContainerName='" + name + "' PublicAccess='yes' PublicAccessMode='Blob'",
                "<MetaData Name='b' Value='2'/><SharedAccessPolicy Name='p2' ExpiryTime='2099-01-01' Write='yes'/>");
            container.FetchAttributes();
            Assert.Equal(new[] { "a", "b" }, container.Metadata.Keys.OrderBy(key => key));
            permissions = container.GetPermissions();
            Assert.Equal(BlobContainerPublicAccessType.Blob, permissions.PublicAccess);
            Assert.Equal(new[] { "p1", "p2" }, permissions.SharedAccessPolicies.Keys.OrderBy(key => key));

            // Second pass, with both clear flags: only the child entries c and p3 remain, so
            // clearing replaces rather than merges.
            steps.Run("UpdateContainer", "ContainerName='" + name + "' ClearMetadata='yes' ClearSharedAccess='yes'",
                "<MetaData Name='c' Value='3'/><SharedAccessPolicy Name='p3' Read='yes'/>");
            container.FetchAttributes();
            Assert.Equal(new[] { "c" }, container.Metadata.Keys);
            permissions = container.GetPermissions();
            Assert.Equal(new[] { "p3" }, permissions.SharedAccessPolicies.Keys);
            // This run gave no PublicAccess attribute, and the level set by the first run is kept.
            Assert.Equal(BlobContainerPublicAccessType.Blob, permissions.PublicAccess);
        }

        [Fact]
        public void GetContainerPermissionsReadsAccessAndPolicies()
        {
            var permissions = new BlobContainerPermissions { PublicAccess = BlobContainerPublicAccessType.Blob };
            // The step writes Read plus List as the letters rl in the Permissions column.
            permissions.SharedAccessPolicies["readers"] = new SharedAccessBlobPolicy { Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.List };
            Container().SetPermissions(permissions);
            // ResultVariable receives the access level's name, and Dataset gets one row per stored
            // policy.
            var step = steps.Run("GetContainerPermissions", "ContainerName='" + name + "' ResultVariable='access' Dataset='policies'");
            Assert.Equal("Blob", step.Variables["access"]);
            Assert.Equal(new[] { "readers" }, Steps.Column(step.Datasets["policies"], "Name"));
            Assert.Equal(new[] { "rl" }, Steps.Column(step.Datasets["policies"], "Permissions"));
        }

        [Fact]
        public void ListBlobsListsEveryBlobFlatOrTheTopLevelWithItsFolders()
        {
            Container();
            Blob("a.txt", "a");
            Blob("dir/b.txt", "b");
            // A flat listing returns every blob by its full name, including the one under dir/.
            var flat = steps.Run("ListBlobs", "ContainerName='" + name + "' UseFlatListing='yes' Dataset='l'").Datasets["l"];
            Assert.Equal(new[] { "a.txt", "dir/b.txt" }, Steps.Column(flat, "Name"));
            // Without UseFlatListing only the top level is listed, where dir/b.txt appears as the
            // folder dir/; the names are sorted so the check does not depend on listing order.
            var top = steps.Run("ListBlobs", "ContainerName='" + name + "' Dataset='l'").Datasets["l"];
            Assert.Equal(new[] { "a.txt", "dir/" }, Steps.Column(top, "Name").OrderBy(blobName => blobName));
        }

        [Fact]
        public void UploadBlobUploadsAFileUnderItsNameOrText()
        {
            var container = Container();
            // The file's own name, name.txt, becomes the blob name when no BlobName is given.
            var file = Path.Combine(Path.GetTempPath(), name + ".txt");
            File.WriteAllText(file, "from file");
            steps.Run("UploadBlob", "ContainerName='" + name + "' File='" + file + "'");
            Assert.Equal("from file", container.GetBlockBlobReference(name + ".txt").DownloadText());
            // With Text and BlobName the content comes from the attribute, not a file.
            steps.Run("UploadBlob", "ContainerName='" + name + "' BlobName='t.txt' Text='from text'");
            Assert.Equal("from text", container.GetBlockBlobReference("t.txt").DownloadText());
        }

        [Fact]
        public void UploadBlobOfAMissingFileFails()
        {
            // No container is created here; the FILE_NOT_FOUND code shows that the step reports
            // the missing local file.
            var error = steps.Fails("UploadBlob", "ContainerName='" + name + "' File='/no/such/file.txt'");
            Assert.Equal(AzureStorageError.FILE_NOT_FOUND, error.Code);
        }

        [Fact]
        public void DownloadBlobWritesTheFileOrTheVariable()
        {
            Container();
            Blob("d.txt", "payload");
            // A temp path that does not exist yet, because the step refuses to write over an
            // existing file.
            var file = Path.Combine(Path.GetTempPath(), name + ".txt");
            steps.Run("DownloadBlob", "ContainerName='" + name + "' BlobName='d.txt' File='" + file + "'");
            Assert.Equal("payload", File.ReadAllText(file));
            // Without File, ResultVariable receives the blob's text.
            Assert.Equal("payload", steps.Run("DownloadBlob", "ContainerName='" + name + "' BlobName='d.txt' ResultVariable='v'").Variables["v"]);
        }

        [Fact]
        public void DownloadBlobOntoAnExistingFileFailsBeforeAnyCall()
        {
            // GetTempFileName creates an empty file, so the target exists; no container exists
            // either, so FILE_EXISTS shows the file check comes before any storage call.
            var error = steps.Fails("DownloadBlob", "ContainerName='" + name + "' BlobName='d.txt' File='" + Path.GetTempFileName() + "'");
            Assert.Equal(AzureStorageError.FILE_EXISTS, error.Code);
        }

        [Fact]
        public void AMissingBlobIsNamedInTheError()
        {
            Container();
            var error = steps.Fails("DownloadBlob", "ContainerName='" + name + "' BlobName='missing.txt' ResultVariable='v'");
            Assert.Equal(AzureStorageError.BLOB_NOT_FOUND, error.Code);
            Assert.Contains("missing.txt", error.Message);
            // The same not-found mapping holds for a step that changes properties instead of
            // reading content.
            error = steps.Fails("SetBlobProperties", "ContainerName='" + name + "' BlobName='missing.txt' ContentType='text/plain'");
            Assert.Equal(AzureStorageError.BLOB_NOT_FOUND, error.Code);
            Assert.Contains("missing.txt", error.Message);
        }

        [Fact]
        public void DeleteBlobDeletesIt()
        {
            Container();
            var blob = Blob("x.txt", "x");
            steps.Run("DeleteBlob", "ContainerName='" + name + "' BlobName='x.txt'");
            Assert.False(blob.Exists());
        }

        [Fact]
        public void DeleteBlobWithSnapshotsNeedsTheSnapshotOption()
        {
            Container();
            var blob = Blob("x.txt", "x");
            blob.Snapshot();
            // With a snapshot present, deleting the blob alone is refused, so this run fails.
            steps.Fails("DeleteBlob", "ContainerName='" + name + "' BlobName='x.txt'");
            // IncludeSnapshots removes the base blob together with its snapshot.
            steps.Run("DeleteBlob", "ContainerName='" + name + "' BlobName='x.txt' DeleteSnapshot='IncludeSnapshots'");
            Assert.False(blob.Exists());
        }

        [Fact]
        public void CopyBlobCopiesIntoAnotherContainer()
        {
            Container();
            var source = Blob("s.txt", "copied");
            var other = blobs.GetContainerReference(name + "b");
            other.Create();
            // Copies across containers; the assertions then check the target's text and that the
            // source still exists.
            steps.Run("CopyBlob", "SourceContainer='" + name + "' SourceBlob='s.txt' DestinationContainer='" + name + "b' DestinationBlob='d.txt'");
            Assert.Equal("copied", other.GetBlockBlobReference("d.txt").DownloadText());
            Assert.True(source.Exists());
        }

        [Fact]
        public void RenameBlobMovesIt()
        {
            var container = Container();
            var source = Blob("old.txt", "moved");
            steps.Run("RenameBlob", "SourceContainer='" + name + "' SourceBlob='old.txt' DestinationContainer='" + name + "' DestinationBlob='new.txt'");
            Assert.Equal("moved", container.GetBlockBlobReference("new.txt").DownloadText());
            // After a rename the source is gone.
            Assert.False(source.Exists());
            // Renaming a blob onto its own name keeps the blob and its content.
            steps.Run("RenameBlob", "SourceContainer='" + name + "' SourceBlob='new.txt' DestinationContainer='" + name + "' DestinationBlob='new.txt'");
            Assert.Equal("moved", container.GetBlockBlobReference("new.txt").DownloadText());
        }

        [Fact]
        public void SnapshotBlobTakesASnapshot()
        {
            var container = Container();
            Blob("x.txt", "x");
            steps.Run("SnapshotBlob", "ContainerName='" + name + "' BlobName='x.txt'");
            // A flat listing with Snapshots details counts the base blob and its new snapshot,
            // hence 2.
            Assert.Equal(2, container.ListBlobs(null, true, BlobListingDetails.Snapshots).Count());
        }

        [Fact]
        public void SetBlobPropertiesSetsMetadataAndOnlyTheGivenProperties()
        {
            Container();
            var blob = Blob("x.txt", "x");
            // ContentLanguage is set beforehand so the test can see that it survives a step that
            // names only ContentType.
            blob.Properties.ContentLanguage = "en";
            blob.SetProperties();
            steps.Run("SetBlobProperties", "ContainerName='" + name + "' BlobName='x.txt' ContentType='text/plain'", "<MetaData Name='k' Value='v'/>");
            blob.FetchAttributes();
            Assert.Equal("v", blob.Metadata["k"]);
            Assert.Equal("text/plain", blob.Properties.ContentType);
            Assert.Equal("en", blob.Properties.ContentLanguage);
        }

        [Fact]
        public void TheSignedAddressLetsAPlainGetReadTheBlob()
        {
            Container();
            var blob = Blob("x.txt", "signed");
            // The returned URL carries the signature, and an expiry far ahead keeps it valid while
            // the test runs.
            var url = steps.Run("GetSharedAccessSignature", "ContainerName='" + name + "' BlobName='x.txt' ResultVariable='url' EXPIRYTIME='2099-01-01 00:00'").Variables["url"];
            Assert.Equal("signed", new WebClient().DownloadString(url));
            // The container is private, so the same blob's plain URI without a signature is
            // refused.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(blob.Uri));
        }

        [Fact]
        public void WithoutAKeyAPublicContainerIsReadAndAPrivateOneRefused()
        {
            var container = Container(BlobContainerPublicAccessType.Container);
            Blob("x.txt", "x");
            // The same account and endpoints but with no access key, so the step's requests carry
            // no credentials.
            var anonymous = "AccName='devstoreaccount1' AccessKey='' " + Steps.Endpoints;
            var listing = steps.Run("ListBlobs", "ContainerName='" + name + "' Dataset='l'", "", anonymous).Datasets["l"];
            Assert.Equal(new[] { "x.txt" }, Steps.Column(listing, "Name"));
            // Default permissions make the container private, after which the same anonymous
            // listing fails.
            container.SetPermissions(new BlobContainerPermissions());
            steps.Fails("ListBlobs", "ContainerName='" + name + "' Dataset='l'", "", anonymous);
        }

        [Fact]
        public void ACustomProxyCarriesTheRequests()
        {
            Container();
            // The listing succeeds first without a proxy, so the failure below comes from the
            // proxy settings.
            steps.Run("ListBlobs", "ContainerName='" + name + "' Dataset='l' Timeout='5'");
            // Requests go to port 1 on the loopback address, and the failure comes back with the
            // generic STORAGE_EXCEPTION code.
            var error = steps.Fails("ListBlobs", "ContainerName='" + name + "' Dataset='l' Timeout='5' ProxyType='Use_Custom_Proxy' ProxyServer='127.0.0.1' ProxyPort='1'");
            Assert.Equal(AzureStorageError.STORAGE_EXCEPTION, error.Code);
        }

        /// <summary>
        /// Creates the test's container at the given public access level, private by default, and
        /// returns its reference for checks.
        /// </summary>
        private CloudBlobContainer Container(BlobContainerPublicAccessType access = BlobContainerPublicAccessType.Off)
        {
            var container = blobs.GetContainerReference(name);
            container.Create(access);
            return container;
        }

        /// <summary>
        /// Uploads the text as a block blob into the test's container, which Container must have
        /// created first.
        /// </summary>
        private CloudBlockBlob Blob(string blobName, string text)
        {
            var blob = blobs.GetContainerReference(name).GetBlockBlobReference(blobName);
            blob.UploadText(text);
            return blob;
        }
    }
}
