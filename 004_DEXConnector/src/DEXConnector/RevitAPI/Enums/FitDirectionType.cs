/*
 * Two image fit directions, Horizontal 0 and Vertical 1.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum FitDirectionType
{
    Horizontal = 0,    
    Vertical = 1,
}
