using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using System.Collections.Concurrent;

namespace Autodesk.DataExchange.UI.CustomForm
{
    /// <summary>
    /// Base of a connector's form: the form builds its inputs, takes their new values, serves input content and
    /// is submitted or dismissed.
    /// </summary>
    public abstract class BaseCustomForm : ICustomForm
    {
        private IReadOnlyList<IInputDescriptor> inputs;

        protected BaseCustomForm(string formId)
        {
            FormId = formId;
        }

        public string FormId { get; }

        public abstract bool IsReadyToCommit { get; }

        public IReadOnlyList<IInputDescriptor> Inputs => inputs ?? Array.Empty<IInputDescriptor>();

        public async Task<IReadOnlyList<IInputDescriptor>> GetInputFieldsAsync(bool refresh)
        {
            if (inputs == null || refresh)
            {
                inputs = (await GetInputFieldsCoreAsync()).ToList();
            }

            return inputs;
        }

        public Task<CustomInputContent> GetInputContentAsync(string inputId) => GetInputContentCoreAsync(inputId);

        public Task<bool> HandleInputUpdatedAsync(IInputDescriptor descriptor) => HandleInputUpdatedCoreAsync(descriptor);

        public Task HandleFormSubmissionAsync(bool commit) => HandleFormSubmissionCoreAsync(commit);

        /// <summary>
        /// Builds the form's inputs from its current state.
        /// </summary>
        protected abstract Task<IEnumerable<IInputDescriptor>> GetInputFieldsCoreAsync();

        protected abstract Task<CustomInputContent> GetInputContentCoreAsync(string inputId);

        protected abstract Task<bool> HandleInputUpdatedCoreAsync(IInputDescriptor descriptor);

        protected abstract Task HandleFormSubmissionCoreAsync(bool commit);
    }

    /// <summary>
    /// Base of a connector's form factory: keeps the forms it made until they are destroyed.
    /// </summary>
    public abstract class BaseCustomFormFactory : ICustomFormFactory
    {
        private readonly ConcurrentDictionary<string, ICustomForm> forms = new ConcurrentDictionary<string, ICustomForm>();

        public async Task<ICustomForm> CreateAsync(string formId)
        {
            var form = await CreateCore(formId);
            if (form == null)
            {
                forms.TryRemove(formId, out _);
            }
            else
            {
                forms[formId] = form;
            }

            return form;
        }

        public ICustomForm GetExistingForm(string formId)
        {
            return formId != null && forms.TryGetValue(formId, out var form) ? form : null;
        }

        public void Destroy(string formId)
        {
            forms.TryRemove(formId, out _);
        }

        /// <summary>
        /// Makes the form of that id; null when the connector has none.
        /// </summary>
        protected abstract Task<ICustomForm> CreateCore(string formId);
    }

    /// <summary>
    /// The factory of a connector that offers no forms.
    /// </summary>
    public class DefaultCustomFormFactory : BaseCustomFormFactory
    {
        protected override Task<ICustomForm> CreateCore(string formId) => Task.FromResult<ICustomForm>(null);
    }

    /// <summary>
    /// The bytes an input shows, and their kind.
    /// </summary>
    public class CustomInputContent
    {
        public CustomInputContent(MimeType mimeType, byte[] content)
        {
            MimeType = mimeType;
            Content = content;
        }

        public MimeType MimeType { get; }

        public byte[] Content { get; }
    }
}

namespace Autodesk.DataExchange.UI.CustomForm.Enums
{
    public enum MimeType
    {
        Null,
        Png
    }

    /// <summary>
    /// The ids of the forms the UI asks for.
    /// </summary>
    public static class CustomFormId
    {
        public const string AdvancedCreateOptions = "advanced-create-options";

        public const string AdvancedLoadOptions = "advanced-load-options";
    }
}
