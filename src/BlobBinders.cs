using System.Collections.Generic;
using AutoMate.Plugins.Azure.Data;
using Automate.Plugins.AzureStorage.Data;
using Microsoft.WindowsAzure.Storage.Blob;

namespace AutoMate.Plugins.Azure.Binders.AzureStorage
{
    /// <summary>
    /// Settings of the create-container step.
    /// </summary>
    public class CreateContainerBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public BlobContainerPublicAccessType PublicAccess { get; set; }
    }

    /// <summary>
    /// Settings of the delete-container step.
    /// </summary>
    public class DeleteContainerBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }
    }

    /// <summary>
    /// Settings of the list-containers step.
    /// </summary>
    public class ListContainersBinder : CredentialsControlBinder
    {
        public string RDataset { get; set; }

        public string Prefix { get; set; }

        public ContainerListingDetails ListingDetail { get; set; }
    }

    /// <summary>
    /// Settings of the update-container step.
    /// </summary>
    public class UpdateContainerBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public bool bPublicAccess { get; set; }

        public BlobContainerPublicAccessType PublicAccessMode { get; set; }

        public bool bClearMetadata { get; set; }

        public bool bClearSharedAccess { get; set; }

        public List<MetaData> Metadata { get; } = new List<MetaData>();

        public List<SharedAccessPolicy> SharedAccessPolicy { get; } = new List<SharedAccessPolicy>();
    }

    /// <summary>
    /// Settings of the get-container-permissions step.
    /// </summary>
    public class GetContainerPermissionsBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string ResultVariable { get; set; }

        public string Dataset { get; set; }
    }

    /// <summary>
    /// Settings of the list-blobs step.
    /// </summary>
    public class ListBlobsBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RDataset { get; set; }

        public BlobListingDetails ListingDetail { get; set; }

        public bool bUseFlatListing { get; set; }
    }

    /// <summary>
    /// Settings of the upload-blob step: a file, or a blob name and its text.
    /// </summary>
    public class UploadBlobBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }

        public string RText { get; set; }

        public string File { get; set; }
    }

    /// <summary>
    /// Settings of the download-blob step.
    /// </summary>
    public class DownloadBlobBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }

        public string File { get; set; }

        public bool bOverwrite { get; set; }
    }

    /// <summary>
    /// Settings of the delete-blob step.
    /// </summary>
    public class DeleteBlobBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }

        public DeleteSnapshotsOption DeleteSnapshot { get; set; }
    }

    /// <summary>
    /// Settings of the copy-blob step.
    /// </summary>
    public class CopyBlobBinder : CredentialsControlBinder
    {
        public string RSourceContainer { get; set; }

        public string RSourceBlob { get; set; }

        public string RDestinationContainer { get; set; }

        public string RDestinationBlob { get; set; }
    }

    /// <summary>
    /// Settings of the rename-blob step: a copy, and what becomes of the source's snapshots.
    /// </summary>
    public class RenameBlobBinder : CopyBlobBinder
    {
        public DeleteSnapshotsOption DeleteSnapshotOption { get; set; }
    }

    /// <summary>
    /// Settings of the snapshot-blob step.
    /// </summary>
    public class SnapshotBlobBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }
    }

    /// <summary>
    /// Settings of the set-blob-properties step.
    /// </summary>
    public class SetBlobPropertiesBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }

        public bool bClearMetadata { get; set; }

        public List<MetaData> Metadata { get; } = new List<MetaData>();

        public string CacheControl { get; set; }

        public string ContentLanguage { get; set; }

        public string ContentEncoding { get; set; }

        public string ContentType { get; set; }

        public string ContentMD5 { get; set; }
    }

    /// <summary>
    /// Settings of the get-shared-access-signature step.
    /// </summary>
    public class GetSharedAccessSignatureBinder : CredentialsControlBinder
    {
        public string RContainerName { get; set; }

        public string RBlobName { get; set; }

        public string RResultVariable { get; set; }
    }
}
