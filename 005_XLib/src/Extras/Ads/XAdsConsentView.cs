using System;
using System.Drawing;
using XLib.Views;
using XLib.Drawing;

namespace XLib.Extras.Ads;

public enum AdsConsent
{
	/// <summary>
	/// No input has been given by the user.
	/// </summary>
	Unconfirmed,

	/// <summary>
	/// The user has confirmed to see ads.
	/// </summary>
	ConfirmedAgreed,

	/// <summary>
	/// The user has requested an ad-free version.
	/// </summary>
	ConfirmedRejected,

	/// <summary>
	/// No consent is needed, depending on the user's jurisdiction due to local data protection laws.
	/// </summary>
	NotRequired
}

/// <summary>
/// This view displays a form where the user can agree to see ads. Use the events to handle the user input.
/// </summary>
public class XAdsConsentView : XTableLayoutView
{
	XLinearLayoutView _infoTextLayout;
	XTextView _txtCaption;
	XTextView _txtPrivacyPolicyLink;
	XTextView _txtDateOfUserSelection;

	XTableLayoutView _buttonsLayout;
	XView _btnAgree;
	XView _btnReject;
	XView _btnPay;
	XView _btnClose;

	/// <summary>
	/// Fired when the user wants to confirm to see ads.
	/// </summary>
	public event Action AgreeButtonClicked;

	/// <summary>
	/// Fired when the user wants to see an ad-free version.
	/// </summary>
	public event Action RejectButtonClicked;

	/// <summary>
	/// Fired when the user wants to buy the full app.
	/// </summary>
	public event Action PayButtonClicked;

	/// <summary>
	/// Fired when the user wants to close this dialog.
	/// </summary>
	public event Action CloseButtonClicked;

	string _captionText = "Privacy and Data Protection";
	string _privacyPolicyUrl;

	DateTime _dateOfUserSelection = DateTime.MinValue;
	AdsConsent _adsConsent;

	/// <summary>
	/// Descriptive text to show as the caption for the consent form.
	/// Default: Privacy and Data Protection
	/// </summary>
	public string CaptionText
	{
		get { return _captionText; }
		set
		{
			_captionText = value;
			_txtCaption.Text = _captionText;
		}
	}

	/// <summary>
	/// Link to the page that describes the privacy policy.
	/// </summary>
	public string PrivacyPolicyUrl
	{
		get { return _privacyPolicyUrl; }
		set
		{
			_privacyPolicyUrl = value;
			// The link stays hidden until a non-empty URL is set, so the click handler is not
			// reachable without one.
			_txtPrivacyPolicyLink.Visible = !string.IsNullOrEmpty(_privacyPolicyUrl);
		}
	}

	public void SetUserSelectionInfo(AdsConsent adsConsent, DateTime dateOfUserSelection)
	{
		_adsConsent = adsConsent;
		_dateOfUserSelection = dateOfUserSelection;

		UpdateUserSelectionInfo();
	}

	void UpdateUserSelectionInfo()
	{
		string text = null;
		if (_adsConsent == AdsConsent.ConfirmedAgreed)
		{
			// Quotes the button's current main text, so renaming a button also changes this
			// sentence the next time it is refreshed.
			text = $"You selected '{GetButtonMainText(_btnAgree)}'";
		}
		else if (_adsConsent == AdsConsent.ConfirmedRejected)
		{
			text = $"You selected '{GetButtonMainText(_btnReject)}'";
		}

		// The date is appended only to a real choice and only when one was given;
		// DateTime.MinValue means "no date", so an unset date shows the choice alone.
		if (text != null && _dateOfUserSelection != DateTime.MinValue)
		{
			text += $" on {_dateOfUserSelection.ToLongDateString()}";
		}

		_txtDateOfUserSelection.Text = text;
		// Unconfirmed and NotRequired leave the text null, which hides the line instead of showing
		// an empty row.
		_txtDateOfUserSelection.Visible = text != null;
	}

