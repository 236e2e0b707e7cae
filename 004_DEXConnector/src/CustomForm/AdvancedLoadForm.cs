/*
 * Builds and tracks the advanced load options form. The constructor seeds levels, grouping,
 * placement and coordinates from the settings Utilities keeps in storage. GetInputFieldsCoreAsync
 * turns that state into descriptors, and HandleInputUpdatedCoreAsync writes each edited descriptor
 * back into the properties. HandleFormSubmissionCoreAsync then publishes the state to the static
 * Utilities.ExchangePlacementDetails, saving it as the next defaults on commit or clearing it on
 * cancel. The InputFieldId constants link each descriptor built here to its case in the update
 * switch.
 */
using Autodesk.DataExchange.UI.CustomForm;
using Autodesk.DataExchange.UI.CustomForm.Descriptors;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using RevitConnector.Enum;
using RevitConnector.Helpers;
using RevitConnector.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.DataExchange.UI.Core.Enums;
using System.Threading.Tasks;

namespace RevitConnector.CustomForm
{
    /// <summary>
    /// A class representing the advanced load options form.
    /// </summary>
    internal class AdvancedLoadForm : BaseCustomForm
    {
        // Reference to the custom form data source
        private readonly ICustomFormDataSource dataSource;

        /// <summary>
        /// Gets the placement option for exchange origin.
        /// </summary>
        internal ExchangePlacementOptions PlacementOptions { get; private set; } = ExchangePlacementOptions.RevitOriginToExchangeOrigin;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedLoadForm"/> class.
        /// </summary>
        /// <param name="formId">Id of the form</param>
        /// <param name="dataSource">Reference to the custom form data source</param>
        internal AdvancedLoadForm(string formId, ICustomFormDataSource dataSource) : base(formId)
        {
            // Kept for its CurrentDocument, which is read for the family-document check, the
            // length-unit label and the unit conversion on submit.
            this.dataSource = dataSource;

            // Null when nothing is stored under "AdvanceLoadOptions", the stored text is empty, or
            // deserialization throws; the properties then keep their defaults:
            // RevitOriginToExchangeOrigin, false, false and zero coordinates.
            ExchangeImportDetails? defaultExchangeDetails = Helpers.Utilities.GetDefaultExchangeImportDetails();
            if (defaultExchangeDetails != null)
            {
                ImportLevels = defaultExchangeDetails.ImportLevel;
                ExchangeGroup = defaultExchangeDetails.ExchangeGroup;
                PlacementOptions = defaultExchangeDetails.ExchangePlacementOptions;

                // Coordinates are restored only for the XYZ placement, where the saved details are
                // expected to carry an ExchangePlacement.
                if (defaultExchangeDetails.ExchangePlacementOptions == ExchangePlacementOptions.PlaceExchangeOriginAtXYZ)
                {
                    X = defaultExchangeDetails.ExchangePlacement!.X;
                    Y = defaultExchangeDetails.ExchangePlacement!.Y;
                    Z = defaultExchangeDetails.ExchangePlacement!.Z;
                }
            }
        }

        /// <summary>
        /// Gets a bool value indicating whether form has able to identify that whether the form is ready to be submitted.
        /// </summary>
        public override bool IsReadyToCommit => true;

        /// <summary>
        /// Gets the value of x coordinate entered in step 1.
        /// </summary>
        internal double X { get; private set; }

        /// <summary>
        /// Gets the value of y coordinate entered in step 1.
        /// </summary>
        internal double Y { get; private set; }

        /// <summary>
        /// Gets the value of z coordinate entered in step 1.
        /// </summary>
        internal double Z { get; private set; }

        /// <summary>
        /// Gets a boolean indicating whether to Import levels or not.
        /// </summary>
        internal bool ImportLevels { get; private set; }

        /// <summary>
        /// Gets a boolean indicating whether exchange files should be grouped or not.
        /// </summary>
        internal bool ExchangeGroup { get; private set; }

