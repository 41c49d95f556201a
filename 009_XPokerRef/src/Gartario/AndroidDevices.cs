// Stands in for the maker's shared Gartario.AndroidDevices (the Android test device ids given to
// the ads view); the real list is not in this repository, so no device is a test device.
namespace Gartario;

public static class AndroidDevices
{
    public static List<string> DeviceIds => [];
}
