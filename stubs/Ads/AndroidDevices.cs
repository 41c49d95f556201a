// Stand-in for the maker's shared Gartario.AndroidDevices (the Android test device ids that the
// apps give the ads view); the real list is not to be had, so no device is a test device.
namespace Gartario;

public static class AndroidDevices
{
    public static List<string> DeviceIds => [];
}
