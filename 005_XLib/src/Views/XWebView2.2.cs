using XLib.Native.Views;

namespace XLib.Views
{
}