	/// <summary>
	/// Sets whether the option to pay to see an ad-free version is shown.
	/// </summary>
	public bool PayButtonVisible
	{
		set { _btnPay.Visible = value; }
	}

	public bool PayButtonGoneWhenNotVisible
	{
		set { _btnPay.GoneWhenNotVisible = value; }
	}

	/// <summary>
	/// Sets the main text of the pay button.
	/// </summary>
	public string PayButtonMainText
	{
		set { SetButtonMainText(_btnPay, value); }
	}

	/// <summary>
	/// Sets the small text below the main text.
	/// </summary>
	public string PayButtonExtraText
	{
		set { SetButtonExtraText(_btnPay, value); }
	}

	/// <summary>
	/// Sets whether the close button is shown.
	/// </summary>
	public bool CloseButtonVisible
	{
		set { _btnClose.Visible = value; }
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public XAdsConsentView()
	{
		// We use one row counter i to limit the risk of copy & paste errors
		// and to allow easy reordering of items in the layout.
		const int padding = 15;
		int i = 0;

		_txtCaption = CaptionTextView(CaptionText);
		SetCellView(i, 0, _txtCaption);
		i++;

		// text info

		_infoTextLayout = new XLinearLayoutView();
		_infoTextLayout.VerticalScrolling = true;
		_infoTextLayout.Padding = new(padding, padding, padding, 5);

		AddInfoText("We care about your privacy and data security.");
		AddInfoText("We keep this app cheap by showing ads. Our partners will collect data and use a unique identifier on your device to help show you ads that are more relevant to your interests.");
		_txtPrivacyPolicyLink = AddUrlText("Learn more by reading our Privacy Policy.");
		_txtPrivacyPolicyLink.Visible = false;
		AddInfoText("Can we continue to use your data to tailor ads for you?", true);
		AddInfoText("You can change your choice at any time in the app settings.");

		// Placeholder for the previous choice; hidden until SetUserSelectionInfo supplies text.
		_txtDateOfUserSelection = AddInfoText("");
		_txtDateOfUserSelection.Visible = false;

		// Must run after all info texts are added, since it only sets margins on children already
		// present.
		UpdateInfoTextSpacing();
		// Negative height is passed for the info row; it is the only row given an explicit height,
		// while caption and buttons keep their defaults.
		SetRowHeight(i, -2f);
		SetCellView(i, 0, _infoTextLayout);
		i++;

		// buttons

		_btnAgree = NewButton("YES", "Yes, I agree", null, isPrimaryButton: true);
		_btnReject = NewButton("NO", "No, thank you", "I understand that I will still see ads, but they may not be as relevant to my interests.");
		_btnPay = NewButton("PAY", "No, thank you", "I want to pay for the ad-free version.");

		_btnClose = NewCloseButton("OK");

		_buttonsLayout = new("_buttonsLayout");
		_buttonsLayout.Padding = new(padding, 5, padding, 5);

		LayoutButtons();

		SetCellView(i, 0, _buttonsLayout);
		i++;
	}

	XOrientation? LayoutOrientation;
	void UpdateInfoTextSpacing()
	{
		// Portrait gets 5 units above and below each info text; landscape gets none to save
		// vertical space.
		int spacingY = XPlatform.DeviceOrientation == XOrientation.Vertical ? 5 : 0;
		var spacingThickness = new XThickness(0, spacingY, 0, spacingY);
		foreach (var view in _infoTextLayout.ChildViews)
		{
			view.Margins = spacingThickness;
		}
	}

	void LayoutButtons()
	{
		// Runs on every size change, but only rebuilds the button grid when the device orientation
		// differs from the one last laid out; the first call always rebuilds because the field
		// starts as null.
		if (LayoutOrientation == XPlatform.DeviceOrientation)
		{
			return;
		}

		SuspendLayout();
		// Clearing first drops the previous orientation's cell assignments, so every button is
		// placed anew below and none sits in two cells.
		_buttonsLayout.Clear();

		// Recorded before the cells are filled so the next size change with the same orientation
		// returns early.
		LayoutOrientation = XPlatform.DeviceOrientation;

		// we need to add all views at once to get layout correct

		if (LayoutOrientation == XOrientation.Vertical)
		{
			_buttonsLayout.SetCellView(0, 0, _btnAgree);
			_buttonsLayout.SetCellView(1, 0, _btnReject);
			_buttonsLayout.SetCellView(2, 0, _btnPay);
			_buttonsLayout.SetCellView(3, 0, _btnClose);

			_buttonsLayout.SetCellAlignment(3, 0, XContentAlignment.MiddleCenter);

			// Portrait stacks all four buttons in one column, so the second column gets no width.
			_buttonsLayout.SetColumnWidths(1f, 0f);
		}
		else
		{
			// Landscape uses a 2x2 grid: reject and agree share the first row, pay and close the
			// second, with two equal columns.
			_buttonsLayout.SetCellView(0, 0, _btnReject);
			_buttonsLayout.SetCellView(0, 1, _btnAgree);
			_buttonsLayout.SetCellView(1, 0, _btnPay);
			_buttonsLayout.SetCellView(1, 1, _btnClose);

			_buttonsLayout.SetCellAlignment(1, 1, XContentAlignment.MiddleCenter);

			_buttonsLayout.SetColumnWidths(1f, 1f);
		}

		ResumeLayout();
	}

	public override void OnSizeChanged()
	{
		base.OnSizeChanged();

		// Spacing and button layout both depend on the device orientation, which may change along
		// with the size.
		UpdateInfoTextSpacing();
		LayoutButtons();
	}

	// ui

	XTextView CaptionTextView(string text)
	{
		return new XTextView(text)
		{
			ForeColor = Color.Black,
			BackColor = Color.LightGray,
			TextAlign = XContentAlignment.MiddleCenter,
			PaddingAll = 10,
		};
	}

	XTextView AddInfoText(string text, bool isQuestion = false)
	{
		var view = InfoText(text, isQuestion);
		_infoTextLayout.Add(view);
		return view;
	}

	XTextView AddUrlText(string text)
	{
		var view = InfoText(text);
		view.ForeColor = Color.Blue;
		view.Click += (_, e) => OpenPrivacyPolicyPage();
		_infoTextLayout.Add(view);
		return view;
	}

	XTextView InfoText(string text, bool isQuestion = false)
	{
		XTextView info = new(text);
		info.ForeColor = Color.Black;
		info.Font.Bold = isQuestion;
		info.WidthFillParent = true;
		info.TextAlign = XContentAlignment.MiddleCenter;

		if (XPlatform.IsAndroid && !isQuestion)
		{
			// On Android, all info texts except the bold question are shrunk to 80% of their font
			// size.
			info.FontSize *= 0.8f;
		}

		return info;
	}

	void OpenPrivacyPolicyPage()
	{
		if (!XLog.AssertNotNull(PrivacyPolicyUrl, nameof(PrivacyPolicyUrl), nameof(OpenPrivacyPolicyPage)))
			return;

		// Logs and does nothing when the platform cannot open the URL; open failures are logged
		// and not rethrown.
		if (!XLog.Assert(XPlatform.Native.SupportsOpenWithDefaultApp(PrivacyPolicyUrl), $"Platform does not support open of PrivacyPolicyUrl '{PrivacyPolicyUrl}'", nameof(OpenPrivacyPolicyPage)))
			return;

		try
		{
			XPlatform.Native.OpenWithDefaultApp(PrivacyPolicyUrl);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	XView NewButton(string id, string mainText, string extraText = null, bool isPrimaryButton = false)
	{
		XTableLayoutView button = new XTableLayoutView("btnLayout" + id);
		button["id"] = id;

		button.BordersAll = 1;
		button.BorderColor = Color.LightGray;
		button.BorderCornerRadius = 10;
		button.PaddingAll = 10;
		button.MarginsAll = 5;

		SetButtonMainText(button, mainText, isPrimaryButton);

		if (extraText != null)
		{
			SetButtonExtraText(button, extraText);
		}

		return button;
	}

	XView NewCloseButton(string text)
	{
		var button = new XCustomButton("CloseButton", text);
		button.Padding = new XThickness(20, 6);
		button.MarginsAll = 5;
		return button;
	}

	void SetButtonMainText(XView button, string mainText, bool isPrimaryButton = false)
	{
		// Only buttons built by NewButton are table layouts; the close button is not, so these
		// helpers log and return for it.
		var btnLayout = button as XTableLayoutView;
		if (!XLog.AssertNotNull(btnLayout, "btnLayout", "SetButtonMainText"))
		{
			return;
		}

		// Cell (0,0) holds the main text; the first call creates it, later calls only replace the
		// text, so the primary styling is applied once at creation.
		XTextView textView = btnLayout.GetCellView(0, 0) as XTextView;
		if (textView == null)
		{
			textView = new XTextView(mainText);
			textView.Name = "txtMain" + btnLayout["id"]?.ToString();
			textView.Font.Bold = true;
			textView.TextAlign = XContentAlignment.MiddleCenter;
			btnLayout.SetCellView(0, 0, textView);

			if (isPrimaryButton)
			{
				textView.ForeColor = Color.White;
				btnLayout.BackColor = Color.DarkGreen;
			}
			return;
		}

		textView.Text = mainText;
	}

	void SetButtonExtraText(XView button, string extraText)
	{
		var btnLayout = button as XTableLayoutView;
		if (!XLog.AssertNotNull(btnLayout, "btnLayout", "SetButtonExtraText"))
		{
			return;
		}

		// Null or empty text removes the small second line entirely instead of leaving an empty
		// cell.
		if (string.IsNullOrEmpty(extraText))
		{
			btnLayout.SetCellView(1, 0, null);
			return;
		}

		XTextView textView = btnLayout.GetCellView(1, 0) as XTextView;
		if (textView == null)
		{
			textView = new XTextView(extraText);
			textView.Name = "txtExtra" + btnLayout["id"]?.ToString();
			textView.FontSize *= 0.8f;
			textView.TextAlign = XContentAlignment.MiddleCenter;
			btnLayout.SetCellView(1, 0, textView);
			return;
		}

		textView.Text = extraText;
	}

	string GetButtonMainText(XView button)
	{
		var btnLayout = button as XTableLayoutView;
		if (!XLog.AssertNotNull(btnLayout, "btnLayout", "GetButtonMainText"))
		{
			return null;
		}

		return btnLayout.GetCellView(0, 0)?.Text;
	}

	// events

	protected override void OnUIEvent(XViewUIEventArgs e)
	{
		// Clicks may come from a text inside a button, so each button's whole view hierarchy is
		// checked; at most one event fires per click and the base handler always runs afterwards.
		if (e.EventType == XViewUIEventType.Click)
		{
			if (_btnAgree.ViewHierachyContains(e.OriginatingView))
			{
				OnAgreeButtonClicked();
			}
			else if (_btnReject.ViewHierachyContains(e.OriginatingView))
			{
				OnRejectButtonClicked();
			}
			else if (_btnPay.ViewHierachyContains(e.OriginatingView))
			{
				OnPayButtonClicked();
			}
			else if (_btnClose.ViewHierachyContains(e.OriginatingView))
			{
				OnCloseButtonClicked();
			}
		}

		base.OnUIEvent(e);
	}

	protected void OnAgreeButtonClicked()
	{
		AgreeButtonClicked?.Invoke();
	}

	protected void OnRejectButtonClicked()
	{
		RejectButtonClicked?.Invoke();
	}

	protected void OnPayButtonClicked()
	{
		PayButtonClicked?.Invoke();
	}

	protected void OnCloseButtonClicked()
	{
		CloseButtonClicked?.Invoke();
	}
}
