using Autodesk.DataExchange.UI.CustomForm;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using System.Threading.Tasks;

namespace RevitConnector.CustomForm
{
    /// <summary>
    /// Provides factory methods to create custom form UI instances used within the Revit connector.
    /// </summary>
    internal class CustomFormFactory : BaseCustomFormFactory
    {
        private readonly ICustomFormDataSource dataSource;

        /// <summary>
        /// Gets the data source used to supply models/data to custom forms.
        /// </summary>
        internal ICustomFormDataSource DataSource => dataSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFormFactory"/> class.
        /// </summary>
        /// <param name="dataSource">The custom form data source used to provide models/data to forms.</param>
        internal CustomFormFactory(ICustomFormDataSource dataSource)
        {
            // A null data source is rejected here, so both forms built below always receive a
            // non-null one.
            this.dataSource = dataSource ?? throw new System.ArgumentNullException(nameof(dataSource));
        }

        /// <inheritdoc />
        /// <remarks>
        /// Currently supports two form identifiers: <see cref="CustomFormId.AdvancedCreateOptions"/> and
        /// <see cref="CustomFormId.AdvancedLoadOptions"/>. Unknown identifiers return a completed task with a null
        /// <see cref="ICustomForm"/>.
        /// </remarks>
        protected override Task<ICustomForm> CreateCore(string formId)
        {
            // Form ids are compared with string equality, which is ordinal and case-sensitive; any
            // other id falls through to the null result.
            if (formId == CustomFormId.AdvancedCreateOptions)
            {
                // Both forms share this single data source instance, so a document set on it is
                // seen by each form.
                return Task.FromResult((ICustomForm)new CreateExchangeForm(formId, dataSource));
            }
            else if (formId == CustomFormId.AdvancedLoadOptions)
            {
                return Task.FromResult((ICustomForm)new AdvancedLoadForm(formId, dataSource));
            }
            return Task.FromResult((ICustomForm)null!);
        }
    }
}
