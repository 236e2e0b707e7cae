using System.Text;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.CustomForm.Descriptors;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Autodesk.DataExchange.UI.Messages;

/// <summary>
/// The wire format of the bridge: each WebSocket message (a binary frame) is one UTF-8 JSON object, the message's
/// properties in camelCase with enums by name, among them "messageType" (the class name, e.g. "GetExchangesRequest")
/// and "messageId" (a response carries its request's). Content bytes sent along with a response are in "content"
/// (base64). A request whose type the bridge does not know is read as a plain <see cref="BaseRequest"/>.
/// </summary>
internal class MessageSerializer
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Converters = { new StringEnumConverter(), new InputDescriptorConverter() },
        NullValueHandling = NullValueHandling.Ignore
    });

    private static readonly Dictionary<string, Type> RequestTypes = typeof(BaseRequest).Assembly.GetTypes()
        .Where(type => typeof(BaseRequest).IsAssignableFrom(type) && !type.IsAbstract)
        .ToDictionary(type => type.Name);

    public byte[] Serialize(MessageBundle bundle)
    {
        var json = JObject.FromObject(bundle.Message, Serializer);
        if (bundle.Content != null)
        {
            json["content"] = Convert.ToBase64String(bundle.Content);
        }

        return Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
    }

    public MessageBundle Deserialize(byte[] data)
    {
        var json = JObject.Parse(Encoding.UTF8.GetString(data));
        var messageType = (string)json["messageType"];
        if (string.IsNullOrEmpty(messageType))
        {
            throw new InvalidMessageTypeException("The message has no messageType");
        }

        var type = RequestTypes.TryGetValue(messageType, out var requestType) ? requestType : typeof(BaseRequest);
        var message = (IMessage)json.ToObject(type, Serializer);
        var content = (string)json["content"];

        return new MessageBundle(message, content == null ? null : Convert.FromBase64String(content));
    }
}
