/*
 * Replaces the standard buttons with custom Ok and Cancel labels and rebuilds the custom button
 * list whenever a label changes. The static constructor fixes the platform rules: on Android
 * labels are uppercased and Ok comes second, elsewhere Ok comes first. An empty Cancel label
 * leaves Ok as the only button.
 */
namespace XLib.Views
{
	public class XDialogBoxWithCustomOkButton : XDialogBox
	{
		public XDialogBoxWithCustomOkButton()
		{
			_okButtonText = "Ok";
			_cancelButtonText = "Cancel";

			OnButtonTextChanged();
		}

		public string OkButtonText
		{
			set
			{
				// Blank input falls back to "Ok", and an unchanged value does not rebuild the
				// buttons.
				string text = string.IsNullOrWhiteSpace(value) ? "Ok" : value;
				if (_okButtonText != text)
				{
					_okButtonText = text;
					OnButtonTextChanged();
				}
			}
		}
		public string CancelButtonText
		{
			get
			{
				return _cancelButtonText;
			}
			set
			{
				// Unlike OkButtonText, null or empty is kept here, and that drops Cancel from the
				// list.
				if (_cancelButtonText != value)
				{
					_cancelButtonText = value;
					OnButtonTextChanged();
				}
			}
		}

		public bool OkButtonEnabled
		{
			set
			{
				_okButtonEnabled = value;

				EnableCustomButton(AcceptButtonIndex, _okButtonEnabled);
			}
		}

		// Gives focus to the OK button
		public void FocusOkButton()
		{
			FocusCustomButton(AcceptButtonIndex);
		}

		protected virtual void OnButtonTextChanged()
		{
			string okText = _okButtonText;
			string cancelText = _cancelButtonText;
			if (ForceUppercaseButtonText)
			{
				okText = okText.ToUpperInvariant();
				cancelText = cancelText?.ToUpperInvariant();
			}

			Buttons = XMessageBoxButtons.None;
			if (string.IsNullOrEmpty(CancelButtonText))
			{
				CustomButtons = new string[] { okText };
				AcceptButtonIndex = 0;
				CancelButtonIndex = -1;
			}
			else if (XDialogBoxWithCustomOkButton.OkButtonIndex == 1)
			{
				// With OkButtonIndex 1 the array is {Cancel, Ok}, so Accept is 1 and Cancel is 1 -
				// 1 = 0.
				CustomButtons = new string[] { cancelText, okText };
				AcceptButtonIndex = OkButtonIndex;
				CancelButtonIndex = 1 - OkButtonIndex;
			}
			else
			{
				CustomButtons = new string[] { okText, cancelText };
				AcceptButtonIndex = OkButtonIndex;
				CancelButtonIndex = 1 - OkButtonIndex;
			}
		}

		private string _okButtonText;
		private string _cancelButtonText;
		private bool _okButtonEnabled = true;

		public static readonly bool ForceUppercaseButtonText;
		protected static int OkButtonIndex;

		static XDialogBoxWithCustomOkButton()
		{
			if (XPlatform.IsAndroid)
			{
				ForceUppercaseButtonText = true;
				XDialogBoxWithCustomOkButton.OkButtonIndex = 1;
			}
			else
			{
				ForceUppercaseButtonText = false;
				XDialogBoxWithCustomOkButton.OkButtonIndex = 0;
			}
		}
	}
}