        /// <summary>
        /// Builds the inputs: import levels, group the elements, the placement (no Load As Family in a family
        /// document) and, for a placement at coordinates, X, Y and Z in the document's length unit.
        /// </summary>
        protected override Task<IEnumerable<IInputDescriptor>> GetInputFieldsCoreAsync()
        {
            var inputs = new List<IInputDescriptor>();
            // With no current document the form is built as for a project document.
            bool isFamilyDocument = dataSource.CurrentDocument?.IsFamilyDocument ?? false;
            if (isFamilyDocument)
            {
                inputs.Add(new AlertDescriptor(InputFieldId.FamilyDocumentBetaAlert)
                {
                    Severity = Severity.Info,
                    Text = "Loading an exchange into a family document is in beta."
                });
            }

            // The two checkboxes are left out for LoadAsFamily; choosing that option in
            // HandleInputUpdatedCoreAsync also resets both flags to false, so the submitted
            // details carry false for both.
            if (PlacementOptions != ExchangePlacementOptions.LoadAsFamily)
            {
                inputs.Add(new CheckboxDescriptor(InputFieldId.ImportLevelsId) { Title = "Import levels", Checked = ImportLevels });
                inputs.Add(new CheckboxDescriptor(InputFieldId.GroupElementsId) { Title = "Group exchange elements", Checked = ExchangeGroup });
            }

            // Option ids are the enum member names, which ParsePlacementOption parses back on
            // update; in a family document the LoadAsFamily option is filtered out.
            var placementOptions = Helpers.Utilities.ConvertEnumToOptions<ExchangePlacementOptions>()
                .Where(option => !isFamilyDocument || option.Id != nameof(ExchangePlacementOptions.LoadAsFamily))
                .ToList();
            inputs.Add(new SelectorDescriptor(InputFieldId.PlacementOptionsId)
            {
                Title = "Placement",
                Required = true,
                Selected = new List<string> { PlacementOptions.ToString() },
                Options = placementOptions
            });

            // The origin label and the X, Y and Z fields are added only when the current placement
            // is PlaceExchangeOriginAtXYZ.
            if (PlacementOptions == ExchangePlacementOptions.PlaceExchangeOriginAtXYZ)
            {
                inputs.Add(new TextDescriptor(InputFieldId.XYZInfo)
                {
                    Text = $"Exchange origin in {dataSource.CurrentDocument?.GetCurrentLengthUnit()}"
                });
                // Formatted with the invariant culture to match the invariant parse on update, so
                // 1.5 shows as "1.5" under any locale.
                inputs.Add(new TextFieldDescriptor(InputFieldId.XCoordinateId) { Title = "X", Value = X.ToString(CultureInfo.InvariantCulture) });
                inputs.Add(new TextFieldDescriptor(InputFieldId.YCoordinateId) { Title = "Y", Value = Y.ToString(CultureInfo.InvariantCulture) });
                inputs.Add(new TextFieldDescriptor(InputFieldId.ZCoordinateId) { Title = "Z", Value = Z.ToString(CultureInfo.InvariantCulture) });
            }

            return Task.FromResult<IEnumerable<IInputDescriptor>>(inputs);
        }

        /// <inheritdoc/>
        protected override Task<CustomInputContent> GetInputContentCoreAsync(string inputId)
        {
            // No input here has custom content, so every id gets a Null MIME type and no data.
            return Task.FromResult(new CustomInputContent(Autodesk.DataExchange.UI.CustomForm.Enums.MimeType.Null, null));
        }

        /// <inheritdoc/>
        protected override Task<bool> HandleInputUpdatedCoreAsync(IInputDescriptor descriptor)
        {
            switch (descriptor.Id)
            {
                case InputFieldId.ImportLevelsId:
                    if (descriptor is CheckboxDescriptor importLevelsDescriptor)
                    {
                        ImportLevels = importLevelsDescriptor.Checked;
                    }

                    break;
                case InputFieldId.GroupElementsId:
                    if (descriptor is CheckboxDescriptor groupElementsDescriptor)
                    {
                        ExchangeGroup = groupElementsDescriptor.Checked;
                    }

                    break;
                case InputFieldId.PlacementOptionsId:
                    if (descriptor is SelectorDescriptor placementOptionsDescriptor)
                    {
                        // Only the first selected entry counts; an empty or null selection leaves
                        // PlacementOptions unchanged.
                        string? option = placementOptionsDescriptor.Selected?.FirstOrDefault();
                        if (option != null)
                        {
                            PlacementOptions = ParsePlacementOption(option);

                            if (PlacementOptions == ExchangePlacementOptions.LoadAsFamily)
                            {
                                ImportLevels = false;
                                ExchangeGroup = false;
                            }
                        }
                    }

                    break;
                case InputFieldId.XCoordinateId:
                    if (descriptor is TextFieldDescriptor xTextBoxDescriptor)
                    {
                        // A failed parse yields 0. NumberStyles.Float allows a sign, a decimal
                        // point and an exponent but no thousands separator. So "2e3" gives 2000,
                        // while "1,5", "abc" and "" all set X to 0.
                        _ = double.TryParse(xTextBoxDescriptor.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double xCoordinate);
                        X = xCoordinate;
                    }

                    break;
                case InputFieldId.YCoordinateId:
                    if (descriptor is TextFieldDescriptor yTextBoxDescriptor)
                    {
                        // Same rule as X: unparsable text sets Y to 0.
                        _ = double.TryParse(yTextBoxDescriptor.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double yCoordinate);
                        Y = yCoordinate;
                    }

                    break;
                case InputFieldId.ZCoordinateId:
                    if (descriptor is TextFieldDescriptor zTextBoxDescriptor)
                    {
                        // Same rule as X: unparsable text sets Z to 0.
                        _ = double.TryParse(zTextBoxDescriptor.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double zCoordinate);
                        Z = zCoordinate;
                    }

                    break;
                default:
                    break;
            }

            // Every update is reported as handled, including ids that match no case.
            return Task.FromResult(true);
        }

