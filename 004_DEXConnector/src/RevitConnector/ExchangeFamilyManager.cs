/*
 * Builds a Revit family file from DesignExchange data and brings it into a project.
 * CreateFamilyFromExchange starts a family document from the Generic Model template under the
 * plugin folder, imports the exchange files, records the element map, and saves a uniquely named
 * .rfa beside the project. It returns that path and the geometry center, which
 * LoadAndPlaceFamilyInProject uses to load the family and place one instance inside a single
 * project transaction. For updates, ReloadUpdatedFamily first calls UpdateExchangeAsFamily to
 * rewrite the existing .rfa, then reloads it. Each family document opened here is closed without
 * saving in a finally block, so only an explicit SaveAs reaches disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.Revit.DB;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.UI;

namespace RevitConnector;

/// <summary>
/// Handles the creation of Revit families from DesignExchange files
/// and loading/placing those families into the project document.
/// </summary>
internal class ExchangeFamilyManager
{
    /// <summary>
    /// Only this dependency is null-checked; the logger is always called with ?. so a null logger
    /// just skips logging.
    /// </summary>
    private readonly IRevitAPI _revitAPI;
    /// <summary>
    /// Handed to SetFailuresPreprocessor, which supplies the action that closes the active dialog.
    /// </summary>
    private readonly IConnectorUiManager _uiManager;
    /// <summary>
    /// Root folder that must contain FamilyTemplate\Generic Model.rft.
    /// </summary>
    private readonly string _installationPath;
    private readonly ILogger _logger;

    internal ExchangeFamilyManager(IRevitAPI revitAPI, IConnectorUiManager uiManager, string installationPath, ILogger logger)
    {
        _revitAPI = revitAPI ?? throw new ArgumentNullException(nameof(revitAPI));
        _uiManager = uiManager;
        _installationPath = installationPath;
        _logger = logger;
    }

    /// <summary>
    /// Creates a new family document from the generic model template,
    /// imports the DesignExchange geometry into it, and returns the saved file path.
    /// </summary>
    internal (string familyFilePath, IXYZProxy geometryCenter) CreateFamilyFromExchange(
        IRevitDocument projectDocument,
        ExchangeItem exchangeItem,
        Dictionary<string, List<string>> exchangeFiles,
        CancellationToken cancellationToken)
    {
        // Both guards run before any document is created, so failing them leaves nothing to clean
        // up.
        if (projectDocument.IsFamilyDocument)
            throw new InvalidOperationException("Load As Family is not supported in a family document.");

        // The family file is written into the project's folder, so an unsaved project has no
        // folder to use; this case is reported as a cancellation rather than an error.
        if (string.IsNullOrWhiteSpace(projectDocument.PathName))
            throw new OperationCanceledException("Project document must be saved before loading exchange as family. Operation aborted.");

        cancellationToken.ThrowIfCancellationRequested();

        var templatePath = Path.Combine(_installationPath, "FamilyTemplate", "Generic Model.rft");
        if (!File.Exists(templatePath))
            throw new FileNotFoundException($"Family template not found at: {templatePath}. Ensure 'Generic Model.rft' is present in the plugin installation folder.");

        // PathName was checked non-blank above, so the directory is taken as present.
        var baseDirectory = Path.GetDirectoryName(projectDocument.PathName)!;
        var familyName = SanitizeFileName(exchangeItem.Name);
        // Only existence is checked here; the file is not reserved until SaveAs writes it.
        var familyFilePath = GetUniqueFamilyFilePath(baseDirectory, familyName);

        // Declared outside the try so the finally block can close whatever was opened; it stays
        // null if CreateNewFamilyDocument throws.
        IRevitDocument? familyDoc = null;
        IXYZProxy? geometryCenter = null;

        try
        {
            familyDoc = _revitAPI.CreateNewFamilyDocument(templatePath);
            cancellationToken.ThrowIfCancellationRequested();

            // The import and the map write share one transaction, so an empty import rolls back
            // both before the exception.
            using (var famTransaction = _revitAPI.Factory.CreateTransaction(familyDoc, "Import Exchange into Family"))
            {
                famTransaction.Start();
                var importResult = familyDoc.ImportInFamily(exchangeFiles, true);
                if (importResult.newElementIds == null || importResult.newElementIds.Count == 0)
                {
                    famTransaction.RollBack();
                    throw new InvalidOperationException("No elements were imported into the family document.");
                }

                geometryCenter = importResult.exchangeGeometryCenter;
                // Stored inside the family document under the exchange ID, so the map travels with
                // the saved .rfa.
                familyDoc.SaveFamilyElementExchangeMap(exchangeItem.ExchangeID, importResult.newElementIds);

                famTransaction.Commit();
            }

            // Last cancellation point before the file is written; once SaveAs succeeds the .rfa
            // stays on disk even if later steps fail.
            cancellationToken.ThrowIfCancellationRequested();
            familyDoc.SaveAs(familyFilePath);
            _logger?.Debug($"Family document saved to: {familyFilePath}", "CreateFamilyFromExchange");
        }
        finally
        {
            // Runs on success and on failure; the family document is always discarded from memory
            // after its own SaveAs.
            CloseFamilyDocument(familyDoc);
        }

        return (familyFilePath, geometryCenter);
    }

    /// <summary>
    /// Loads a family from the given file path into the project document,
    /// places a new family instance, persists element mappings, and commits the transaction.
    /// </summary>
    internal (IList<IRevitElementId> newElementIds, Action closeActiveDialog) LoadAndPlaceFamilyInProject(
        IRevitDocument document,
        ExchangeItem exchangeItem,
        string familyFilePath,
        IXYZProxy? geometryCenter)
    {
        IList<IRevitElementId> newFamilyInstanceIds;
        Action closeActiveDialog;
        // Loading, placing and both map writes sit in one transaction, so any failure before
        // Commit rolls back all of them.
        using (var transaction = _revitAPI.Factory.CreateTransaction(document, "FDX Exchange Load As Family"))
        {
            var failureOptions = transaction.GetFailureHandlingOptions();
            // The returned action is passed back to the caller rather than run here.
            closeActiveDialog = failureOptions.SetFailuresPreprocessor(_uiManager);
            transaction.SetFailureHandlingOptions(failureOptions);
            transaction.Start();

            var familyElementId = document.LoadFamily(familyFilePath, false);
            if (familyElementId == null)
            {
                transaction.RollBack();
                throw new InvalidOperationException("Failed to load the family into the project document.");
            }

            // Without a geometry center the instance is placed at the origin (0, 0, 0).
            var placementPoint = geometryCenter ?? new XYZProxy(0, 0, 0);
            var familyInstanceId = document.PlaceFamilyInstance(familyElementId, placementPoint);
            if (familyInstanceId == null)
            {
                transaction.RollBack();
                throw new InvalidOperationException("Failed to place the family instance in the project document.");
            }

            newFamilyInstanceIds = [familyInstanceId];

            // A fresh Guid is assigned to the in-memory item on every load.
            exchangeItem.ExternalGuid = Guid.NewGuid();
            var elementIdValues = newFamilyInstanceIds.Select(n => n.Value).ToList();
            ExchangeElementMap.UpdateExchangeElementMap(document, exchangeItem.ExchangeID, elementIdValues);

            // For example, a path ending in Wall_1.rfa stores "Wall_1"; UpdateExchangeAsFamily and
            // ReloadUpdatedFamily later add ".rfa" back to that name in the project folder.
            var loadFamilyName = Path.GetFileNameWithoutExtension(familyFilePath);
            document.SaveExchangeFamilyNameMap(exchangeItem.ExchangeID, loadFamilyName);

            // Any status other than Committed surfaces as a cancellation, and the dialog-closing
            // action is not returned.
            if (transaction.Commit() != RevitTransactionStatus.Committed)
                throw new OperationCanceledException("Revit Transaction is Cancelled.");
        }
        return (newFamilyInstanceIds, closeActiveDialog);
    }

    /// <summary>
    /// Updates an existing family document with new exchange geometry and saves it back to disk.
    /// </summary>
    internal void UpdateExchangeAsFamily(
        IRevitDocument projectDocument,
        ExchangeItem exchangeItem,
        Dictionary<string, List<string>> exchangeFiles,
        string familyName,
        CancellationToken cancellationToken)
    {
        // Uses the same location rule as CreateFamilyFromExchange: the project's folder plus the
        // family name plus ".rfa".
        var familyFilePath = Path.Combine(Path.GetDirectoryName(projectDocument.PathName)!, familyName + ".rfa");

        if (!File.Exists(familyFilePath))
            throw new FileNotFoundException($"Family file not found at: {familyFilePath}. The family file may have been moved or deleted.");

        IRevitDocument? familyDocument = null;
        try
        {
            familyDocument = _revitAPI.OpenDocumentFile(familyFilePath);
            cancellationToken.ThrowIfCancellationRequested();

            using (var transaction = _revitAPI.Factory.CreateTransaction(familyDocument, "Update Exchange in Family"))
            {
                transaction.Start();
                var updateResult = familyDocument.UpdateInFamily(exchangeItem.ExchangeID, exchangeFiles, true);

                // A null or empty result means nothing matched, so the transaction is rolled back
                // instead of saving an unchanged family.
                if (updateResult == null || updateResult.Count == 0)
                {
                    transaction.RollBack();
                    throw new InvalidOperationException("No elements were updated in the family document.");
                }

                familyDocument.SaveFamilyElementExchangeMap(exchangeItem.ExchangeID, updateResult);

                transaction.Commit();
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Overwrites the same file that was opened.
            familyDocument.SaveAs(familyFilePath);
            _logger?.Debug($"Updated family document saved to: {familyFilePath}", "UpdateExchangeAsFamily");
        }
        catch (Exception ex) when (ex is not InvalidOperationException and not OperationCanceledException and not FileNotFoundException)
        {
            _logger?.Error(ex);
            throw new InvalidOperationException("An error occurred while updating the family document. See logs for details.", ex);
        }
        finally
        {
            CloseFamilyDocument(familyDocument);
        }
    }

    /// <summary>
    /// Reloads an updated family file into the project document and returns the new family instance element IDs.
    /// </summary>
    internal IList<IRevitElementId> ReloadUpdatedFamily(
        IRevitDocument document,
        ExchangeItem exchangeItem,
        Dictionary<string, List<string>> exchangeFiles,
        string familyName,
        CancellationToken cancellationToken)
    {
        // The .rfa is rewritten first; if that throws, nothing is reloaded into the project.
        UpdateExchangeAsFamily(document, exchangeItem, exchangeFiles, familyName, cancellationToken);

        var familyFilePath = Path.Combine(Path.GetDirectoryName(document.PathName)!, familyName + ".rfa");

        var loadedFamilyId = document.LoadFamily(familyFilePath, true);
        if (loadedFamilyId == null)
            throw new InvalidOperationException("Failed to reload the updated family into the project document.");

        // Collects the project elements mapped to this exchange ID after the reload.
        var newFamilyInstanceIds = document.GetExchangeElements(new[] { exchangeItem.ExchangeID })
            .Select(e => e.Id)
            .ToList();

        // When no mapped elements are found, the loaded family's own id is returned as the single
        // entry.
        return newFamilyInstanceIds.Count > 0 ? newFamilyInstanceIds.ToList() : [loadedFamilyId];
    }

    /// <summary>
    /// Sanitizes a string so it is safe for use as a file-name component.
    /// </summary>
    internal static string SanitizeFileName(string name)
    {
        // Blank input and input that becomes blank after filtering both fall back to
        // "Exchange_Family".
        if (string.IsNullOrWhiteSpace(name))
            return "Exchange_Family";

        var invalidChars = Path.GetInvalidFileNameChars();
        // Drops each character the platform rejects in file names; for example, on Windows "A/B:C"
        // becomes "ABC", and "  |" becomes "  ", which then falls back.
        var sanitized = new string(name.Where(c => !invalidChars.Contains(c)).ToArray());
        return string.IsNullOrWhiteSpace(sanitized) ? "Exchange_Family" : sanitized;
    }

    /// <summary>
    /// Returns a file path within <paramref name="directory"/> that does not already exist,
    /// appending an incremental numeric suffix ("_1", "_2", …) when necessary.
    /// </summary>
    internal static string GetUniqueFamilyFilePath(string directory, string baseName)
    {
        // Trace: if Pipe.rfa and Pipe_1.rfa exist, the loop tries _1 (exists), then _2 (free) and
        // returns Pipe_2.rfa. The loop has no upper bound and ends only at the first free name.
        var candidate = Path.Combine(directory, baseName + ".rfa");
        if (!File.Exists(candidate))
            return candidate;

        int suffix = 1;
        do
        {
            candidate = Path.Combine(directory, $"{baseName}_{suffix}.rfa");
            suffix++;
        } while (File.Exists(candidate));

        return candidate;
    }

    /// <summary>
    /// Accepts null so callers can use it unconditionally in finally blocks.
    /// </summary>
    private void CloseFamilyDocument(IRevitDocument? familyDocument)
    {
        if (familyDocument == null)
            return;

        try
        {
            // false discards unsaved changes; anything that had to persist was already written by
            // SaveAs.
            familyDocument.Close(false);
        }
        catch (Exception ex)
        {
            // Close errors are logged and swallowed so they cannot replace the exception that
            // triggered the finally block.
            _logger?.Error(ex);
        }
    }
}
