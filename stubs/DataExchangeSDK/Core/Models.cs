// Stand-in for the data classes of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Core.*), written from what
// 003, 011 and 004 read and set on them.
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Interface;

namespace Autodesk.DataExchange.Core.Enums
{
    public enum ProjectType { ACC, BIM360 }

    public enum NotificationType { Error, Warning, Info, Validation, Transient }
}

namespace Autodesk.DataExchange.Core.Models
{
    /// <summary>An exchange as the connector and the UI see it.</summary>
    public class DataExchange : IDataExchange
    {
        public string ExchangeID { get; set; }
        public string CollectionID { get; set; }
        public string ExchangeTitle { get; set; }
        public string ExchangeDescription { get; set; }
        public string FileURN { get; set; }
        /// <summary>Version URN of the exchange file; it ends in "=&lt;version&gt;".</summary>
        public string FileVersionId { get; set; }
        public string FolderURN { get; set; }
        public string FolderPath { get; set; }
        public string ProjectURN { get; set; }
        public string ProjectName { get; set; }
        public ProjectType ProjectType { get; set; }
        public string HubId { get; set; }
        public string HubRegion { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime Updated { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string SchemaNamespace { get; set; }
        public string ExchangeThumbnail { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        public bool IsValid { get; set; }
        public ValidationStatus ValidationStatus { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public bool IsExchangeVisible { get; set; } = true;
        public bool IsExchangeFromRead { get; set; }
        public Guid ExternalGuid { get; set; }

        /// <summary>The version number at the end of <see cref="FileVersionId"/> (1 when it has none).</summary>
        public int GetExchangeVersion()
        {
            return int.TryParse(FileVersionId?.Split('=').LastOrDefault(), out int version) ? version : 1;
        }

        /// <summary>Takes over what an exchange item holds; returns this exchange.</summary>
        public DataExchange FromExchangeItem(ExchangeItem item)
        {
            ExchangeID = item.ExchangeID;
            CollectionID = item.ContainerID;
            ExchangeTitle = item.Name;
            ExchangeDescription = item.Description;
            FileURN = item.FileURN;
            FileVersionId = item.FileVersionURN;
            FolderURN = item.FolderURN;
            FolderPath = item.FolderTitle;
            ProjectURN = item.ProjectURN;
            ProjectName = item.ProjectName;
            ProjectType = item.ProjectType;
            HubId = item.HubId;
            HubRegion = item.HubRegion;
            Updated = item.LastModified;
            CreatedBy = item.CreatedBy;
            UpdatedBy = item.LastModifiedBy;
            SchemaNamespace = item.SchemaNamespace;
            ExchangeThumbnail = item.ExchangeThumnail;
            IsExchangeVisible = item.IsExchangeVisible;
            IsExchangeFromRead = item.IsExchangeFromRead;
            ExternalGuid = item.ExternalGuid;
            IsUpdateAvailable = item.IsUpdateEnabled;
            return this;
        }
    }

    public class DataExchangeIdentifier
    {
        public string ExchangeId { get; set; }
        public string CollectionId { get; set; }
        public string HubId { get; set; }
    }

    /// <summary>What a connector gives to create an exchange.</summary>
    public class ExchangeInput
    {
        public string ExchangeTitle { get; set; }
        public string ExchangeDescription { get; set; }
        public string HubId { get; set; }
        public string HubRegion { get; set; }
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
        public ProjectType? ProjectType { get; set; }
        public string FolderID { get; set; }
        public string FolderPath { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }

    public class ExchangeSearchFilter
    {
    }

    public class ValidationStatus
    {
        public int StatusCode { get; set; }
        public string ResponseMessage { get; set; }
    }

    public class UserAccount
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserId { get; set; }
    }

    public class ProjectInformation
    {
        public string ProjectName { get; set; }
        public ProjectType ProjectType { get; set; }
    }

    public class DeletedFolders
    {
        public string FolderURN { get; set; }
        public bool Deleted { get; set; }
    }

    public class FolderInfo
    {
        public string FolderId { get; set; }
        public string ProjectId { get; set; }
        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// The hosting provider's description of an exchange's file item: the item (Data), its versions (Included) and
    /// its thumbnail, as the bytes it came in.
    /// </summary>
    public class ExchangeMetadataDescriptor
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string ResponseMessage { get; set; }
        public ExchangeMetadata Metadata { get; set; }
    }

    public class ExchangeMetadata
    {
        public MetadataItem Data { get; set; }
        public List<MetadataVersion> Included { get; set; } = new List<MetadataVersion>();
        public byte[] ThumbnailsImage { get; set; }
    }

    public class MetadataItem
    {
        public MetadataItemAttributes Attributes { get; set; } = new MetadataItemAttributes();
    }

    public class MetadataItemAttributes
    {
        public bool Hidden { get; set; }
        public string PathInProject { get; set; }
        public string CreateUserName { get; set; }
        public string LastModifiedUserName { get; set; }
    }

    public class MetadataVersion
    {
        public MetadataVersionAttributes Attributes { get; set; } = new MetadataVersionAttributes();
        public MetadataVersionRelationships Relationships { get; set; } = new MetadataVersionRelationships();
    }

    public class MetadataVersionAttributes
    {
        public int VersionNumber { get; set; }
    }

    public class MetadataVersionRelationships
    {
        public MetadataLinkHolder Thumbnails { get; set; } = new MetadataLinkHolder();
    }

    public class MetadataLinkHolder
    {
        public MetadataLinkMeta Meta { get; set; } = new MetadataLinkMeta();
    }

    public class MetadataLinkMeta
    {
        public MetadataLink Link { get; set; } = new MetadataLink();
    }

    public class MetadataLink
    {
        public string Href { get; set; }
    }
}

namespace Autodesk.DataExchange.Core
{
    /// <summary>An exchange as a connector keeps it with its document.</summary>
    public class ExchangeItem : IExchangeItem
    {
        public string ExchangeID { get; set; }
        /// <summary>The collection that holds the exchange.</summary>
        public string ContainerID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HubId { get; set; }
        public string HubRegion { get; set; }
        public string FileURN { get; set; }
        public string FileVersionURN { get; set; }
        /// <summary>The same value as <see cref="FileVersionURN"/>.</summary>
        public string FileVersion { get => FileVersionURN; set => FileVersionURN = value; }
        public DateTime LastModified { get; set; }
        public string CreatedDateTime { get; set; }
        public string ProjectURN { get; set; }
        public string ProjectName { get; set; }
        public ProjectType ProjectType { get; set; }
        public string FolderURN { get; set; }
        public string FolderTitle { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
        public string SchemaNamespace { get; set; }
        public string ExchangeThumnail { get; set; }
        public bool IsExchangeFromRead { get; set; }
        public bool IsExchangeVisible { get; set; } = true;
        public bool IsUpdateEnabled { get; set; }
        public Guid ExternalGuid { get; set; }

        /// <summary>Takes over what a data exchange holds (<see cref="IsExchangeFromRead"/> stays as it is).</summary>
        public void FromDataExchange(Models.DataExchange dataExchange)
        {
            ExchangeID = dataExchange.ExchangeID;
            ContainerID = dataExchange.CollectionID;
            Name = dataExchange.ExchangeTitle;
            Description = dataExchange.ExchangeDescription;
            HubId = dataExchange.HubId;
            HubRegion = dataExchange.HubRegion;
            FileURN = dataExchange.FileURN;
            FileVersionURN = dataExchange.FileVersionId;
            LastModified = dataExchange.Updated;
            CreatedDateTime = dataExchange.CreateTime.ToString("o");
            ProjectURN = dataExchange.ProjectURN;
            ProjectName = dataExchange.ProjectName;
            ProjectType = dataExchange.ProjectType;
            FolderURN = dataExchange.FolderURN;
            FolderTitle = dataExchange.FolderPath;
            CreatedBy = dataExchange.CreatedBy;
            LastModifiedBy = dataExchange.UpdatedBy;
            SchemaNamespace = dataExchange.SchemaNamespace;
            ExchangeThumnail = dataExchange.ExchangeThumbnail;
            IsExchangeVisible = dataExchange.IsExchangeVisible;
            IsUpdateEnabled = dataExchange.IsUpdateAvailable;
            ExternalGuid = dataExchange.ExternalGuid;
        }
    }

    /// <summary>Base of the arguments a test harness hands in to answer a dialog in place of the user.</summary>
    public class SuppressUIArgs
    {
    }
}

namespace Autodesk.DataExchange.Core.Events
{
    public class BeforeCreateExchangeEventArgs : EventArgs
    {
        public Models.ExchangeInput ExchangeInput { get; set; }
    }

    public class AfterCreateExchangeEventArgs : EventArgs
    {
        public Models.DataExchange DataExchange { get; set; }
    }

    public class GetLatestExchangeDetailsEventArgs : EventArgs
    {
        public ExchangeItem ExchangeItem { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }

    public class AfterGetLatestExchangeDetailsEventArgs : EventArgs
    {
        public ExchangeItem ExchangeItem { get; set; }
    }

    public class ExchangeUpdatedEventArgs : EventArgs
    {
        public string ExchangeID { get; set; }
    }
}
