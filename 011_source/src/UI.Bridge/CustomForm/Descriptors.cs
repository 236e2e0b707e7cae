using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.DataExchange.UI.CustomForm.Descriptors
{
    /// <summary>
    /// What every input shows: a title, a description, a tooltip and whether it must be filled.
    /// </summary>
    public abstract class BaseInputDescriptor : IInputDescriptor
    {
        protected BaseInputDescriptor(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public abstract string Type { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Tooltip { get; set; }

        public bool Required { get; set; }
    }

    public class CheckboxDescriptor : BaseInputDescriptor
    {
        public CheckboxDescriptor(string id) : base(id)
        {
        }

        public override string Type => "checkbox";

        public bool Checked { get; set; }
    }

    public class TextFieldDescriptor : BaseInputDescriptor
    {
        public TextFieldDescriptor(string id) : base(id)
        {
        }

        public override string Type => "textField";

        public string Value { get; set; }
    }

    /// <summary>
    /// A choice of one or more options (their ids are in <see cref="Selected"/>).
    /// </summary>
    public class SelectorDescriptor : BaseInputDescriptor
    {
        public SelectorDescriptor(string id) : base(id)
        {
        }

        public override string Type => "selector";

        public bool Multiple { get; set; }

        public List<string> Selected { get; set; } = new List<string>();

        public List<LabeledOption> Options { get; set; } = new List<LabeledOption>();
    }

    /// <summary>
    /// A text the form shows (e.g. a count); not edited.
    /// </summary>
    public class TextDescriptor : BaseInputDescriptor
    {
        public TextDescriptor(string id) : base(id)
        {
        }

        public override string Type => "text";

        public string Text { get; set; }
    }

    /// <summary>
    /// A notice the form shows with its severity; not edited.
    /// </summary>
    public class AlertDescriptor : TextDescriptor
    {
        public AlertDescriptor(string id) : base(id)
        {
        }

        public override string Type => "alert";

        public Core.Enums.Severity Severity { get; set; }
    }

    /// <summary>
    /// An image the form shows; the UI asks for its bytes with the input's id (GetCustomInputContentRequest).
    /// </summary>
    public class ImageDescriptor : BaseInputDescriptor
    {
        public ImageDescriptor(string id) : base(id)
        {
        }

        public override string Type => "image";
    }

    public class LabeledOption
    {
        public LabeledOption(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Tooltip { get; set; }
    }

    /// <summary>
    /// Reads an input the UI sends back by its "type"; inputs are written as they are.
    /// </summary>
    internal class InputDescriptorConverter : JsonConverter
    {
        private static readonly Dictionary<string, Func<string, BaseInputDescriptor>> Kinds = new Dictionary<string, Func<string, BaseInputDescriptor>>
        {
            { "checkbox", id => new CheckboxDescriptor(id) },
            { "textField", id => new TextFieldDescriptor(id) },
            { "selector", id => new SelectorDescriptor(id) }
        };

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(IInputDescriptor);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var type = (string)json["type"];
            if (type == null || !Kinds.TryGetValue(type, out var create))
            {
                throw new JsonSerializationException($"Unknown input type: {type}");
            }

            var descriptor = create((string)json["id"]);
            serializer.Populate(json.CreateReader(), descriptor);
            return descriptor;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
