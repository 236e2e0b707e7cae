using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.UI.CustomForm.Descriptors;
using Newtonsoft.Json;
using RevitConnector.Enum;
using RevitConnector.Models;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace RevitConnector.Helpers
{
    /// <summary>
    /// Utility class.
    /// </summary>
    internal static class Utilities
    {
        // Store the current environment ("prod", "stg", or "dev")

        private static string _currentEnv = string.Empty;

        /// <summary>
        /// Gets or sets the Exchange import details.
        /// </summary>
        public static ExchangeImportDetails? ExchangePlacementDetails { get; set; }

        /// <summary>
        /// Retrieves the current environment based on the "DXSDKEnvironment" environment variable.
        /// Defaults to "prod" if the variable is not set or contains an unsupported value.
        /// The value is cached after the first retrieval.
        /// </summary>
        public static string Env
        {
            get
            {
                // The variable is read once per process. After the first call the cache is set, so
                // later changes to DXSDKEnvironment are not seen.
                if (!string.IsNullOrEmpty(_currentEnv))
                {
                    // Return the cached environment
                    return _currentEnv;
                }

                // Default to "prod" for production
                _currentEnv = "prod";

                // Retrieve the environment variable
                string? env = Environment.GetEnvironmentVariable("DXSDKEnvironment")?.ToLower();

                // Only dev, stg and prod are accepted; any other value, or an unset variable,
                // leaves prod. For example, "STG" becomes "stg". Only "stg" selects the staging
                // values below; "dev" gets the same values as prod.
                if (!string.IsNullOrEmpty(env))
                {
                    // Validate and override the default with the environment variable
                    if (string.Equals(env, "dev", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(env, "stg", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(env, "prod", StringComparison.OrdinalIgnoreCase))
                    {
                        _currentEnv = env;
                    }
                }

                // Cache the result and return the current environment
                return _currentEnv;
            }
        }

        /// <summary>
        /// Gets the base URL for the Exchange API depending on the environment.
        /// </summary>
        public static string ExchangeAPIBaseURL => Env.Equals("stg") ? "https://developer-stg.api.autodesk.com/exchange" : "https://developer.api.autodesk.com/exchange";

        /// <summary>
        /// Gets the hub ID depending on the environment.
        /// </summary>
        public static string HubID => Env.Equals("stg") ? "<STG_HUB_ID>" : "<PROD_HUB_ID>";

        /// <summary>
        /// Gets the project ID depending on the environment.
        /// </summary>
        public static string ProjectID => Env.Equals("stg") ? "<STG_PROJECT_ID>" : "<PROD_PROJECT_ID>";

        /// <summary>
        /// Gets the folder ID depending on the environment.
        /// </summary>
        public static string FolderID => Env.Equals("stg") ? "<STG_FOLDER_ID>" : "<PROD_FOLDER_ID>";

        /// <summary>
        /// Gets or sets the list of currently open documents.
        /// </summary>
        private static List<IRevitDocument> OpenDocuments { get; set; } = new List<IRevitDocument>();

        /// <summary>
        /// Handles the placement of Exchange origin in the Revit document.
        /// </summary>
        /// <param name="idocument">Revit document.</param>
        /// <param name="ielementIds">Revit element identifiers.</param>
        /// <param name="connectorUiManager">Connector UI manager reference.</param>
        /// <returns>The Exchange placement status.</returns>
        public static bool ExchangePlacement(IRevitDocument idocument, List<IRevitElementId> ielementIds, IConnectorUiManager connectorUiManager)
        {
            PluginEntry.Logger?.Debug("ExchangePlacement started.", nameof(ExchangePlacement));

            try
            {
                // ExchangePlacementDetails must be set by a committed load form before this is
                // called. Options without a case here, such as RevitOriginToExchangeOrigin and
                // LoadAsFamily, return false and move nothing.
                switch (ExchangePlacementDetails!.ExchangePlacementOptions)
                {
                    case ExchangePlacementOptions.ProjectBasePointToExchangeOrigin:
                        return HandleProjectBasePointToExchangeOrigin(idocument, ielementIds);
                    case ExchangePlacementOptions.SurveyPointToExchangeOrigin:
                        return HandleSurveyPointToExchangeOrigin(idocument, ielementIds);
                    case ExchangePlacementOptions.PlaceExchangeOriginAtXYZ:
                        return HandlePlaceExchangeOriginAtXYZ(idocument, ielementIds);
                    case ExchangePlacementOptions.PlaceExchangeOriginPickPoint:
                        return HandlePlaceExchangeOriginPickPoint(idocument, ielementIds, connectorUiManager);
                    case ExchangePlacementOptions.MoveExchangeOrigin:
                        return HandleMoveExchangeOrigin(idocument, ielementIds, connectorUiManager);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in a handler is logged and reported as false instead of being thrown
                // to the load operation.
                PluginEntry.Logger?.Error(ex);
                return false;
            }
            finally
            {
                PluginEntry.Logger?.Debug("ExchangePlacement completed.", nameof(ExchangePlacement));
            }
        }

        /// <summary>
        /// Handles the placement of the Exchange origin at the ProjectBasePoint location.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element Ids of elements to be imported.</param>
        /// <returns>True if the operation succeeds, otherwise false.</returns>
        private static bool HandleProjectBasePointToExchangeOrigin(IRevitDocument document, List<IRevitElementId> elementIds)
        {
            // Without a project base point this returns false and leaves the elements where they
            // are.
            IXYZProxy? projectBasePointLocation = document.GetBasePoint(RevitBuiltInCategory.OST_ProjectBasePoint);
            if (projectBasePointLocation == null)
            {
                PluginEntry.Logger?.Debug("ExchangePlacement ProjectBasePoint element not found.", nameof(HandleProjectBasePointToExchangeOrigin));
                return false;
            }

            document.TransformElementsAtZero(elementIds, projectBasePointLocation);
            return true;
        }

        /// <summary>
        /// Handles the placement of the Exchange origin at the SurveyPoint location.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element Ids of elements to be imported.</param>
        /// <returns>True if the operation succeeds, otherwise false.</returns>
        private static bool HandleSurveyPointToExchangeOrigin(IRevitDocument document, List<IRevitElementId> elementIds)
        {
            (IXYZProxy SiteLocation, double Angle)? geoLocationTransform = document.GetGeoLocationTransform();
            if (geoLocationTransform == null)
            {
                PluginEntry.Logger?.Debug("ExchangePlacement GeoLocation transform could not be obtained.", nameof(HandleSurveyPointToExchangeOrigin));
                return false;
            }

            (IXYZProxy siteLocation, double angle) = geoLocationTransform.Value;

            // Rotation about the vertical axis through the origin happens before the move to the
            // site location, so the pivot is the exchange origin and not the moved position.
            // Angles within 1e-10 of zero skip the rotation.
            if (Math.Abs(angle) > 1e-10)
            {
                document.RotateElements(elementIds, new XYZProxy(0, 0, 0), new XYZProxy(0, 0, 1), angle);
            }

            document.TransformElementsAtZero(elementIds, siteLocation);
            return true;
        }

        /// <summary>
        /// Handles the placement of the Exchange origin at the specified XYZ location.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element Ids of elements to be imported.</param>
        /// <returns>True if the operation succeeds, otherwise false.</returns>
        private static bool HandlePlaceExchangeOriginAtXYZ(IRevitDocument document, List<IRevitElementId> elementIds)
        {
            document.TransformElementsAtZero(elementIds, ExchangePlacementDetails!.ExchangePlacement!);
            return true;
        }

        /// <summary>
        /// Handles the placement of the Exchange origin at a selected point.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element Ids of elements to be imported.</param>
        /// <param name="connectorUiManager">Connector UI manager reference.</param>
        /// <returns>True if the operation succeeds, otherwise false.</returns>
        private static bool HandlePlaceExchangeOriginPickPoint(IRevitDocument document, List<IRevitElementId> elementIds, IConnectorUiManager connectorUiManager)
        {
            // The picked point is kept in the shared details. Only the first item of a load
            // prompts, and later items are placed at the same point without a prompt.
            if (ExchangePlacementDetails!.ExchangePlacement == null)
            {
                try
                {
                    // The connector UI is hidden so the model can be picked. The finally block
                    // restores it even when picking is cancelled or throws.
                    connectorUiManager.HideConnectorUi();

                    PluginEntry.RevitAPI?.TaskDialogShow("Info", "Pick point on model.");

                    IXYZProxy? pickPoint = document.PickPoint("Pick point on model.");
                    // A cancelled pick returns false and leaves ExchangePlacement null, so the
                    // next item prompts again.
                    if (pickPoint == null)
                    {
                        PluginEntry.Logger?.Debug("ExchangePlacement PickPoint method return null XYZ", nameof(HandlePlaceExchangeOriginPickPoint));
                        return false;
                    }

                    document.TransformElements(elementIds, new XYZProxy(), pickPoint);
                    ExchangePlacementDetails.ExchangePlacement = pickPoint;
                }
                finally
                {
                    connectorUiManager.RestoreConnectorUi();
                }
            }
            else
            {
                document.TransformElementsAtZero(elementIds, ExchangePlacementDetails!.ExchangePlacement!);
            }

            return true;
        }

        /// <summary>
        /// Handles the placement of the Exchange origin by picking start and end points.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element Ids of elements to be imported.</param>
        /// <param name="connectorUiManager">Connector UI manager reference.</param>
        /// <returns>True if the operation succeeds, otherwise false.</returns>
        private static bool HandleMoveExchangeOrigin(IRevitDocument document, List<IRevitElementId> elementIds, IConnectorUiManager connectorUiManager)
        {
            // Both points must be stored to skip the prompt. If either is missing, both are picked
            // again.
            if (ExchangePlacementDetails!.ExchangeOrigin == null || ExchangePlacementDetails!.ExchangePlacement == null)
            {
                try
                {
                    connectorUiManager.HideConnectorUi();

                    PluginEntry.RevitAPI?.TaskDialogShow("Info", "Pick start point on exchange then Pick end point on model.");

                    IXYZProxy? startPoint = document.PickPoint("Pick start point on exchange.");
                    if (startPoint == null)
                    {
                        PluginEntry.Logger?.Debug("ExchangePlacement PickPoint method return null XYZ", nameof(HandleMoveExchangeOrigin));
                        return false;
                    }

                    IXYZProxy? endPoint = document.PickPoint("Pick end point on model.");
                    if (endPoint == null)
                    {
                        PluginEntry.Logger?.Debug("ExchangePlacement PickPoint method return null XYZ", nameof(HandleMoveExchangeOrigin));
                        return false;
                    }

                    // Elements move by the vector from the start point to the end point. Both
                    // points are stored so later items get the same move.
                    document.TransformElements(elementIds, startPoint, endPoint);
                    ExchangePlacementDetails.ExchangeOrigin = startPoint;
                    ExchangePlacementDetails.ExchangePlacement = endPoint;
                }
                finally
                {
                    connectorUiManager.RestoreConnectorUi();
                }
            }
            else
            {
                document.TransformElements(elementIds, ExchangePlacementDetails.ExchangeOrigin!, ExchangePlacementDetails.ExchangePlacement!);
            }

            return true;
        }

        /// <summary>
        /// Creates a group for the provided Revit elements.
        /// </summary>
        /// <param name="idocument">Revit document.</param>
        /// <param name="ielementIds">Element ID's to be grouped.</param>
        /// <param name="exchangeItem">Item to which element IDs belongs to.</param>
        /// <returns>Exchange's mapped group element id.</returns>
        public static IRevitElementId CreateExchangeGroup(IRevitDocument idocument, List<IRevitElementId> ielementIds, ExchangeItem exchangeItem)
        {
            // An exchange loaded before has a mapped group, which is rebuilt around the new
            // elements.
            IRevitGroup? existingGroup = idocument.GetExchangeMappedGroup(exchangeItem.ExchangeID);

            // With no mapped group and every found element already in a group, no group is made
            // and an invalid id is returned. An empty list, or ids that resolve to no element,
            // also give the invalid id, because All is true over no elements.
            if (existingGroup is null && AreAllElementsInDifferentGroups(idocument, ielementIds))
            {
                return idocument.GetInvalidElementId();
            }

            List<(RevitStorageType StorageType, string Name, dynamic Value)> groupParameters = [];
            List<(RevitStorageType StorageType, string Name, dynamic Value)> groupTypeParameters = [];
            List<IRevitGroup> allGroups = new List<IRevitGroup>();

            string originalGroupName = string.Empty;
            IRevitGroupType? previousGroupType = null;

            if (existingGroup is not null)
            {
                // Type, name, sibling instances and parameters are captured before the existing
                // group is ungrouped and deleted, since they cannot be read afterwards.
                previousGroupType = existingGroup.GroupType;
                originalGroupName = existingGroup.GroupType.Name;
                allGroups = GetGroups(idocument, existingGroup.GroupType);
                // This instance is matched by Id text rather than by reference. It is removed from
                // the list because it is deleted below; the others are switched to the new type.
                IRevitGroup existingGroupCopy = allGroups.Find(nn => nn.Id.ToString() == existingGroup.Id.ToString())!;
                allGroups.Remove(existingGroupCopy);

                groupParameters = existingGroup.GetParameters(new string[] { "Family", "Family and Type", "Type" });
                groupTypeParameters = existingGroup.GroupType.GetParameters();

                existingGroup.UngroupMembers();
                idocument.UnMapExchangeGroup(exchangeItem.ExchangeID);
                idocument.Delete(existingGroup.Id);
            }

            // The new type first gets a unique name, because the old type still holds the original
            // name until it is deleted.
            string groupName = GetGroupName(idocument, exchangeItem);

            IRevitGroup group = idocument.CreateGroup(ielementIds);
            group.GroupType.Name = groupName;

            // Switch group type for all old groups
            if (existingGroup is not null)
            {
                // Other instances move to the new type before the old type is deleted. Only after
                // that deletion is the original name free to restore.
                UpdateGroupTypeForAllGroups(allGroups, group);
                idocument.Delete(previousGroupType!.Id);

                group.GroupType.Name = originalGroupName;
                SetParametersIfAny(group, groupParameters);
                SetParametersIfAny(group.GroupType, groupTypeParameters);
            }

            // The mapping is rewritten with the new group id, so the next load of this exchange
            // finds this group.
            idocument.MapExchangeGroup(exchangeItem.ExchangeID, group.Id);

            return group.Id;
        }

        /// <summary>
        /// Converts enum values to a list of LabeledOption objects.
        /// Uses DescriptionAttribute if available for user-friendly descriptions.
        /// </summary>
        /// <typeparam name="T">Enum type to convert.</typeparam>
        /// <returns>List of LabeledOption objects with Id as enum value and Name as description or enum value name.</returns>
        public static List<LabeledOption> ConvertEnumToOptions<T>() where T : struct, IConvertible
        {
            try
            {
                List<LabeledOption> labeledOptions = new List<LabeledOption>();

                // Ids are enum member names. Labels come from DescriptionAttribute and fall back
                // to the name; the tooltip is null when there is no TooltipAttribute.
                foreach (T enumValue in System.Enum.GetValues(typeof(T)))
                {
                    // Get the DescriptionAttribute from the enum value
                    FieldInfo? fieldInfo = enumValue.GetType().GetField(enumValue.ToString()!);
                    DescriptionAttribute[]? descriptionAttributes = (DescriptionAttribute[]?)fieldInfo!.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    TooltipAttribute[]? tooltipAttributes = (TooltipAttribute[]?)fieldInfo.GetCustomAttributes(typeof(TooltipAttribute), false);

                    // Use the Description attribute value if available, otherwise use the enum name
                    string description = (descriptionAttributes != null && descriptionAttributes.Length > 0)
                        ? descriptionAttributes.First().Description
                        : enumValue.ToString();

                    string? tooltipText = (tooltipAttributes != null && tooltipAttributes.Length > 0)
                        ? tooltipAttributes.First().Text
                        : null;

                    labeledOptions.Add(new LabeledOption(enumValue.ToString() ?? "", description)
                    {
                        Tooltip = tooltipText
                    });
                }

                return labeledOptions;
            }
            catch (Exception ex)
            {
                // Any reflection failure yields an empty list, so a selector built from it shows
                // no options.
                PluginEntry.Logger?.Error(ex);
                return new List<LabeledOption>();
            }
        }

        /// <summary>
        /// Checks if all Revit elements are not in any existing groups.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="elementIds">Element ID's to be checked for group membership.</param>
        /// <returns>True if all elements are not in any existing groups, otherwise false.</returns>
        private static bool AreAllElementsInDifferentGroups(IRevitDocument document, List<IRevitElementId> elementIds)
        {
            // Returns true when every element that resolves is already in some group; ids that
            // resolve to null are skipped.
            return elementIds
                .Select(id => document.GetElement(id))
                .Where(element => element != null)
                .All(element => element.IsInGroup());
        }

        /// <summary>
        /// Updates group type for all created/existing groups.
        /// </summary>
        /// <param name="allGroups">List of groups.</param>
        /// <param name="group">A Revit group for which group type should be updated.</param>
        private static void UpdateGroupTypeForAllGroups(List<IRevitGroup> allGroups, IRevitGroup group)
        {
            foreach (IRevitGroup g in allGroups)
            {
                g.GroupType = group.GroupType;
            }
        }

        /// <summary>
        /// Sets parameters to the provided group if it contains parameters.
        /// </summary>
        /// <param name="group">Revit group on which parameters should be set.</param>
        /// <param name="parameters">List of parameters that should be set to the group.</param>
        private static void SetParametersIfAny(IRevitGroup group, List<(RevitStorageType StorageType, string Name, dynamic Value)> parameters)
        {
            if (parameters.Any())
            {
                group.SetParameters(parameters);
            }
        }

        /// <summary>
        /// Sets parameters to the provided group type if it contains parameters.
        /// </summary>
        /// <param name="groupType">Revit group type on which parameters should be set.</param>
        /// <param name="parameters">List of parameters that should be set to the group type.</param>
        private static void SetParametersIfAny(IRevitGroupType groupType, List<(RevitStorageType StorageType, string Name, dynamic Value)> parameters)
        {
            if (parameters.Any())
            {
                groupType.SetParameters(parameters);
            }
        }

        /// <summary>
        /// Generates a unique name for the Revit group.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="exchangeItem">Exchange Revit fileItem for which a group needs to be created.</param>
        /// <returns>Unique group name.</returns>
        private static string GetGroupName(IRevitDocument document, ExchangeItem exchangeItem)
        {
            // Example: with "Wall_Folder" taken, the candidates are "Wall_Folder 1", "Wall_Folder
            // 2" and so on. After 1000 tries the last candidate is returned even if taken, and a
            // warning is logged.
            int safeExit = 0;
            string groupName = exchangeItem.Name + "_" + exchangeItem.FolderTitle;
            string initialGroupName = groupName;
            int j = 1;

            while (safeExit < 1000)
            {
                if (!document.GroupNameExists(groupName))
                {
                    break;
                }

                groupName = $"{initialGroupName} {j++}";
                safeExit++;
            }

            if (safeExit >= 1000)
            {
                PluginEntry.Logger?.Warning($"Safe exit condition reached while generating group name for '{initialGroupName}'.", nameof(GetGroupName));
            }

            return groupName;
        }

        /// <summary>
        /// Retrieves a list of groups from the document that match the group type in the exchange group mapping.
        /// </summary>
        /// <param name="document">Revit document.</param>
        /// <param name="groupType">Revit group type.</param>
        /// <returns>List of referenced existing groups.</returns>
        private static List<IRevitGroup> GetGroups(IRevitDocument document, IRevitGroupType groupType)
        {
            return document.GetGroupsByType(groupType);
        }

        /// <summary>
        /// Saves the provided Exchange import details that serve as default settings for future load operations using advanced load options on the same machine.
        /// </summary>
        public static void SaveDefaultExchangeImportDetails()
        {
            try
            {
                // Nothing is written when there are no details, so earlier saved defaults remain.
                if (ExchangePlacementDetails != null)
                {
                    // GetDefaultExchangeImportDetails uses the same converter and the same storage
                    // key, so the XYZ points read back. Changing one side requires changing the
                    // other.
                    string exchangePlacementJson = JsonConvert.SerializeObject(ExchangePlacementDetails, new XYZProxyJsonConverter());
                    PluginEntry.Storage!.Add("AdvanceLoadOptions", exchangePlacementJson);
                    PluginEntry.Storage.Save();
                }
            }
            catch (JsonSerializationException ex)
            {
                PluginEntry.Logger?.Error("JSON Serialization Error: " + ex.Message, nameof(SaveDefaultExchangeImportDetails));
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Retrieves the default Exchange import details if saved previously, to be used as defaults for the Advanced Load UI for the next load operation.
        /// </summary>
        public static ExchangeImportDetails? GetDefaultExchangeImportDetails()
        {
            try
            {
                string? exchangePlacementJson = PluginEntry.Storage!.Get<string>("AdvanceLoadOptions");
                if (!string.IsNullOrEmpty(exchangePlacementJson))
                {
                    // Stored text that cannot be read is logged and treated as no defaults.
                    return JsonConvert.DeserializeObject<ExchangeImportDetails>(exchangePlacementJson, new XYZProxyJsonConverter());
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Sets the ownership of the window to the specified owner.
        /// </summary>
        /// <param name="window">The window whose ownership is to be set.</param>
        /// <param name="owner">The new owner of the window.</param>
        /// <returns>True if the ownership is successfully set, otherwise false.</returns>
        public static bool SetWindowOwnership(Window? window, nint? owner)
        {
            try
            {
                // A null window or owner returns false without touching the window.
                if (window == null || owner == null)
                {
                    return false;
                }

                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = owner.Value;

                return true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of currently open Revit documents.
        /// </summary>
        /// <returns>List of currently open Revit documents.</returns>
        public static List<IRevitDocument> GetOpenDocuments()
        {
            try
            {
                // Documents that are no longer valid are pruned on every read. The returned list
                // is the shared instance, not a copy.
                OpenDocuments = OpenDocuments.Where(doc => doc.IsValidObject()).ToList();
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }

            return OpenDocuments;
        }

        /// <summary>
        /// Adds a document to the list of open documents.
        /// </summary>
        /// <param name="document">Document to add.</param>
        public static void AddOpenDocument(IRevitDocument document)
        {
            try
            {
                // Invalid documents are never added. Duplicates are not filtered, so adding the
                // same document twice gives two entries.
                if (document.IsValidObject())
                {
                    OpenDocuments.Add(document);
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Removes the specified document from the list of open documents.
        /// </summary>
        /// <param name="document">Document to remove.</param>
        public static void RemoveOpenDocument(IRevitDocument document)
        {
            try
            {
                // Only the first matching entry is removed. An invalid document is not removed
                // here but is pruned on the next GetOpenDocuments call.
                if (document.IsValidObject())
                {
                    OpenDocuments.Remove(document);
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Checks if any documents are currently open.
        /// </summary>
        /// <returns>True if any documents are currently open otherwise return false.</returns>
        public static bool AreAnyOpenDocumentsAvailable()
        {
            try
            {
                // Invalid documents are pruned as a side effect before counting.
                return GetOpenDocuments().Any();
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Clears the list of open documents.
        /// </summary>
        public static void ClearOpenDocuments()
        {
            try
            {
                OpenDocuments.Clear();
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }
    }
}
