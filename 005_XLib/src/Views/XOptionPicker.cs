/*
 * A button showing the text of the option whose id equals SelectedOptionId. Clicking it opens a
 * dialog listing every option as a radio button with its description below. Checking a radio
 * button writes that option's id back to SelectedOptionId, whose bound handler updates the button
 * text. Ids are compared with Equals, and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XLib.Views
{
	public class XOptionPicker<T> : XContentView
	{
		readonly XCustomButton _btnOption;

		XDialogBox _dlg;
		XRadioButtonGroup _optionGroup;

		readonly List<OptionData> _options = new List<OptionData>();

		public XOptionPicker()
			: base(null)
		{
			_btnOption = new XCustomButton("");
			_btnOption.Margins = _btnOption.Margins.WithRightSetTo(0);
			_btnOption.Padding = new XLib.Drawing.XThickness(12, 3);
			_btnOption.GradientButton = false;

			// The handler does not run for the default id; AddOption calls it so the text appears
			// once a matching option exists.
			Bind("SelectedOptionId", OnSelectedOptionIdChanged);
			
			_btnOption.Click += _btnOption_Click;

			Content = _btnOption;
		}

		public string Caption
		{
			get { return GetString("", "Caption"); }
			set { Set(value, "Caption"); }
		}

		public string Description
		{
			get { return GetString("", "Description"); }
			set { Set(value, "Description"); }
		}

		public T SelectedOptionId
		{
			get { return Get<T>(default(T), "SelectedOptionId"); }
			set { Set(value, "SelectedOptionId"); }
		}

		/// <summary>
		/// The button text is refreshed after each add, since SelectedOptionId may have been set
		/// before its option existed. Options added after the first click do not appear, because
		/// the dialog is built only once.
		/// </summary>
		public void AddOption(T id, string text, string description = null)
		{
			_options.Add(new OptionData
			{
				OptionId = id,
				OptionText = text,
				OptionDescription = description
			});

			OnSelectedOptionIdChanged();
		}

		void OnSelectedOptionIdChanged()
		{
			var id = SelectedOptionId;
			var data = _options.FirstOrDefault(d => d.OptionId.Equals(id));

			if (data == null)
			{
				// No option matches the id, so the button shows no text.
				_btnOption.Text = "";
			}
			else
			{
				_btnOption.Text = data.OptionText;
			}
		}

		void _btnOption_Click(object sender, XViewUIEventArgs e)
		{
			// Built lazily on first click and reused afterwards, so the checked radio button
			// persists between openings.
			if (_dlg == null)
			{
				BuildDialog();
			}

			_dlg.Show();
		}

		void BuildDialog()
		{
			var linearLayout = new XLinearLayoutView();
			linearLayout.VerticalScrolling = true;
			linearLayout.MarginsAll = 10;

			var txtDescription = new XTextView(Description);
			linearLayout.Add(txtDescription);

			var i = 0;
			var savedItemIndex = 0;

			foreach (var option in _options)
			{
				var rb = new XRadioButtonView(option.OptionText);
				rb.Margins = rb.Margins.WithTopSetTo(6);
				rb.SetProperty("OptionData", option);
				linearLayout.Add(rb);

				var desc = new XTextView(option.OptionDescription);
				desc.FontSize *= 0.9f;
				desc.ForeColor = Color.Gray;
				desc.Padding = desc.Padding.WithTopSetTo(0);
				desc.Margins = desc.Margins.WithLeftSetTo(IsAndroid ? 30 : 25);
				linearLayout.Add(desc);

				// i counts options, not child views; it matches the group's index because
				// AddRadioButtonsFrom takes only radio buttons, in child order. With no match, the
				// first option is checked.
				if (option.OptionId.Equals(SelectedOptionId))
					savedItemIndex = i;

				i++;
			}

			_optionGroup = new XRadioButtonGroup();
			_optionGroup.AddRadioButtonsFrom(linearLayout);
			_optionGroup.CheckedIndex = savedItemIndex;
			_optionGroup.CheckedViewChanged += _optionGroup_CheckedViewChanged;			

			_dlg = new XDialogBox();
			_dlg.Caption = Caption;
			_dlg.DialogView = linearLayout;
		}

		void _optionGroup_CheckedViewChanged(object sender, EventArgs e)
		{
			// Each radio button carries its OptionData, attached in BuildDialog, so no index
			// lookup is needed.
			var optionData = _optionGroup.CheckedRadioButton?.GetProperty("OptionData", (OptionData)null);

			if (optionData != null)
			{
				SelectedOptionId = optionData.OptionId;
			}
		}

		class OptionData
		{
			public T OptionId;
			public string OptionText;
			public string OptionDescription;
		}
	}
}
