using System.Collections.Generic;
using AutoMate.Plugins.Azure.Data.Aml;

namespace AutoMate.Plugins.Azure.Binders.AzureStorage
{
    /// <summary>
    /// Settings of the list-tables step.
    /// </summary>
    public class ListTablesBinder : CredentialsControlBinder
    {
        public string RDataset { get; set; }

        public string Prefix { get; set; }
    }

    /// <summary>
    /// Settings of the create-table step.
    /// </summary>
    public class CreateTableBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }
    }

    /// <summary>
    /// Settings of the delete-table step.
    /// </summary>
    public class DeleteTableBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }
    }

    /// <summary>
    /// Settings of the insert-entity step; its properties come as Property objects.
    /// </summary>
    public class InsertEntityBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }

        public string RPartitionKey { get; set; }

        public string RRowKey { get; set; }
    }

    /// <summary>
    /// Settings of the update-entity step.
    /// </summary>
    public class UpdateEntityBinder : InsertEntityBinder
    {
        public string NewPartitionKey { get; set; }

        public string NewRowKey { get; set; }

        public List<Property> Property { get; } = new List<Property>();
    }

    /// <summary>
    /// Settings of the delete-entity step.
    /// </summary>
    public class DeleteEntityBinder : InsertEntityBinder
    {
    }

    /// <summary>
    /// Settings of the delete-entities step; its query is the QUERY parameter.
    /// </summary>
    public class DeleteEntitiesBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }
    }

    /// <summary>
    /// Settings of the list-entities step.
    /// </summary>
    public class ListEntitiesBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }

        public string RDataset { get; set; }

        public string Query { get; set; }
    }

    /// <summary>
    /// Settings of the download-entities step; the file and column options are parameters.
    /// </summary>
    public class DownloadEntitiesBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }
    }

    /// <summary>
    /// Settings of the upload-entities step.
    /// </summary>
    public class UploadEntitiesBinder : CredentialsControlBinder
    {
        public string RTableName { get; set; }

        public string RFile { get; set; }

        public bool bUseColumnHeader { get; set; } = true;
    }
}
