namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
    using Newtonsoft.Json.Linq;

    public static partial class ObjectFactory
    {
        /// <summary>
        /// Forwards the call to 'BaseFromTypeId' and then tries to cast the
        /// result to the generic Type parameter.
        /// </summary>
        /// <typeparam name="T"> The return type.  Must be an IO.Base type</typeparam>
        /// <param name="jsonObj">The JSON object of the value.</param>
        /// <param name="typeId">The type id of the value.</param>
        /// <returns> The IO Base object</returns>
        /// <exception cref="JSONParseException">
        /// Thrown when the object is not a <typeparamref name="T"/>
        /// </exception>
        public static T FromTypeId<T>(this JObject jsonObj, TypeId typeId) where T : Base
        {
            var baseObject = BaseFromTypeId(jsonObj, typeId);
            if (baseObject is not T)
            {
                throw new JSONParseException("Object is not a \"" + typeof(T).Name + "\"");
            }
            return (T)baseObject;
        }
    }
}
