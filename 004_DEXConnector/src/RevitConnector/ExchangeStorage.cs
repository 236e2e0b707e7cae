/*
 * Persists connector state inside the Revit document using Extensible Storage. Each schema class
 * returns its already-registered schema or builds one with a single field under a fixed GUID.
 * ExchangeManager serializes Globals.Exchanges as JSON into an entity on one DataStorage element,
 * which it tags with a fixed Guid through DataStorageUniqueIdSchema, and reads that JSON back as
 * ExchangeStoreItem objects. SaveInDocStorage wraps the write in its own transaction with
 * document-change monitoring switched off, and can then save the document. ReadExchangesElements
 * hands a stored element map to ExchangeElementMap and clears the stored copy.
 */
using System;
using System.Collections.Generic;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using RevitConnector.Helpers;
using RevitConnector.Models;
using RevitConnector.UI;

namespace RevitConnector;

public static class FDXExchangeSchema
{
    /// <summary>
    /// Stored entities are matched by schema GUID, so data written under this GUID is only readable
    /// through a schema with the same one.
    /// </summary>
    private static readonly Guid _schemaGuid = new("{5ef875a3-b2d1-4e73-b36b-62409d835398}");

    public static Schema GetSchema()
    {
        // Lookup returns the schema already registered in the session, so the builder runs at most
        // once per GUID and Finish is never asked to register a duplicate.
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("FDXExchangeList");
        schemaBuilder.AddSimpleField("ExchangeList", typeof(string));

        return schemaBuilder.Finish();
    }
}

/// <summary>
/// Same pattern with a single string field, ExchangeElements, which ReadExchangesElements reads as
/// a JSON map from exchange ID to element id values.
/// </summary>
public static class ExchangeElementsSchema
{
    private static readonly Guid _schemaGuid = new("{A0481D44-227C-4CD1-8975-C64F56B64D9A}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("ExchangeElementsMap");
        schemaBuilder.AddSimpleField("ExchangeElements", typeof(string));
        return schemaBuilder.Finish();
    }
}

/// <summary>
/// Same lookup-or-build pattern with a single string field, ExchangeGroup.
/// </summary>
public static class MapExchangeGroupSchema
{
    private static readonly Guid _schemaGuid = new("{9EBEF774-C2BB-4A57-9B4E-6197801AD28B}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("ExchangeGroupMap");
        schemaBuilder.AddSimpleField("ExchangeGroup", typeof(string));

        return schemaBuilder.Finish();
    }
}

/// <summary>
/// Same lookup-or-build pattern with a single string field, ModifiedExchangeList.
/// </summary>
public static class ModifiedExchangeListSchema
{
    private static readonly Guid _schemaGuid = new("{8de41042-7da6-4d45-afb4-f8e5ba779816}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("FDXModifiedExchangeList");
        schemaBuilder.AddSimpleField("ModifiedExchangeList", typeof(string));

        return schemaBuilder.Finish();
    }
}

/// <summary>
/// Same lookup-or-build pattern with a single string field, ElementExchangeMap.
/// </summary>
public static class FamilyElementExchangeMapSchema
{
    private static readonly Guid _schemaGuid = new("{B3A7D1E2-5F48-4C9A-8E6B-1D2F3A4B5C6D}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("FamilyElementExchangeMap");
        schemaBuilder.AddSimpleField("ElementExchangeMap", typeof(string));
        return schemaBuilder.Finish();
    }
}

/// <summary>
/// Same lookup-or-build pattern with a single string field, FamilyNameMap.
/// </summary>
public static class ExchangeFamilyNameMapSchema
{
    private static readonly Guid _schemaGuid = new("{C4B8E2F3-6A59-4D0B-9F7C-2E3F4A5B6D7E}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("ExchangeFamilyNameMap");
        schemaBuilder.AddSimpleField("FamilyNameMap", typeof(string));
        return schemaBuilder.Finish();
    }
}

internal static class DataStorageUniqueIdSchema
{
    private static readonly Guid _schemaGuid = new("{4147c867-cdfe-42fd-808f-3bbafda73da5}");

    public static Schema GetSchema()
    {
        var schema = Schema.Lookup(_schemaGuid);
        if (schema != null)
        {
            return schema;
        }

        var schemaBuilder = new SchemaBuilder(_schemaGuid);
        schemaBuilder.SetSchemaName("DataStorageUniqueId");
        // Typed as Guid rather than string; GetDataStorage compares it against ExchangeManager's
        // fixed id.
        schemaBuilder.AddSimpleField("Id", typeof(Guid));

        return schemaBuilder.Finish();
    }
}

internal static class ExchangeManager
{
    /// <summary>
    /// Value written into the Id field so GetDataStorage finds and reuses the same DataStorage
    /// element on every write.
    /// </summary>
    private static readonly Guid _dsId = new("{d5ec174e-6367-4b6c-acc6-aa3b9894332b}");

    public static void SaveInDocStorage(Document doc, bool isAutoSaveDocument = true)
    {
        try
        {
            // Disabled so this write is not handled as a document change; the finally block
            // re-enables it even when the write or save throws.
            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
            PluginEntry.Logger.Information($"doc path{doc.PathName}", "SaveInDocStorage");
            PluginEntry.Logger.Information($"doc valid{doc.IsValidObject}", "SaveInDocStorage");

            // Starts its own transaction, so Revit rejects the call while another transaction is
            // already open on this document.
            using (var transaction = new Transaction(doc, "FDX Exchange List"))
            {
                _ = transaction.Start();

                WriteData(doc);

                // A non-committed status is raised as Revit's cancellation exception, which the
                // catch logs and rethrows.
                if (transaction.Commit() != TransactionStatus.Committed)
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The operation was canceled.");
            }

            PluginEntry.Logger.Information("SaveInDocStorage", "SaveInDocStorage");
            // Set before doc.Save, so the flag is already true while that save runs.
            PluginEntry._savedByAddin = true;

            if (doc.IsDocumentSaved() && isAutoSaveDocument)
            {
                doc.Save();
                PluginEntry.Logger.Information("doc.Save", "SaveInDocStorage");
            }

            PluginEntry.Logger.Information("End SaveInDocStorage", "SaveInDocStorage");
        }
        catch (Exception ex)
        {
            PluginEntry.Logger?.Error(ex);
            throw;
        }
        finally
        {
            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
        }
    }

