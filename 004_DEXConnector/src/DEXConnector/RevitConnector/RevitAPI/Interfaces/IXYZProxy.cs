/*
 * Declares a mutable point of three double coordinates that converts to a native point type the
 * caller names.
 */
namespace RevitConnector.RevitAPI.Interfaces
{
    interface IXYZProxy
    {
        double X
        {
            get;
            set;
        }

        double Y
        {
            get;
            set;
        }

        double Z
        {
            get;
            set;
        }

        T ToNativeXYZ<T>();

        string ToString();
    }
}
