/*
 * Record for one exchange as persisted in the document. ReadExchangeList deserializes a list of
 * these from the stored JSON with default settings, so the property names act as the JSON keys.
 */
using System;
using System.Collections.Generic;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using RevitConnector.Models;
using RevitConnector.UI;

namespace RevitConnector;

internal class ExchangeStoreItem
{
    public string Region { get; set; }

    public string HubId { get; set; }

    public string ExchangeID { get; set; }

    public string CollectionID { get; set; }

    public string FileUrn { get; set; }

    public string FileVersionUrn { get; set; }

    public DateTime LastModified { get; set; }

    public string ProjectUrn { get; set; }

    public ProjectType ProjectType { get; set; }

    public string FolderUrn { get; set; }

    public bool HasCommits { get; set; }

    public FilterType SelectedFilter { get; set; }

    /// <summary>
    /// Initialized collections stay empty rather than null when the stored JSON omits the key.
    /// </summary>
    public List<long> Categories { get; set; } = [];

    public string UserId { get; set; }

    public string FolderPath { get; set; }

    public bool IsExchangeFromRead { get; set; }

    public Guid ExternalGuid { get; set; }

    /// <summary>
    /// -1 is kept unless a value is assigned or read from JSON; Default3DViewId follows the same
    /// rule.
    /// </summary>
    public long ViewId { get; set; } = -1;

    public List<long> SelectedElementIdList { get; set; } = [];

    public List<long> FilterIds { get; set; } = [];

    public long Default3DViewId { get; set; } = -1;

    /// <summary>
    /// Still deserialized because ReadExchangeList copies it into a new ExchangeImportDetails when
    /// that property is missing.
    /// </summary>
    [Obsolete]
    public bool ImportLevel { get; set; }

    public string Name { get; set; }

    public bool ExportRooms { get; set; }

    public bool ExportZones { get; set; }

    public bool ExportSpaces { get; set; }

    public bool ExcludeRvtLink { get; set; }

    public ExchangeImportDetails ExchangeImportDetails { get; set; }

    public string FolderTitle { get; set; }

    public DateTime CreateTime { get; set; }

    public string ExchangeDescription { get; set; }

    public string CreatedBy { get; set; }

    public string UpdatedBy { get; set; }

    public string SchemaNamespace { get; set; }

    public string ExchangeThumbnail { get; set; }

    public string ProjectName { get; set; }

    public bool IsExchangeVisible { get; set; }
}