        /// <inheritdoc/>
        protected override Task HandleFormSubmissionCoreAsync(bool commit)
        {
            if (commit)
            {
                // A new object replaces any previous details. ExchangeOrigin and ExchangePlacement
                // therefore start as null unless set below, which makes the pick-point and move
                // handlers in Utilities prompt the user again instead of reusing old points.
                Helpers.Utilities.ExchangePlacementDetails = new()
                {
                    ImportLevel = ImportLevels,
                    ExchangeGroup = ExchangeGroup,
                    ExchangePlacementOptions = PlacementOptions,
                };

                if (PlacementOptions == ExchangePlacementOptions.PlaceExchangeOriginAtXYZ)
                {
                    // X, Y and Z are held in the document's display unit, the one shown in the
                    // origin label, and are converted with ConvertToLengthUnit before being
                    // stored. This needs a current document.
                    double x = dataSource.CurrentDocument!.ConvertToLengthUnit(X);
                    double y = dataSource.CurrentDocument!.ConvertToLengthUnit(Y);
                    double z = dataSource.CurrentDocument!.ConvertToLengthUnit(Z);

                    Helpers.Utilities.ExchangePlacementDetails.ExchangePlacement = new XYZProxy(x, y, z);
                }

                // Writes the new details to storage so the constructor of the next form starts
                // from them.
                Helpers.Utilities.SaveDefaultExchangeImportDetails();
            }
            else
            {
                // On cancel the static details are cleared, so no placement settings remain from
                // this form.
                Helpers.Utilities.ExchangePlacementDetails = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Parses the user selected placement option to <see cref="ExchangePlacementOptions"/> type.
        /// </summary>
        /// <param name="input">The user selected placement option.</param>
        /// <returns>Returns user selected <see cref="ExchangePlacementOptions"/> else reverts to default <see cref="ExchangePlacementOptions.RevitOriginToExchangeOrigin"/>.</returns>
        private static ExchangePlacementOptions ParsePlacementOption(string input)
        {
            // Enum.TryParse with this overload is case-sensitive and also accepts numeric text.
            // Any name that does not parse, such as "Foo", falls back to
            // RevitOriginToExchangeOrigin.
            if (!System.Enum.TryParse(input, out ExchangePlacementOptions options))
            {
                return ExchangePlacementOptions.RevitOriginToExchangeOrigin;
            }

            return options;
        }

        /// <summary>
        /// These ids are shared by the descriptors created in GetInputFieldsCoreAsync and the cases
        /// in HandleInputUpdatedCoreAsync; a descriptor whose id has no case is ignored on update.
        /// </summary>
        private static class InputFieldId
        {
            public const string FamilyDocumentBetaAlert = "family-document-beta-alert";
            public const string ImportLevelsId = "import-levels-checkbox";
            public const string GroupElementsId = "group-elements-checkbox";
            public const string PlacementOptionsId = "placement-options-selector";
            public const string XYZInfo = "xyz-info";
            public const string XCoordinateId = "x-input";
            public const string YCoordinateId = "y-input";
            public const string ZCoordinateId = "z-input";
        }
    }
}
