/*
 * Long-backed category ids accepted by IRevitFactory.CreateElementId and
 * IRevitDocument.GetBasePoint.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitBuiltInCategory : long
{
    OST_RvtLinks = -2001352,
    OST_Lines = -2000051,
    OST_ProjectBasePoint = -2001271,
    OST_SharedBasePoint = -2001272,
}