    public static List<ExchangeStoreItem> ReadExchangeList(RevitAPI.Interfaces.IRevitDocument doc)
    {
        return ReadExchangeList(doc.GetNativeElement<Document>());
    }

    public static List<ExchangeStoreItem> ReadExchangeList(Document doc)
    {
        // Takes the first DataStorage that carries a valid entity of this schema, without checking
        // the _dsId tag.
        var entity = GetEntity(doc);
        if (entity == null || !entity.IsValid())
        {
            return [];
        }

        var retrieveExchanges = new List<ExchangeStoreItem>();
        // The empty list created above is replaced; a JSON result of null falls back to an empty
        // list below.
        retrieveExchanges = JsonConvert.DeserializeObject<List<ExchangeStoreItem>>(entity.Get<string>("ExchangeList"), new XYZProxyJsonConverter());

        if (retrieveExchanges == null)
        {
            return [];
        }

        foreach (var exchange in retrieveExchanges)
        {
            // Entries stored without ExchangeImportDetails get one built from the obsolete
            // ImportLevel flag; entries that already have it are left as they are.
            exchange.ExchangeImportDetails ??= new ExchangeImportDetails
            {
                ImportLevel = exchange.ImportLevel
            };
        }

        return retrieveExchanges;
    }

    internal static DataStorage GetDataStorage(Document doc)
    {
        foreach (var r in new FilteredElementCollector(doc).OfClass(typeof(DataStorage)))
        {
            // GetEntity returns an invalid entity when the element has no data for the schema,
            // hence the IsValid check before reading Id.
            var drEntity = ((DataStorage)r).GetEntity(DataStorageUniqueIdSchema.GetSchema());
            if (drEntity.IsValid())
            {
                if (drEntity.Get<Guid>("Id").Equals(_dsId))
                {
                    return (DataStorage)r;
                }
            }
        }

        // Null when no DataStorage carries the tag; WriteData then creates one.
        return null;
    }

    public static void WriteData(Document doc)
    {
        var ds = GetDataStorage(doc);
        if (ds == null)
        {
            ds = DataStorage.Create(doc);
        }

        var entity = new Entity(FDXExchangeSchema.GetSchema());
        // The whole list is serialized on every call, replacing the previous JSON.
        entity.Set("ExchangeList", JsonConvert.SerializeObject(Globals.Exchanges, new XYZProxyJsonConverter()));

        var de = new Entity(DataStorageUniqueIdSchema.GetSchema());
        de.Set("Id", _dsId);
        // Entities of different schemas coexist on one element, so the tag and the exchange list
        // both stay on ds; setting a schema again replaces only that schema's entity.
        ds.SetEntity(de);

        ds.SetEntity(entity);
    }

    private static Entity GetEntity(Document doc)
    {
        foreach (var r in new FilteredElementCollector(doc).OfClass(typeof(DataStorage)))
        {
            var entity = ((DataStorage)r).GetEntity(FDXExchangeSchema.GetSchema());
            if (entity.IsValid())
            {
                return entity;
            }
        }

        return null;
    }

    internal static Entity GetSchemaEntity(Document doc, Schema schema)
    {
        foreach (var r in new FilteredElementCollector(doc).OfClass(typeof(DataStorage)))
        {
            var entity = ((DataStorage)r).GetEntity(schema);
            if (entity.IsValid())
            {
                return entity;
            }
        }

        return null;
    }

    public static void ReadExchangesElements(RevitAPI.Interfaces.IRevitDocument doc)
    {
        ReadExchangesElements(doc.GetNativeElement<Document>());
    }

    /// <summary>
    /// Any failure is logged and swallowed, so a bad map never stops the caller.
    /// </summary>
    public static void ReadExchangesElements(Document doc)
    {
        try
        {
            var entity = GetSchemaEntity(doc, ExchangeElementsSchema.GetSchema());
            if (entity == null || !entity.IsValid())
            {
                return;
            }

            var elementsJson = entity.Get<string>("ExchangeElements");

            // A blank value, including one cleared by an earlier run, is skipped.
            if (!string.IsNullOrWhiteSpace(elementsJson))
            {
                var typedMap = JsonConvert.DeserializeObject<Dictionary<string, List<long>>>(elementsJson);
                if (typedMap != null)
                {
                    ExchangeElementMap.SetExchangesElements(doc, typedMap);
                    // Clearing the stored JSON makes the map apply only once, because later reads
                    // find a blank string. Entity.Set changes only this copy, so it is written
                    // back to the first DataStorage that holds the schema; SetEntity modifies the
                    // document and needs an open transaction.
                    var empty = string.Empty;
                    entity.Set("ExchangeElements", empty);
                    new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).Cast<DataStorage>()
                        .FirstOrDefault(storage => storage.GetEntity(entity.Schema).IsValid())?.SetEntity(entity);
                }
            }
        }
        catch (Exception ex)
        {
            PluginEntry.Logger?.Error(ex);
        }
    }
}
