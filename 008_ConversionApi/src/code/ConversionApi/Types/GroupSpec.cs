using System.Collections.Generic;
using Autodesk.GeometryUtilities.ConversionAPI;
using Newtonsoft.Json.Linq;

using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// A source made of instance items. It has no file format of its own.
    /// </summary>
    public class GroupSpec : SourceSpec
    {
        #region Public ConversionAPI
        /// <summary>
        /// The description for the group. Can be used to provide higher level information not
        /// describable by other properties. For example, could describe the output "look-and-feel"
        /// results of the group as a whole.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The list of Instances to include in the group.
        /// </summary>
        public List<SourceSpec> Items
        {
            get
            {
                return _items;
            }
            // Assigning null stores an empty list, so Items is never null.
            set { _items = value ?? new List<SourceSpec>(); }
        }
        #endregion
        #region Internal ConversionAPI

        /// <summary>
        /// The ConversionAPI doesn't specifically have a MULTI source format, just a Group Type.
        /// </summary>
        public override DataFormat SourceFormat
        {
            // Always Unknown, whatever the items are.
            get { return DataFormat.Unknown; }
        }

        private List<SourceSpec> _items = new List<SourceSpec>();
        #endregion

        #region Util Functions        
        /// <summary>
        /// Gets a JSON representation of this item.
        /// </summary>
        /// <returns>A JSON representation of this item.</returns>
        internal override JObject ToJSON()
        {
            JObject json = base.ToJSON();

            // Overwrites any type value the base wrote.
            json["type"] = (int)DataSourceType.Group;
            if (!string.IsNullOrWhiteSpace(Description))
            {
                json["description"] = Description;
            }

            // JSON only needs list if ids of instances.
            //
            List<string> ids = new List<string>();
            foreach(var source in Items)
            {
                // Null items are skipped. Only the IDs are written, not the item contents.
                if(source != null)
                {
                    ids.Add(source.ID);
                }              
            }
            json["items"] = JArray.FromObject(ids);

            return json;
        }

        /// <summary>
        /// Validates this group specification.
        /// </summary>
        /// <param name="context">The fill context of the operation.</param>
        /// <param name="targetFormat">The target format of the operation.</param>
        /// <param name="isMulti">It's a mixed type source spec, like a GROUP( INSTANCE() ).</param>
        /// <param name="idSet">A seen set to catch duplicate IDs.</param>
        /// <exception cref="ValidationException">Validation exception thrown for one of several scenarios.</exception>
        internal override void Validate(
            FullContext context,
            DataFormat targetFormat,
            bool isMulti,
            SourceSpecSet idSet)
        {
            // Description is required; null, empty and whitespace-only are all rejected.
            if (string.IsNullOrWhiteSpace(Description))
            {
                throw new ValidationException("GroupSpec: property 'Description' is required.");
            }
            // Group data/items must be of type Instance.
            //
            foreach (var item in Items)
            {
                if(!(item is InstanceSpec))
                {
                    throw new UnsupportedConversionException("Instance Spec only allowed In Groups.");
                }
            }
        }
        #endregion
    }
}
