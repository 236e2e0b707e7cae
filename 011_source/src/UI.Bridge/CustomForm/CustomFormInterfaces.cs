namespace Autodesk.DataExchange.UI.CustomForm.Interfaces
{
    /// <summary>
    /// A form the connector adds to a UI page (e.g. the advanced options of a create or a load).
    /// </summary>
    public interface ICustomForm
    {
        string FormId { get; }

        /// <summary>
        /// Gets a value indicating whether the inputs allow the form to be submitted.
        /// </summary>
        bool IsReadyToCommit { get; }

        /// <summary>
        /// Gets the inputs as they were last built.
        /// </summary>
        IReadOnlyList<IInputDescriptor> Inputs { get; }

        /// <summary>
        /// Builds the inputs the first time, or again when <paramref name="refresh"/> is true.
        /// </summary>
        Task<IReadOnlyList<IInputDescriptor>> GetInputFieldsAsync(bool refresh);

        /// <summary>
        /// Gets the content of an input that shows bytes (e.g. a thumbnail image).
        /// </summary>
        Task<CustomInputContent> GetInputContentAsync(string inputId);

        /// <summary>
        /// Takes the new value of an input the user changed; false when the value is refused.
        /// </summary>
        Task<bool> HandleInputUpdatedAsync(IInputDescriptor descriptor);

        /// <summary>
        /// Ends the form: submitted (commit) or dismissed.
        /// </summary>
        Task HandleFormSubmissionAsync(bool commit);
    }

    /// <summary>
    /// Makes and keeps the connector's forms, one per form id.
    /// </summary>
    public interface ICustomFormFactory
    {
        /// <summary>
        /// Makes the form (replacing one of the same id); null when the connector has no form of that id.
        /// </summary>
        Task<ICustomForm> CreateAsync(string formId);

        ICustomForm GetExistingForm(string formId);

        void Destroy(string formId);
    }

    /// <summary>
    /// An input of a form; <see cref="Type"/> tells the UI how to draw it.
    /// </summary>
    public interface IInputDescriptor
    {
        string Id { get; }

        string Type { get; }
    }
}
