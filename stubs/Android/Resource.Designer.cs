// Stand-in for the resource-constant base class that the Android build generates
// (_Microsoft.Android.Resource.Designer): the app's Resource class derives from it. This host
// packages no resources, so it holds no constants.
namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant
	{
	}
}
