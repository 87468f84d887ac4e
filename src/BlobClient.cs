/*
 * Carries out the container and blob steps on the account that ConnectToAzureStorage sets up, so
 * that call must come first: until then Account and Context are null. Each public method gets a
 * fresh service client through Service and references through Container or Blob. It makes its
 * requests inside Run with the shared Context, so library failures leave as coded
 * StorageExceptions and requests take the proxy. Listings fill datasets through NewDataSet and
 * AddRow, and every blob is addressed as a block blob.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AutoMate.Plugins.Azure.Constructs;
using AutoMate.Plugins.Types;
using Automate.Plugins.AzureStorage.Constructs;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Automate.Plugins.AzureStorage.Client
{
    /// <summary>
    /// The container and blob calls of the steps, made through the storage library's blob
    /// service.
    /// </summary>
    public class BlobClient : AzureStorageClient
    {
        public void CreateContainer(string name, BlobContainerPublicAccessType publicAccess, NameValueCollection metadata)
        {
            Run(() =>
            {
                var container = Container(name);
                // Clearing first gives the new container exactly the given pairs; the reference is
                // fresh, so there is nothing stored to keep.
                MergeMetadata(container.Metadata, metadata, true);
                container.Create(publicAccess, null, Context);
            });
        }

        public void DeleteContainer(string name)
        {
            Run(() => Container(name).Delete(null, null, Context));
        }

        public DataSet ListContainers(string prefix, ContainerListingDetails details)
        {
            var result = NewDataSet("Name", "Uri", "LastModified");
            // ToList runs inside Run because the listing is lazy: its requests happen during
            // enumeration, and a failure outside Run would leave uncoded.
            foreach (var container in Run(() => Service().ListContainers(prefix, details, null, Context).ToList()))
            {
                // Metadata is only filled when details asks for it, and each metadata name becomes
                // a column, so a pair owner=ops adds an owner column.
                AddRow(result, new Dictionary<string, object>
                {
                    { "Name", container.Name },
                    { "Uri", container.Uri },
                    { "LastModified", container.Properties.LastModified }
                }, container.Metadata);
            }
            return result;
        }

        public void UpdateContainer(string name, UpdateContainerConstruct construct)
        {
            Run(() =>
            {
                var container = Container(name);
                // Fetching first loads the stored metadata; without it the merge would start empty
                // and SetMetadata would drop every pair not given here.
                container.FetchAttributes(null, null, Context);
                MergeMetadata(container.Metadata, construct.MetaData, construct.ClearMetadata);
                container.SetMetadata(null, null, Context);

                // Reading the current permissions keeps the public access and any stored policy
                // that this update does not name.
                var permissions = container.GetPermissions(null, null, Context);
                if (construct.UpdatePublicAccess)
                {
                    permissions.PublicAccess = construct.PublicAccess;
                }
                if (construct.ClearPolicies)
                {
                    permissions.SharedAccessPolicies.Clear();
                }
                foreach (var policy in construct.Policies)
                {
                    // The indexer replaces a policy of the same name: with stored r1 and r2 and a
                    // given r2, r1 stays and r2 changes.
                    permissions.SharedAccessPolicies[policy.Name] = ToBlobPolicy(policy);
                }
                container.SetPermissions(permissions, null, null, Context);
            });
        }

        public DataSet GetContainerPermissions(string name, out string accessLevel)
        {
            var permissions = Run(() => Container(name).GetPermissions(null, null, Context));
            accessLevel = permissions.PublicAccess.ToString();
            var result = NewDataSet("Name", "StartTime", "ExpiryTime", "Permissions");
            foreach (var policy in permissions.SharedAccessPolicies)
            {
                AddRow(result, new Dictionary<string, object>
                {
                    { "Name", policy.Key },
                    { "StartTime", policy.Value.SharedAccessStartTime },
                    { "ExpiryTime", policy.Value.SharedAccessExpiryTime },
                    { "Permissions", SharedAccessBlobPolicy.PermissionsToString(policy.Value.Permissions) }
                });
            }
            return result;
        }

        /// <summary>
        /// Lists every blob with useFlat; otherwise the top level, a virtual folder as a row of its
        /// own.
        /// </summary>
        public DataSet ListBlobs(string containerName, bool useFlat, BlobListingDetails details)
        {
            var result = NewDataSet("Name", "Uri", "Type", "Length", "ContentType", "LastModified");
            // The prefix is null, so the whole container is listed; ToList stays inside Run for
            // the same reason as in ListContainers.
            foreach (var item in Run(() => Container(containerName).ListBlobs(null, useFlat, details, null, Context).ToList()))
            {
                var blob = item as CloudBlob;
                if (blob == null)
                {
                    // A virtual folder's row carries its prefix, such as logs/, and leaves Length,
                    // ContentType and LastModified unset.
                    AddRow(result, new Dictionary<string, object>
                    {
                        { "Name", ((CloudBlobDirectory)item).Prefix },
                        { "Uri", item.Uri },
                        { "Type", "Directory" }
                    });
                    continue;
                }
                var values = new Dictionary<string, object>
                {
                    { "Name", blob.Name },
                    { "Uri", blob.Uri },
                    { "Type", blob.BlobType },
                    { "Length", blob.Properties.Length },
                    { "ContentType", blob.Properties.ContentType },
                    { "LastModified", blob.Properties.LastModified }
                };
                // SnapshotTime becomes a column only when a row brings it, so rows added before
                // that have it unset.
                if (details.HasFlag(BlobListingDetails.Snapshots))
                {
                    values["SnapshotTime"] = blob.SnapshotTime;
                }
                AddRow(result, values, blob.Metadata);
            }
            return result;
        }

        /// <summary>
        /// Uploads the file as a block blob named by the file's name without its folder.
        /// </summary>
        public void UploadBlob(string containerName, string file)
        {
            // C:\data\report.csv becomes the blob report.csv; no access condition is passed, so an
            // existing blob of that name is replaced.
            Run(() => Blob(containerName, Path.GetFileName(file)).UploadFromFile(file, null, null, Context));
        }

        public void UploadBlobText(string containerName, string blobName, string text)
        {
            Run(() => Blob(containerName, blobName).UploadText(text, null, null, null, Context));
        }

        public void DownloadBlob(string containerName, string blobName, string file)
        {
            Run(() => Blob(containerName, blobName).DownloadToFile(file, FileMode.Create, null, null, Context));
        }

        public string DownloadBlobText(string containerName, string blobName)
        {
            return Run(() => Blob(containerName, blobName).DownloadText(null, null, null, Context));
        }

        public void DeleteBlob(string containerName, string blobName, DeleteSnapshotsOption option)
        {
            // The service refuses to delete a blob that has snapshots unless the option includes
            // them.
            Run(() => Blob(containerName, blobName).Delete(option, null, null, Context));
        }

        /// <summary>
        /// Copies on the server and returns once the copy is done.
        /// </summary>
        public void CopyBlob(string sourceContainer, string sourceBlob, string destinationContainer, string destinationBlob)
        {
            Run(() =>
            {
                var destination = Blob(destinationContainer, destinationBlob);
                // StartCopy only asks the service to copy from the source's address, and it may
                // return while the copy is still running.
                destination.StartCopy(Blob(sourceContainer, sourceBlob), null, null, null, Context);
                destination.FetchAttributes(null, null, Context);
                // Each FetchAttributes refreshes CopyState; with 500 ms between polls, a copy that
                // needs 1.2 s is seen as finished after three sleeps, about 1.5 s.
                while (destination.CopyState.Status == CopyStatus.Pending)
                {
                    Thread.Sleep(500);
                    destination.FetchAttributes(null, null, Context);
                }
                if (destination.CopyState.Status != CopyStatus.Success)
                {
                    // Failed or Aborted ends here; this InvalidOperationException is not a
                    // StorageException, so Run lets it pass uncoded.
                    throw new InvalidOperationException("The copy ended " + destination.CopyState.Status + ": " + destination.CopyState.StatusDescription);
                }
            });
        }

        /// <summary>
        /// Copies the blob, then deletes the source with the snapshot option unless it is the
        /// destination.
        /// </summary>
        public void RenameBlob(string sourceContainer, string sourceBlob, string destinationContainer, string destinationBlob, DeleteSnapshotsOption option)
        {
            // Copying first means the source is deleted only once the copy has succeeded, since
            // CopyBlob throws otherwise and the delete is skipped.
            CopyBlob(sourceContainer, sourceBlob, destinationContainer, destinationBlob);
            // The names are compared exactly, so renaming a blob to itself copies it onto itself
            // and deletes nothing.
            if (sourceContainer != destinationContainer || sourceBlob != destinationBlob)
            {
                DeleteBlob(sourceContainer, sourceBlob, option);
            }
        }

        public void SnapShotBlob(string containerName, string blobName)
        {
            Run(() => Blob(containerName, blobName).Snapshot(null, null, null, Context));
        }

        /// <summary>
        /// Sets the metadata as UpdateContainer does and, with SetProperty, each standard property
        /// that is given.
        /// </summary>
        public void SetBlobProperties(string containerName, string blobName, UpdateBlobConstruct construct)
        {
            Run(() =>
            {
                var blob = Blob(containerName, blobName);
                // Fetching loads metadata and properties: the merge needs the stored pairs, and
                // SetProperties sends every property that Properties holds.
                blob.FetchAttributes(null, null, Context);
                MergeMetadata(blob.Metadata, construct.MetaData, construct.ClearMetadata);
                blob.SetMetadata(null, null, Context);
                if (construct.SetProperty)
                {
                    var properties = blob.Properties;
                    // Given keeps the current value for null or empty input, so an empty
                    // CacheControl leaves max-age=60 as it was, and this step cannot clear a
                    // property.
                    properties.CacheControl = Given(construct.CacheControl, properties.CacheControl);
                    properties.ContentLanguage = Given(construct.ContentLanguage, properties.ContentLanguage);
                    properties.ContentEncoding = Given(construct.ContentEncoding, properties.ContentEncoding);
                    properties.ContentType = Given(construct.ContentType, properties.ContentType);
                    properties.ContentMD5 = Given(construct.ContentMD5, properties.ContentMD5);
                    blob.SetProperties(null, null, Context);
                }
            });
        }

        /// <summary>
        /// The blob's address (the container's without a blob name) with a signature: of the stored
        /// policy that the policy names, or of its own times and permissions.
        /// </summary>
        public string GetSharedAccessSignature(string containerName, string blobName, SharedAccessPolicyConstruct policy)
        {
            // A named stored policy supplies its own times and permissions, so only the name goes
            // into the signature and the construct's times are ignored.
            var blobPolicy = string.IsNullOrEmpty(policy.Name) ? ToBlobPolicy(policy) : null;
            var container = Container(containerName);
            if (string.IsNullOrWhiteSpace(blobName))
            {
                // The signature is computed locally with the account key, so no request goes out
                // and Run is not used; the query string it returns begins with ?.
                return container.Uri + container.GetSharedAccessSignature(blobPolicy, policy.Name);
            }
            var blob = container.GetBlockBlobReference(blobName);
            return blob.Uri + blob.GetSharedAccessSignature(blobPolicy, policy.Name);
        }

        private static SharedAccessBlobPolicy ToBlobPolicy(SharedAccessPolicyConstruct policy)
        {
            // Each true flag adds its permission: Read and List give Read|List, and all false give
            // no permission.
            return new SharedAccessBlobPolicy
            {
                SharedAccessStartTime = ToTime(policy.StartTime),
                SharedAccessExpiryTime = ToTime(policy.ExpiryTime),
                Permissions = (policy.Read ? SharedAccessBlobPermissions.Read : 0)
                    | (policy.Write ? SharedAccessBlobPermissions.Write : 0)
                    | (policy.Delete ? SharedAccessBlobPermissions.Delete : 0)
                    | (policy.List ? SharedAccessBlobPermissions.List : 0)
            };
        }

        private static DateTimeOffset? ToTime(string text)
        {
            // Blank text means no time; other text is parsed with the invariant culture, takes the
            // local offset when it has none, and throws FormatException when unreadable.
            return string.IsNullOrWhiteSpace(text) ? (DateTimeOffset?)null : DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Given(string value, string current)
        {
            return string.IsNullOrEmpty(value) ? current : value;
        }

        private CloudBlobClient Service()
        {
            // A client is made for each call so that the timeout lands on its default options;
            // without a configured timeout, the library's own stay.
            var service = Account.CreateCloudBlobClient();
            SetTimeout(service.DefaultRequestOptions);
            return service;
        }

        private CloudBlobContainer Container(string name)
        {
            return Service().GetContainerReference(name);
        }

        private CloudBlockBlob Blob(string containerName, string blobName)
        {
            return Container(containerName).GetBlockBlobReference(blobName);
        }
    }
}
