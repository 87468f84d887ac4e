/*
 * Provides the shared base for the Azure storage activity runtimes. It turns binder settings into
 * an AzureStorgeConfigConstruct and converts failures into ActivityException. Each runtime below
 * first calls GetAzureClient. That method either reads an existing construct from Action.Sessions
 * or builds a fresh one through CreateAzureStorageClient. Each runtime then calls
 * GetAzureStorageError from its catch block. GetSessionObject builds the same construct from a
 * CreateSessionBinder instead. GetAzureStorageError never returns normally: every path ends in a
 * throw.
 */
using System;
using System.Linq;
using System.Net.Sockets;

using AutoMate.Plugins.AmlStatement;

using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Activities;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Data;
using AutoMate.Plugins.Azure.Constructs;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Data.Aml;
using AutoMate.Plugins.Azure.Binders.AzureStorage;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using Microsoft.WindowsAzure.StorageClient.Protocol;

using AutoMate.Resources.Plugins.Azure;
using AutoMate.Plugins.Web.Constructs;
using AutoMate.Plugins.Azure.Binders;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Subclasses implement ExecuteStep. They rely on the protected helpers here for configuration
    /// and error mapping.
    /// </summary>
    public abstract class AzureStorageRunTime : ActivityRuntime
    {

        /// <summary>
        /// Create Azure Storage Client.
        /// </summary>
        /// <param name="Binder"></param>
        /// <returns>An Azure Storage configuration.</returns>
        protected Automate.Plugins.AzureStorage.Constructs.AzureStorgeConfigConstruct CreateAzureStorageClient(IDataBinder Binder)
        {
            // The "as" cast gives null for any other binder type, and the next member access then
            // throws NullReferenceException, so a CredentialsControlBinder must be passed.
            CredentialsControlBinder credentials = Binder as CredentialsControlBinder;

            // set variables
            AzureStorgeConfigConstruct storageClient = new AzureStorgeConfigConstruct();

            // The account name is copied unconditionally. Only the access key below is
            // conditional.
            storageClient.AccountName = credentials.RAccName;

            // A blank or whitespace key leaves AccessKeyID at whatever the construct holds by
            // default, rather than setting it to an empty string.
            if (!string.IsNullOrWhiteSpace(credentials.AccessKey))
            {
                storageClient.AccessKeyID = credentials.AccessKey;
            }
            storageClient.Protocol = credentials.Protocol;
            // Convert.ToInt32 throws if the timeout value cannot be read as an integer. This
            // happens here, before any storage call is attempted.
            storageClient.Timeout = Convert.ToInt32(credentials.Timeout);

            // The three endpoints are copied as given, with no checking at this point.
            storageClient.BlobEndpoint = credentials.BlobEndpoint;
            storageClient.QueueEndpoint = credentials.QueueEndpoint;
            storageClient.TableEndpoint = credentials.TableEndpoint;

            // A proxy construct is always attached, even when no custom proxy is chosen. Port and
            // Type are copied in every case.
            ProxyConstruct prox = new ProxyConstruct();
            prox.Port = Convert.ToInt32(credentials.ProxyPort);
            prox.Type = credentials.ProxyType;
            // The server name and credentials are read only for the custom-proxy type. Any other
            // type leaves them unset.
            if (prox.Type == ProxyType.Use_Custom_Proxy)
            {
                prox.Server = credentials.ProxyServer;
                // A username without a password, or the reverse, sets neither value, so the proxy
                // gets credentials only as a pair.
                if (!string.IsNullOrWhiteSpace(credentials.ProxyUser) && !string.IsNullOrWhiteSpace(credentials.ProxyPassword))
                {
                    prox.Username = credentials.ProxyUser;
                    if (!string.IsNullOrWhiteSpace(credentials.ProxyPassword))
                    {
                        prox.Password = credentials.ProxyPassword;
                    }
                }
            }

            storageClient.Proxy = prox;

            // A new construct is returned on every call, and nothing is cached.
            return storageClient;
        }

        /// <summary>
        /// Get errors from Azure Storage exceptions.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="arg"></param>
        protected void GetAzureStorageError(Exception ex, ErrorArgs arg)
        {
            // Only a StorageException carries an ErrorCode. Any other exception skips this block
            // and reaches the generic STORAGE_EXCEPTION throw at the end, carrying its own
            // message.
            StorageException sex = ex as StorageException;
            if (sex != null)
            {
                // Get custom messages for StorageErrorCodes
                if (sex.ErrorCode == StorageErrorCode.AuthenticationFailure)
                {
                    // Authentication and account errors use fixed resource messages and read
                    // nothing from arg.
                    throw new ActivityException(AzureStorageError.CONNECT_AUTH_FAILED, R.ErrorAuthenticationFailure);
                }
                else if (sex.ErrorCode == StorageErrorCode.AccountNotFound)
                {
                    throw new ActivityException(AzureStorageError.CONNECT_ACCNOTFOUND, R.ErrorAccountNotFound);
                }
                // error code 2 is the code for "503 Server Timeout"
                else if (sex.ErrorCode == StorageErrorCode.ServiceTimeout)
                {
                    throw new ActivityException(AzureStorageError.CONNECT_TIMEOUT, R.ErrorServiceTimeout);
                }
                else if (sex.ErrorCode == StorageErrorCode.AccessDenied)
                {
                    // AccessDenied is reported under the general CONNECT_FAILED code rather than a
                    // code of its own.
                    throw new ActivityException(AzureStorageError.CONNECT_FAILED, R.ErrorAccessDenied);
                }
                else if (sex.ErrorCode == StorageErrorCode.ContainerAlreadyExists)
                {
                    // Container messages are formatted with arg.Container. The runtimes in this
                    // document fill only arg.Resource, so for them this field holds whatever
                    // ErrorArgs sets by default.
                    throw new ActivityException(AzureStorageError.CONTAINER_ALREADY_EXISTS, R.ErrorContainerAlreadyExist_f, arg.Container);
                }
                else if (sex.ErrorCode == StorageErrorCode.ContainerNotFound)
                {
                    throw new ActivityException(AzureStorageError.CONTAINER_NOT_FOUND, R.ErrorContainerNotExist_f, arg.Container);
                }
                else if (sex.ErrorCode == StorageErrorCode.BlobAlreadyExists)
                {
                    // Blob messages take their name from arg.Blob.
                    throw new ActivityException(AzureStorageError.BLOB_ALREADY_EXISTS, R.ErrorBlobAlreadyExist_f, arg.Blob);
                }
                else if (sex.ErrorCode == StorageErrorCode.BlobNotFound)
                {
                    throw new ActivityException(AzureStorageError.BLOB_NOT_FOUND, R.ErrorBlobNotExist_f, arg.Blob);
                }
                else if (sex.ErrorCode == StorageErrorCode.ResourceAlreadyExists)
                {
                    // Two service messages arrive under ResourceAlreadyExists but are not about an
                    // existing resource. They are reported as a generic storage failure with the
                    // service text.
                    string sMessage = sex.Message;
                    if (!string.IsNullOrWhiteSpace(sMessage))
                    {
                        // Both sides are compared in lower case, so the match ignores case. The
                        // literal phrases must stay lower case for it to work. For example, "This
                        // operation is not permitted because the blob has snapshots." matches here
                        // and yields STORAGE_EXCEPTION.
                        if (sMessage.ToLower().Contains("this operation is not permitted because the blob has snapshots")
                            || sMessage.ToLower().Contains("the specified container is being deleted. try operation later"))
                        {
                            throw new ActivityException(AzureStorageError.STORAGE_EXCEPTION, R.ErrorAzureStorageFailed_f, sex.Message);
                        }
                    }

                    // Any other ResourceAlreadyExists message names arg.Resource, which the table
                    // and queue runtimes set to the table or queue name.
                    throw new ActivityException(AzureStorageError.RESOURCE_ALREADY_EXISTS, R.ErrorResourceAlreadyExist_f, arg.Resource);
                }
                else if (sex.ErrorCode == StorageErrorCode.ResourceNotFound)
                {
                    // ResourceNotFound is where a missing table or queue ends up, named through
                    // arg.Resource.
                    throw new ActivityException(AzureStorageError.RESOURCE_NOT_FOUND, R.ErrorResourceNotExist_f, arg.Resource);
                }
                else
                {
                    // throw all other errors with Azure Storage Exception
                    string sError = string.Format("{0} : {1}", sex.ErrorCode, sex.Message);
                    // Unmapped storage codes keep both parts, formatted as "ErrorCode : Message",
                    // inside the generic STORAGE_EXCEPTION.
                    throw new ActivityException(AzureStorageError.STORAGE_EXCEPTION, R.ErrorAzureStorageFailed_f, sError);
                }
            }

            // Not any of the Azure Storage errors.
            throw new ActivityException(AzureStorageError.STORAGE_EXCEPTION, R.ErrorAzureStorageFailed_f, ex.Message);
        }





        /// <summary>
        /// If session name is in use, return existing session client else create new Azure Storage client
        /// </summary>
        /// <param name="Binder"></param>
        /// <returns></returns>
        protected AzureStorgeConfigConstruct GetAzureClient(IDataBinder Binder)
        {
            // The same cast precondition applies as in CreateAzureStorageClient.
            CredentialsControlBinder credentials = Binder as CredentialsControlBinder;
            // With UseSession, the construct is taken from Action.Sessions under SessionName and
            // cast. The stored object must be an AzureStorgeConfigConstruct or the cast throws
            // InvalidCastException. Any other provider builds a new construct.
            return credentials.Provider == ConnectionType.UseSession ? (AzureStorgeConfigConstruct)Action.Sessions[credentials.SessionName] :
                CreateAzureStorageClient(credentials);
        }


        /// <summary>
        /// Get client object from Create Session Binder
        /// </summary>
        /// <param name="Binder"></param>
        /// <returns></returns>
        protected AzureStorgeConfigConstruct GetSessionObject(IDataBinder Binder)
        {
            // This repeats the field mapping of CreateAzureStorageClient but reads a
            // CreateSessionBinder, so a change to one mapping has to be copied to the other.
            CreateSessionBinder credentials = Binder as CreateSessionBinder;

            AzureStorgeConfigConstruct storageClient = new AzureStorgeConfigConstruct();

            storageClient.AccountName = credentials.RAccName;

            if (!string.IsNullOrWhiteSpace(credentials.AccessKey))
            {
                storageClient.AccessKeyID = credentials.AccessKey;
            }
            storageClient.Protocol = credentials.Protocol;
            // As above, a timeout or proxy port that cannot be read as an integer makes
            // Convert.ToInt32 throw.
            storageClient.Timeout = Convert.ToInt32(credentials.Timeout);

            storageClient.BlobEndpoint = credentials.BlobEndpoint;
            storageClient.QueueEndpoint = credentials.QueueEndpoint;
            storageClient.TableEndpoint = credentials.TableEndpoint;

            ProxyConstruct prox = new ProxyConstruct();
            prox.Port = Convert.ToInt32(credentials.ProxyPort);
            prox.Type = credentials.ProxyType;
            if (prox.Type == ProxyType.Use_Custom_Proxy)
            {
                prox.Server = credentials.ProxyServer;
                // Proxy credentials are copied only as a pair, and only for the custom-proxy type.
                if (!string.IsNullOrWhiteSpace(credentials.ProxyUser) && !string.IsNullOrWhiteSpace(credentials.ProxyPassword))
                {
                    prox.Username = credentials.ProxyUser;
                    if (!string.IsNullOrWhiteSpace(credentials.ProxyPassword))
                    {
                        prox.Password = credentials.ProxyPassword;
                    }
                }
            }

            storageClient.Proxy = prox;

            return storageClient;
        }
    }
}
