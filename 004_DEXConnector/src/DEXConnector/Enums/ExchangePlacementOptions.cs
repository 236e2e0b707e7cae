/*
 * Lists ways a loaded exchange can be placed in the model, and each member carries a Description
 * label and a Tooltip text.
 */
using System.ComponentModel;

namespace RevitConnector.Enum;

/// <summary>
/// Values start at 1, so the default value 0 matches no member; any stored or cast numbers depend
/// on these explicit values staying fixed.
/// </summary>
public enum ExchangePlacementOptions
{
    [Description("Load Exchange at Revit Origin"),
    Tooltip("Aligns the exchange origin with the default Revit origin.")]
    RevitOriginToExchangeOrigin = 1,

    [Description("Load Exchange at Project Base Point"),
    Tooltip("Aligns the exchange origin with the project base point.")]
    ProjectBasePointToExchangeOrigin = 2,

    [Description("Load Exchange at Project Survey Point"),
    Tooltip("Aligns the exchange origin with the project survey point.")]
    SurveyPointToExchangeOrigin = 3,

    [Description("Load Exchange at Specific Coordinates"),
     Tooltip("Specify the exact X, Y, Z coordinates for exchange origin placement.")]
    PlaceExchangeOriginAtXYZ = 4,


    [Description("Pick Point for Exchange Placement"),
    Tooltip("Specify a point to align the exchange origin.")]
    PlaceExchangeOriginPickPoint = 5,

    /// <summary>
    /// Per its tooltip, this option needs both a reference point on the exchange and a target
    /// location, not a single point.
    /// </summary>
    [Description("Relocate Exchange"),
    Tooltip("Select a reference point on the Exchange and Specify where you want to move the exchange.")]
    MoveExchangeOrigin = 6,

    [Description("Load As Family"),
     Tooltip("This will load exchange as Family and load family into existing drawing.")]
    LoadAsFamily = 7,
}
