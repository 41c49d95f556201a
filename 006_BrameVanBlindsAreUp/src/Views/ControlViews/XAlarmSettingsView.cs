/*
 * Builds the alarm settings screen: a sound checkbox with a test button, radio buttons for four
 * built-in sounds followed by any platform system sounds, an alarm length spinner, and vibrate
 * options when the device supports them. Most controls bind straight to the blinds model. The two
 * radio groups are instead kept in step by hand: their CheckedViewChanged handlers write the
 * model, and a model PropertyChanged handler writes the groups back. The shared _loading flag
 * stops those two paths from feeding each other and silences both during construction.
 * PopulateSystemSounds rebuilds the sound group, and it runs again after storage permission is
 * granted.
 */
using System.ComponentModel;
using System.Linq;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
	public partial class XAlarmSettingsView : XControlBaseView
	{
		public XAlarmSettingsView(XControlsViewModel controlsViewModel)
			: base("AlarmSettingsView", controlsViewModel)
		{
			// Subscribed before either radio group is created, so the handler below must
			// null-check both groups.
			BlindsModel.PropertyChanged += _blindsModel_PropertyChanged;

			SuspendLayout();
			// Held for the whole build so the sound and model handlers ignore change events raised
			// while controls are created and bound; it is cleared just before ResumeLayout.
			_loading = true;

			Title = "Blinds Alarm";

			// Options and Alarms
			_settingsLayout = new XLinearLayoutView("SettingsLayout");
			_settingsLayout.Orientation = XOrientation.Vertical;
			_settingsLayout.VerticalScrolling = true;

			_chkSound = Theme.CheckboxHeader("Sound:", BlindsModel, nameof(BlindsModel.EndOfLevelAlarmEnabled));
			_btnTestAlarm = new XCustomButton("Test Alarm");
			_btnTestAlarm.Margins = new XThickness(6, 6, 6, 12);
			_btnTestAlarm.Click += _btnTestAlarm_Click;

			var g = new XTableLayoutView();
			g.DefaultCellAlignment = XTableCellAlignment.MiddleLeft;
			g.ColumnCount = 2;
			g.WidthFillParent = true;
			g.Add(_chkSound);
			g.Add(_btnTestAlarm);
			g.SetColumnWidth(0, -2);
			g.SetCellAlignment(_chkSound, XTableCellAlignment.MiddleRight);
			_settingsLayout.Add(g);

			var sounds = new XLinearLayoutView();
			sounds.WidthFillParent = true;
			sounds.Orientation = XOrientation.Horizontal;
			sounds.WrapContents = true;
			sounds.Margins = new XThickness(Theme.LeftIndent, 6, 0, 6);

			// The built-in sounds take indices 0 to 3 in this order; PopulateSystemSounds re-adds
			// them in the same order, so AlarmSoundNum keeps pointing at the same sound.
			_alarmSoundsGroup = new XRadioButtonGroup();
			_optWooga = AddRadioButton(sounds, "Wooga", 0);
			_optTannoy = AddRadioButton(sounds, "Tannoy", 0);
			_optMarimba = AddRadioButton(sounds, "Marimba", 0);
			_optMagic = AddRadioButton(sounds, "Magic", 0);

			_chkShowSystemSounds = Theme.Checkbox("Show System Sounds", BlindsModel, nameof(BlindsModel.ShowSystemSounds));
			_chkShowSystemSounds.WidthFillParent = true;
			sounds.Add(_chkShowSystemSounds);

			_systemAlarmsLayout = new XTableLayoutView();
			_systemAlarmsLayout.BindToSource(nameof(_systemAlarmsLayout.Visible), BlindsModel, nameof(BlindsModel.ShowSystemSounds));
			_systemAlarmsLayout.Margins = Theme.MarginsLeftIndent;
			_systemAlarmsLayout.WidthFillParent = true;

			sounds.Add(_systemAlarmsLayout);

			PopulateSystemSounds();

			// Hooked up only after PopulateSystemSounds has set the initial checked index, so that
			// first selection neither writes the model nor plays a sound.
			_alarmSoundsGroup.CheckedViewChanged += _alarmSoundsGroup_CheckedViewChanged;
			_settingsLayout.Add(sounds);

			var lengthHeader = Theme.HeadingDivider("Alarm Length (seconds):");
			lengthHeader.Padding = new XThickness(Theme.LeftIndent + 3, 0, 0, 0);
			_settingsLayout.Add(lengthHeader);

			// Alarm Length
			var lengthSeconds = Theme.NumericUpDown(1, 20, BlindsModel.MaxAlarmLength);
			lengthSeconds.WidthFillParent = false;
			lengthSeconds.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
			lengthSeconds.ValueTextAlign = XContentAlignment.TopRight;
			_settingsLayout.Add(lengthSeconds);
			lengthSeconds.BindToSource(nameof(lengthSeconds.Value), BlindsModel, nameof(BlindsModel.MaxAlarmLength));

			var x = lengthSeconds.Value;

			// The vibrate group is created only on this branch, so elsewhere _alarmVibrateGroup
			// can be null and the model handler checks for that.
			if (XPlatform.Native.SupportsVibrate)
			{
				// Alarm vibrate
				var vibrateY = Theme.CheckboxHeader("Vibrate:", BlindsModel, nameof(BlindsModel.AlarmVibrate));
				var alarmAlarmVibrates = new XLinearLayoutView();
				alarmAlarmVibrates.WidthFillParent = true;
				alarmAlarmVibrates.Orientation = XOrientation.Horizontal;
				alarmAlarmVibrates.WrapContents = true;
				alarmAlarmVibrates.Margins = new XThickness(Theme.LeftIndent, 6, 0, 6);
				_alarmVibrateGroup = new XRadioButtonGroup();

				_alarmVibrateGroup.Add(AddRadioButton(alarmAlarmVibrates, "Short", 0));
				_alarmVibrateGroup.Add(AddRadioButton(alarmAlarmVibrates, "Long", 0));
				_alarmVibrateGroup.Add(AddRadioButton(alarmAlarmVibrates, "Repeated", 0));

				// The saved choice is restored before subscribing, so it is not treated as a user
				// pick that would switch AlarmVibrate on.
				_alarmVibrateGroup.CheckedIndex = BlindsModel.AlarmVibrateNum;
				_alarmVibrateGroup.CheckedViewChanged += _alarmVibrateGroup_CheckedViewChanged;

				_settingsLayout.Add(vibrateY);
				_settingsLayout.Add(alarmAlarmVibrates);

			}
			else
			{
				var vibrateY = Theme.CheckboxHeader("Vibrate:", BlindsModel, "(not available)");
				vibrateY.Checked = false;
				vibrateY.Enabled = false;

				var notAvailable = new XTextView("(not available on this device)");
				notAvailable.Margins = new XThickness(Theme.LeftIndent * 2, 0, 0, 0);
				_settingsLayout.Add(vibrateY);
				_settingsLayout.Add(notAvailable);
			}

			_settingsLayout.Add(Theme.ScreenEndSpace());

			ContentView = _settingsLayout;
			OnThemeColorsChanged();

			_loading = false;

			ResumeLayout();
		}

		private void PopulateSystemSounds()
		{
			// Clearing and re-adding the built-ins keeps indices stable across repeated calls;
			// everything from _indexFirstSystemSound (4) onward is a system sound, e.g. with three
			// system sounds the group holds indices 0 to 6.
			_alarmSoundsGroup.Clear();
			_alarmSoundsGroup.Add(_optWooga);
			_alarmSoundsGroup.Add(_optTannoy);
			_alarmSoundsGroup.Add(_optMarimba);
			_alarmSoundsGroup.Add(_optMagic);

			_indexFirstSystemSound = _alarmSoundsGroup.Count;

			_systemSoundNames = XPlatform.Native.GetSystemSoundNames();

			_systemAlarmsLayout.Clear();
			_systemAlarmsLayout.ColumnCount = 2;

			_systemAlarmsLayout.SetColumnWidths(new float[] { 1, 1 });

			// With no names, the group holds only the built-ins and a placeholder text is shown in
			// the system sounds area.
			if (_systemSoundNames == null || _systemSoundNames.Count == 0)
			{
				_systemAlarmsLayout.Add(new XTextView("(No system sounds available)"));
			}
			else
			{
				foreach (var soundName in _systemSoundNames)
				{
					var r = NewRadioButton(soundName);
					_systemAlarmsLayout.Add(r);
					_alarmSoundsGroup.Add(r);
				}
			}

			// The selection is restored first, and then the Sound header text is refreshed from
			// whatever ended up checked.
			UpdateAlarmCheckedIndex();

			UpdateSelectedAlarmName();
		}

		private void _btnTestAlarm_Click(object? sender, System.EventArgs e)
		{
			BlindsModel.SoundEndOfLevelAlarm();
		}

		private void _alarmSoundsGroup_CheckedViewChanged(object? sender, System.EventArgs e)
		{
			// Ignores changes made during the build or while the model handler is pushing a value
			// into the group; setting _loading here also stops any model notification from echoing
			// back into the group.
			if (_loading) { return; }

			_loading = true;

			var index = _alarmSoundsGroup.CheckedIndex;

			BlindsModel.AlarmSoundNum = index;

			// Stops any system sound still playing from an earlier preview before the new choice
			// is saved and possibly played.
			XPlatform.Native.StopSystemSound();

			// Example: index 5, with the built-ins at 0 to 3, is the second system sound, so its
			// label becomes AlarmSystemName; picking a built-in clears the name so that only
			// AlarmSoundNum identifies it.
			if (index >= _indexFirstSystemSound)
			{
				var rbClicked = _alarmSoundsGroup.GetRadioButtonViewAt(index);
				if (rbClicked != null)
				{
					BlindsModel.AlarmSystemName = rbClicked.Text;
				}
			}
			else
			{
				BlindsModel.AlarmSystemName = "";
			}

			// A user pick enables the alarm and plays it as a preview; during a state restore
			// neither happens.
			if (!BlindsModel.RestoringState)
			{
				BlindsModel.EndOfLevelAlarmEnabled = true;
				BlindsModel.SoundEndOfLevelAlarm();
			}

			UpdateSelectedAlarmName();
			_loading = false;
		}

		private void _alarmVibrateGroup_CheckedViewChanged(object? sender, System.EventArgs e)
		{
			// A user pick also switches vibration on, except while the model is restoring state.
			BlindsModel.AlarmVibrateNum = _alarmVibrateGroup.CheckedIndex;
			if (!BlindsModel.RestoringState)
			{
				BlindsModel.AlarmVibrate = true;
			}
		}

		private void _blindsModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Returns early when this view itself caused the change, so values written by the
			// radio handlers are not pushed back into the groups.
			if (_loading) { return; }
			_loading = true;

			if (e.PropertyName == nameof(BlindsModel.AlarmSoundNum))
			{
				// Sound option changed, but not from one of these checkboxes.
				// i.e a restored state.
				if (_alarmSoundsGroup != null)
				{
					_alarmSoundsGroup.CheckedIndex = BlindsModel.AlarmSoundNum;
					UpdateSelectedAlarmName();
				}
			}
			else if (e.PropertyName == nameof(BlindsModel.AlarmVibrateNum))
			{
				// Alarm Vibrate changed, but not from one of these checkboxes.
				// i.e a restored state.
				if (_alarmVibrateGroup != null)
				{
					_alarmVibrateGroup.CheckedIndex = BlindsModel.AlarmVibrateNum;
				}
			}
			else if (e.PropertyName == nameof(BlindsModel.ShowSystemSounds))
			{
				// Asks for ReadExternalStorage only when system sounds are turned on and the
				// permission is missing; if the permission is already held, the existing list is
				// kept as is.
				if (BlindsModel.ShowSystemSounds && !XPlatform.HasPermission(XPermission.ReadExternalStorage))
				{
					XPlatform.RequestPermission(XPermission.ReadExternalStorage, (p, b) =>
					{
						// on success, b == true and we can populate the system sounds
						if (b)
						{
							// Rebuilding re-reads the names from the platform and re-selects the
							// saved alarm by name.
							PopulateSystemSounds();
						}
					});
				}
			}

			_loading = false;
		}

		private void UpdateSelectedAlarmName()
		{
			_chkSound.Text = $"Sound: {AlarmName}";
		}

		private string AlarmName
		{
			get
			{
				// Returns an empty string when no button exists at the checked index, giving a
				// header of just "Sound: ".
				var rb = _alarmSoundsGroup.GetRadioButtonViewAt(_alarmSoundsGroup.CheckedIndex);
				if (rb == null) { return ""; }
				return rb.Text;
			}
		}

		private void UpdateAlarmCheckedIndex()
		{
			// A saved system sound name takes priority over AlarmSoundNum when the platform still
			// lists that name, because the sound's position can shift when the list changes;
			// otherwise the numeric index is used as is.
			if (!string.IsNullOrEmpty(BlindsModel.AlarmSystemName) && _systemSoundNames != null && _systemSoundNames.Contains(BlindsModel.AlarmSystemName))
			{
				var index = _alarmSoundsGroup.IndexOf(BlindsModel.AlarmSystemName);
				// If the name is not found among the group's items, the first system sound is
				// selected instead.
				if (index == -1) { index = _indexFirstSystemSound; }
				_alarmSoundsGroup.CheckedIndex = index;
			}
			else
			{
				_alarmSoundsGroup.CheckedIndex = BlindsModel.AlarmSoundNum;
			}
		}

		/// <summary>
		/// Every call in this view passes an indent of 0 or leaves the default, so each radio
		/// button gets a zero left margin.
		/// </summary>
		private static XRadioButtonView AddRadioButton(XView parent, string text, int indent = 0)
		{
			var rb = NewRadioButton(text, indent);
			parent.Add(rb);
			return rb;
		}
		private static XRadioButtonView NewRadioButton(string text, int indent = 0)
		{
			var rb = new XRadioButtonView("#", text);
			rb.Margins = new XThickness(indent, 0, 0, 0);
			return rb;
		}

	}
}
