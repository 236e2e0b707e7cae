/*
 * Chains three wrappers over Revit's units API. RevitUnits looks up format options for a spec
 * type, RevitFormatOptions yields the unit type id for those options, and RevitForgeTypeId exposes
 * that id's string. Each step unwraps its input to the native type, calls Revit, and wraps the
 * result in a new object.
 */
using RevitConnector.RevitAPI.Interfaces;
using Autodesk.Revit.DB;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitUnits : IRevitUnits
    {
        private readonly Units _units;

        public RevitUnits(Units units)
        {
            _units = units;
        }

        /// <summary>
        /// The spec type must wrap a native ForgeTypeId, or the cast inside GetNativeElement
        /// throws.
        /// </summary>
        public IRevitFormatOptions GetFormatOptions(IRevitForgeTypeId specType)
        {
            var nativeSpecType = specType.GetNativeElement<ForgeTypeId>();
            return new RevitFormatOptions(_units.GetFormatOptions(nativeSpecType));
        }

        public T GetNativeElement<T>()
        {
            return(T)(object) _units;
        }
    }

    // Additional wrapper for FormatOptions
    internal class RevitFormatOptions : IRevitFormatOptions
    {
        private readonly Autodesk.Revit.DB.FormatOptions _formatOptions;

        public RevitFormatOptions(Autodesk.Revit.DB.FormatOptions formatOptions)
        {
            _formatOptions = formatOptions;
        }

        public IRevitForgeTypeId GetUnitTypeId()
        {
            return new RevitForgeTypeId(_formatOptions.GetUnitTypeId());
        }

        public T GetNativeElement<T>()
        {
            return (T)(object)_formatOptions;
        }
    }

    // Wrapper for ForgeTypeId
    internal class RevitForgeTypeId : IRevitForgeTypeId
    {
        private readonly ForgeTypeId _forgeTypeId;

        public RevitForgeTypeId(ForgeTypeId forgeTypeId)
        {
            _forgeTypeId = forgeTypeId;
        }

        /// <summary>
        /// Reads through to the native id on every access; nothing is cached.
        /// </summary>
        public string TypeId => _forgeTypeId.TypeId;

        public T GetNativeElement<T>()
        {
            return(T)(object) _forgeTypeId;
        }
    }
} 
