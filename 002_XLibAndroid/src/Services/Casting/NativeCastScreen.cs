using XLib;
using XLib.Services.Casting;
using XLib.Views;

namespace XLibAndroid.Services.Casting
{
	/// <summary>
	/// The part of a cast screen every platform shares: the names of the displays that can be cast
	/// to, and the view to show there. A platform shows the view in OnCastViewChanged.
	/// </summary>
	public abstract class NativeCastScreen : ICastScreen
	{
		private XView _castView;

		public XCollection<string> DisplayNames { get; } = new XCollection<string>();

		public XView CastView
		{
			get
			{
				return _castView;
			}
			set
			{
				if (_castView == value)
				{
					return;
				}
				_castView = value;
				OnCastViewChanged();
			}
		}

		protected virtual void OnCastViewChanged()
		{
		}
	}
}
