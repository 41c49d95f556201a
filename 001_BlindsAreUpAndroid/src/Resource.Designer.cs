namespace BlindsAreUp.Android
{
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
