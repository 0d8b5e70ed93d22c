// Stand-ins for the rest of the phone platform that the shared logic names: the geoposition
// struct, and empty declarations of the namespaces that the files name in a using and take
// nothing from.
namespace Windows.Devices.Geolocation
{
    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }
}

namespace Windows.System
{
}

namespace Windows.UI.Popups
{
}

namespace Windows.UI.Core
{
}

namespace Windows.Networking.Connectivity
{
}

namespace System.Windows.Threading
{
}
