/*
 * Maps named fields in a settings CSV onto properties of a blinds model. The fields are grouped
 * into display sections and alarm sections, so they can be exported, read back, summarised and
 * applied. A static constructor builds one field table per section, keyed by CSV field name,
 * giving each field a description, a target property name and a type. Each ModelSettings instance
 * wraps those tables in Settings objects that hold the values read. On import, HasFieldAndRead
 * takes one line's fields and parses the value into the owning section, and CopySettingsToModel
 * later pushes every read section into the model. Export goes the other way: AppendCSV pulls live
 * values from the model, theme and sidebar objects, while the summary methods describe what was
 * read.
 */
namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using BlindsAreUp.Features.Players.Models;
    using BlindsAreUp.Models.Sidebar;
    using BlindsAreUp.Resources;
    using XLib;
    using XLib.IO;

    /// <summary>
    /// Holds one Settings object per section, each placed in either the display list or the alarm
    /// list. The order of those lists fixes the order of CSV output, of summaries, of field lookup
    /// and of applying values to the model.
    /// </summary>
    public class ModelSettings
    {
        /// <summary>
        /// Describes one CSV field. Description is the label used in summaries. ModelPropertyName
        /// is the name passed to GetProperty/SetProperty or matched against the theme colour names.
        /// ModelPropertyType decides how the text value is parsed, stored, written and routed.
        /// </summary>
        public class PropertySetting
        {
            public readonly string Description;
            public readonly string ModelPropertyName;
            public readonly Type ModelPropertyType;

            public PropertySetting(string description, string modelPropertyName, Type modelPropertyType)
            {
                this.Description = description;
                this.ModelPropertyName = modelPropertyName;
                this.ModelPropertyType = modelPropertyType;
            }
        }

        /// <summary>
        /// One section of settings. Properties is a field table shared by every ModelSettings
        /// instance, while Values belongs to this instance and is filled by Read, then used by
        /// CopyToBlindsModel and SummaryText.
        /// </summary>
        public class Settings
        {
            public readonly string SectionId;
            public readonly string SectionName;
            /// <summary>
            /// Set by any successful Read into this section, and by the legacy sidebar conversion
            /// in HasFieldAndRead. It decides whether the section is summarised and whether it is
            /// applied to the model.
            /// </summary>
            public bool HasSettings;
            public readonly string MessageNoneSet;
            public readonly Dictionary<string, PropertySetting> Properties;
            /// <summary>
            /// Cleared for sections the platform or the user's features can't use. Export and the
            /// alarm summary skip unsupported sections, but HasAnyAlarmSettings and
            /// CopySettingsToModel only look at HasSettings.
            /// </summary>
            public bool Supported = true;
            /// <summary>
            /// Keyed by CSV field name. Holds the parsed value: a bool, an int, a Color or a
            /// string, with enum fields stored as their int value by ReadEnum.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public Settings(string sectionName, string messageNoneSet, Dictionary<string, PropertySetting> properties)
            {
                // Spaces and ampersands are removed first, then "-of-" becomes "Of". For example,
                // "End-of-Level Sound" becomes "End-of-LevelSound" and then "EndOfLevelSound".
                // Export adds "Selected" to this id to find the user's choice for the section.
                this.SectionId = sectionName.Replace(" ", "").Replace("-of-", "Of").Replace("&", "");
                this.SectionName = sectionName;
                // Only null falls back to the default message; any other string passed in, an
                // empty one included, is kept as given.
                this.MessageNoneSet = messageNoneSet ?? "(Not given)";
                this.Properties = properties;
            }

            public bool HasField(string field)
            {
                return Properties.ContainsKey(field);
            }

            /// <summary>
            /// Applies each table field that has an entry in Values, choosing a target by type and
            /// section. Colours go to Theme, and enums are parsed back from their stored int.
            /// Sidebar strings go to the sidebar model, Call The Clock fields go to its own model,
            /// and everything else goes to the blinds model by property name. Fields with no read
            /// value leave the model untouched.
            /// </summary>
            public void CopyToBlindsModel(XBlindsModel blindsModel)
            {
                // Records whether any colour was applied, so the theme update runs once at the end
                // instead of once per colour.
                bool hasTheme = false;
                CallTheClockModel ctcModel = blindsModel.SidebarModel.CallTheClockModel;
                foreach (var entry in Properties)
                {
                    object valueObj;
                    if (this.Values.TryGetValue(entry.Key, out valueObj))
                    {
                        PropertySetting prop = entry.Value;

                        if (prop.ModelPropertyType == typeof(Color))
                        {
                            Color newColor;
                            // Values read from CSV are already Color objects via Color.FromArgb.
                            // Anything else is logged and skipped, so the switch is not reached
                            // for it.
                            if (valueObj is Color)
                            {
                                newColor = (Color)valueObj;
                            }
                            else
                            {
                                XLog.InternalError($"{entry.Key} is not a colour: '{valueObj}'");
                                continue;
                            }
                            // Only these four theme colour names are known. Any other name is
                            // logged, yet hasTheme is still set for it.
                            switch (prop.ModelPropertyName)
                            {
                                case "BlindsDisplayBackColor":
                                    Theme.BlindsDisplayBackColor = newColor;
                                    break;
                                case "CustomBlindsDisplayBackColor":
                                    Theme.CustomBlindsDisplayBackColor = newColor;
                                    break;
                                case "BlindsDisplayTextColor":
                                    Theme.BlindsDisplayTextColor = newColor;
                                    break;
                                case "CustomBlindsDisplayTextColor":
                                    Theme.CustomBlindsDisplayTextColor = newColor;
                                    break;
                                default:
                                    XLog.InternalError("Unsupported Theme Property: '" + prop.ModelPropertyName + "'");
                                    break;
                            }
                            hasTheme = true;
                        }
                        else if (prop.ModelPropertyType.IsEnum)
                        {
                            // Any failure while parsing or setting the enum is swallowed. The
                            // property keeps its old value and the loop carries on with the next
                            // field.
                            try
                            {
                                // ReadEnum stored the value as an int, so it is turned back into
                                // text and parsed. A numeric string such as "2" parses to the
                                // value 2 of the enum type. A null value is parsed as "0".
                                valueObj = Enum.Parse(prop.ModelPropertyType, valueObj?.ToString() ?? "0");
                                // With && binding tighter than ||, SidebarPosition fields of the
                                // Sidebars section and every PlayerNameFormat field go to the
                                // sidebar model. Other enums, such as sidebar widths, background
                                // type and vibrate type, go to the blinds model.
                                if (this.SectionName == "Sidebars" && prop.ModelPropertyType == typeof(SidebarPosition) || prop.ModelPropertyType == typeof(PlayerNameFormat))
                                {
                                    blindsModel.SidebarModel.SetProperty(prop.ModelPropertyName, valueObj);
                                }
                                else
                                {
                                    blindsModel.SetProperty(prop.ModelPropertyName, valueObj);
                                }
                            }
                            catch
                            {
                                // ignore
                            }
                        }
                        else if (this.SectionName == "Sidebars" && prop.ModelPropertyType == typeof(string))
                        {
                            // String fields of the Sidebars section, the two custom texts, are set
                            // on the sidebar model rather than the blinds model.
                            blindsModel.SidebarModel.SetProperty(prop.ModelPropertyName, valueObj);
                        }
                        else if (this.SectionName == "Call The Clock")
                        {
                            // Matched by section name, so every int, bool and string field of the
                            // Call The Clock section is set on the clock model.
                            ctcModel.SetProperty(prop.ModelPropertyName, valueObj);
                        }
                        else
                        {
                            blindsModel.SetProperty(prop.ModelPropertyName, valueObj);
                        }
                    }
                }
                // Runs the theme colour update once, after all colours of this section have been
                // assigned.
                if (hasTheme) Theme.BlindsDisplayColorUpdated();
            }

            // ReSharper disable once CognitiveComplexity
            public void AppendCSV(XBlindsModel model, StringBuilder out_CsvData)
            {
                // Writes a "# SectionName" line, then one "key,value" line per table field, each
                // ending in CRLF. Values come from the live model and theme, not from Values, so
                // every field in the table is written whether or not it was ever read.
                CallTheClockModel ctcModel = model.SidebarModel.CallTheClockModel;
                out_CsvData.Append($"# {this.SectionName}\r\n");
                foreach (var entry in Properties)
                {
                    PropertySetting prop = entry.Value;
                    out_CsvData.Append(entry.Key);
                    out_CsvData.Append(',');

                    // Colours are written as signed ARGB ints, which Read turns back with
                    // Color.FromArgb. Opaque white, for example, is written as -1.
                    if (prop.ModelPropertyType == typeof(Color))
                    {
                        switch (prop.ModelPropertyName)
                        {
                            case "BlindsDisplayBackColor":
                                out_CsvData.Append(Theme.BlindsDisplayBackColor.ToArgb());
                                break;
                            case "CustomBlindsDisplayBackColor":
                                out_CsvData.Append(Theme.CustomBlindsDisplayBackColor.ToArgb());
                                break;
                            case "BlindsDisplayTextColor":
                                out_CsvData.Append(Theme.BlindsDisplayTextColor.ToArgb());
                                break;
                            case "CustomBlindsDisplayTextColor":
                                out_CsvData.Append(Theme.CustomBlindsDisplayTextColor.ToArgb());
                                break;
                            default:
                                // An unknown colour name is logged, and its line is left with
                                // nothing after the comma.
                                XLog.InternalError("Unsupported Theme Property: '" + prop.ModelPropertyName + "'");
                                break;
                        }
                    }
                    else if (this.SectionName == "Sidebars" && prop.ModelPropertyType == typeof(SidebarPosition) || prop.ModelPropertyType == typeof(PlayerNameFormat))
                    {
                        // Sidebar enums are written by member name, which ReadEnum parses back
                        // without regard to case. If the value is not defined, GetName gives null
                        // and the field is left empty.
                        var value = model.SidebarModel.GetProperty(prop.ModelPropertyName);
                        out_CsvData.Append(Enum.GetName(prop.ModelPropertyType, value));
                    }
                    else if (this.SectionName == "Sidebars" && prop.ModelPropertyType == typeof(string))
                    {
                        var value = model.SidebarModel.GetProperty(prop.ModelPropertyName);
                        // The sidebar text goes through XCsvFile.ToCsvFieldString with a comma
                        // separator before being appended.
                        out_CsvData.Append(XCsvFile.ToCsvFieldString((string)value, ','));
                    }
                    else if (this.SectionName == "Call The Clock")
                    {
                        var value = ctcModel.GetProperty(prop.ModelPropertyName);
                        // Clock values are appended with ToString. Bools therefore come out as
                        // "True" or "False", which bool.TryParse in Read accepts.
                        out_CsvData.Append(value);
                    }
                    else
                    {
                        // Strings go through the CSV field helper, defined enum values are written
                        // by name, and everything else is written with ToString. That includes
                        // bools, ints and enum values that are not defined, which come out as a
                        // number ReadEnum can still parse.
                        var value = model.GetProperty(prop.ModelPropertyName);
                        if (value is string svalue)
                        {
                            out_CsvData.Append(XCsvFile.ToCsvFieldString(svalue, ','));
                        }
                        else if (prop.ModelPropertyType.IsEnum && Enum.IsDefined(prop.ModelPropertyType, value))
                        {
                            out_CsvData.Append(Enum.GetName(prop.ModelPropertyType, value));
                        }
                        else
                        {
                            out_CsvData.Append(value);
                        }
                    }
                    out_CsvData.Append("\r\n");
                }
            }

            // ReSharper disable once CognitiveComplexity
            public bool Read(List<string> fields, out string error)
            {
                // Parses one line, with fields[0] as the field name and fields[1] as the value,
                // into Values according to the field's declared type. On success it sets
                // HasSettings and returns true with a null error. On failure it returns false with
                // a message and leaves Values unchanged. Fields after the second are ignored.
                if (fields == null || fields.Count == 0)
                {
                    error = ScheduleOps.LineError("Internal error. Missing definition.");
                    return false;
                }

                string field = fields[0];
                if (fields.Count < 2)
                {
                    error = ScheduleOps.LineError("Invalid " + field + " definition.");
                    return false;
                }

                // HasFieldAndRead checks HasField before calling, so a name missing here means the
                // section was chosen wrongly, not that the file is bad.
                if (!this.Properties.TryGetValue(field, out PropertySetting setting))
                {
                    error = ScheduleOps.LineError("Internal error. Invalid field '" + field + "'.");
                    return false;
                }

                if (setting.ModelPropertyType == typeof(bool))
                {
                    // bool.TryParse accepts "true" or "FALSE" in any case, but not "1" or "yes".
                    if (!bool.TryParse(fields[1], out bool value))
                    {
                        error = ScheduleOps.LineError("Invalid " + field + " definition (expected True/False).");
                        return false;
                    }

                    Values[field] = value;
                    error = null;
                    HasSettings = true;
                    return true;
                }
                else if (setting.ModelPropertyType == typeof(int))
                {
                    // A whole number such as "30" is stored as 30; "30.5" or an empty value is
                    // rejected.
                    if (!int.TryParse(fields[1], out int value))
                    {
                        error = ScheduleOps.LineError("Invalid " + field + " definition (expected integer).");
                        return false;
                    }

                    Values[field] = value;
                    error = null;
                    HasSettings = true;
                    return true;
                }
                else if (setting.ModelPropertyType == typeof(Color))
                {
                    // Colours are read as a signed ARGB int, the same form AppendCSV writes. For
                    // example, "-16777216" gives opaque black.
                    if (!int.TryParse(fields[1], out int value))
                    {
                        error = ScheduleOps.LineError("Invalid " + field + " definition (expected a colour value).");
                        return false;
                    }

                    Values[field] = Color.FromArgb(value);
                    error = null;
                    HasSettings = true;
                    return true;
                }
                else if (setting.ModelPropertyType == typeof(string))
                {
                    // Strings are stored as given, empty text included, so an empty value still
                    // counts as a setting.
                    Values[field] = fields[1];
                    error = null;
                    HasSettings = true;
                    return true;
                }
                else if (setting.ModelPropertyType.IsEnum)
                {
                    // Enum fields are parsed by ReadEnum, which also sets HasSettings and error.
                    return ReadEnum(field, fields, setting.ModelPropertyType, out error);
                }
                else
                {
                    error = "Unsupported field type: " + setting.ModelPropertyType.Name;
                    return false;
                }
            }

            /// <summary>
            /// Parses the value as a member name without regard to case, so "right" and "Right"
            /// both work. Numeric text also parses, even when no member has that value. The result
            /// is stored as an int, which is the form CopyToBlindsModel and SummaryText expect. Any
            /// exception, from the parse or the cast, turns into a line error and leaves Values
            /// unchanged.
            /// </summary>
            public bool ReadEnum(string field, List<string> fields, Type enumerationType, out string error)
            {
                try
                {
                    object value = Enum.Parse(enumerationType, fields[1], true);
                    Values[field] = (int)value;
                    error = null;
                    HasSettings = true;
                    return true;
                }
                catch
                {
                    error = ScheduleOps.LineError("Invalid " + field + " definition.");
                    return false;
                }
            }

            /// <summary>
            /// Builds one indented line per table field that has a non-null value, under a
            /// "SectionName:" heading. When no line is produced, the MessageNoneSet line is used
            /// instead.
            /// </summary>
            public string SummaryText()
            {
                var description = new StringBuilder();
                foreach (var entry in Properties)
                {
                    if (Values.TryGetValue(entry.Key, out object value) && value != null)
                    {
                        PropertySetting prop = entry.Value;
                        if (value is bool)
                        {
                            // Bools whose key marks an on/off switch are always shown with their
                            // value, for example "Sound Enabled: False". Other bools appear as a
                            // bare description only when true, for example "Show Prize Pool", and
                            // are left out when false.
                            if (entry.Key.EndsWith("Enabled") || entry.Key.StartsWith("FormatBlindChipValue") || entry.Key.EndsWith("SoundPlayLocally"))
                            {
                                description.AppendLine($"    {prop.Description}: {value}");
                            }
                            else if ((bool)value)
                            {
                                description.AppendLine($"    {prop.Description}");
                            }
                        }
                        else if (value is Color)
                        {
                            var colorValue = (Color)value;
                            // A colour is shown as its ARGB int. A bracketed name is added when
                            // FindColorMatch returns a colour that is not empty.
                            var colorName = colorValue.ToArgb().ToString();
                            var namedColor = colorValue.FindColorMatch();
                            if (!namedColor.IsEmpty)
                            {
                                colorName += (" [" + namedColor.Name + "]");
                            }
                            description.AppendLine($"    {prop.Description}: {colorName}");
                        }
                        else if (value is XBackgroundImageSource)
                        {
                            description.AppendLine($"    {prop.Description}: {value}");
                        }
                        else if (prop.ModelPropertyName == "BackgroundImageName")
                        {
                            string name = value.ToString();
                            try
                            {
                                // Only the file name part is shown. If Path.GetFileName throws on
                                // the stored text, the full text is kept.
                                name = Path.GetFileName(name);
                            }
                            catch
                            {
                                // ignore
                            }
                            description.AppendLine($"    {prop.Description}: {name}");
                            // The existence check uses the full stored value, not the shortened
                            // name shown above.
                            if (!XResources.BackgroundImageExists(value.ToString()))
                            {
                                description.AppendLine("* WARNING: This image needs to be imported via the Display screen.");
                            }
                        }
                        else if (prop.ModelPropertyType == typeof(XBlindsModel.AlarmVibrateType))
                        {
                            // The value is expected to be the int stored by ReadEnum. A non-int
                            // fails the assertion and is treated as 0, and a number with no
                            // matching member produces no line.
                            if (!XLog.Assert(value is int, nameof(SummaryText), nameof(SummaryText))) value = 0;
                            int typeValue = (int)value;
                            if (Enum.IsDefined(typeof(XBlindsModel.AlarmVibrateType), typeValue))
                            {
                                description.AppendLine($"    {prop.Description}: {(XBlindsModel.AlarmVibrateType)typeValue}");
                            }
                        }
                        else if (prop.ModelPropertyType.IsEnum)
                        {
                            // Other enums are shown by member name only when the stored value is
                            // defined; otherwise the field is skipped silently.
                            if (Enum.IsDefined(prop.ModelPropertyType, value))
                            {
                                description.AppendLine($"    {prop.Description}: {Enum.GetName(prop.ModelPropertyType, value)}");
                            }
                        }
                        else if (value is string || value is int)
                        {
                            description.AppendLine($"    {prop.Description}: {value}");
                        }
                        else
                        {
                            // Any other value type is logged and adds no line.
                            XLog.InternalError("Unsupported type: " + value.GetType().Name);
                        }
                    }
                }
                // No field produced a line, so the section shows its fallback message instead.
                if (description.Length == 0)
                {
                    description.AppendLine($"    {this.MessageNoneSet}");
                }
                // The heading ends in "\n" while the body lines use AppendLine. The caller joins
                // the sections and trims the end.
                return this.SectionName + ":\n" + description;
            }
        }


        // SidebarModel.Custom1Text and SidebarModel.Custom2Text are both handled differently: XBlindsModel has no properties, so these are dealt with in non-standard way.
        static Dictionary<string, PropertySetting> _mainDisplayProperties = new Dictionary<string, PropertySetting>();
        /// <summary>
        /// Holds older boolean sidebar flags. It is in neither list, so it is only reached by
        /// HasFieldAndRead's conversion and is never exported, summarised or applied on its own.
        /// </summary>
        readonly Settings LegacySidebar;        
        readonly Settings MainDisplay;

        static Dictionary<string, PropertySetting> _legacySidebarProperties = new Dictionary<string, PropertySetting>();

        static Dictionary<string, PropertySetting> _sidebarProperties = new Dictionary<string, PropertySetting>();
        readonly Settings Sidebars;
        /// <summary>
        /// Display sections, in the order they are searched, exported, summarised and applied.
        /// </summary>
        readonly List<Settings> AllDisplaySettings = new List<Settings>();

        static Dictionary<string, PropertySetting> _coloursProperties = new Dictionary<string, PropertySetting>();
        readonly Settings Colours;

        static Dictionary<string, PropertySetting> _backgroundImageProperties = new Dictionary<string, PropertySetting>();
        readonly Settings BackgroundImage;

        static Dictionary<string, PropertySetting> _endOfLevelSoundProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EndOfLevelSound;

        static Dictionary<string, PropertySetting> _endOfLevelVibrateProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EndOfLevelVibrate;

        static Dictionary<string, PropertySetting> _endOfLevelSpeechProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EndOfLevelSpeech;

        static Dictionary<string, PropertySetting> _earlyWarningProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EarlyWarning;

        static Dictionary<string, PropertySetting> _earlyWarningSoundProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EarlyWarningSound;

        static Dictionary<string, PropertySetting> _earlyWarningVibrateProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EarlyWarningVibrate;

        static Dictionary<string, PropertySetting> _earlyWarningSpeechProperties = new Dictionary<string, PropertySetting>();
        readonly Settings EarlyWarningSpeech;

        static Dictionary<string, PropertySetting> _callTheClockProperties = new Dictionary<string, PropertySetting>();
        readonly Settings CallTheClock;

        /// <summary>
        /// Alarm sections, in the same roles as the display list. Early Warning gets special
        /// treatment on export.
        /// </summary>
        readonly List<Settings> AllAlarmSettings = new List<Settings>();


        /// <summary>
        /// Fills the shared field tables once. Keys are CSV field names and must differ across all
        /// tables, since HasFieldAndRead stops at the first section that has the key;
        /// Dictionary.Add would throw on a repeat within one table. The second argument is the
        /// model or theme name and can differ from the key, as ShowTournamentTitle maps to
        /// ShowMainTitle.
        /// </summary>
        static ModelSettings()
        {
            _mainDisplayProperties.Add("ShowTournamentTitle", new PropertySetting("Show Tournament Title", "ShowMainTitle", typeof(bool)));
            _mainDisplayProperties.Add("ShowCurrentLevelNumber", new PropertySetting("Show Current Level Number", "ShowCurrentLevelNumber", typeof(bool)));
            _mainDisplayProperties.Add("ShowPrevNextBlinds", new PropertySetting("Show Previous and Next Blinds", "ShowPrevNextBlinds", typeof(bool)));
            _mainDisplayProperties.Add("ShowUpcomingBreaks", new PropertySetting("Show Upcoming Breaks", "ShowUpcomingBreaks", typeof(bool)));
            _mainDisplayProperties.Add("ShadowsOnText", new PropertySetting("Shadows on Timer/Blinds Text", "ShadowsOnText", typeof(bool)));
            _mainDisplayProperties.Add("OutlineText", new PropertySetting("Outlined Timer/Blinds Text", "OutlineText", typeof(bool)));

            _legacySidebarProperties.Add("ShowPrizeList", new PropertySetting("Show Prize List", "ShowPrizes", typeof(bool)));
            _legacySidebarProperties.Add("ShowPrizePool", new PropertySetting("Show Prize Pool", "ShowPrizePool", typeof(bool)));
            _legacySidebarProperties.Add("ShowPlayers", new PropertySetting("Show Players, Average Stack", "ShowGameStatus", typeof(bool)));
            _legacySidebarProperties.Add("ShowTimeToNextBreak", new PropertySetting("Show Time to Next Break", "ShowTimeToNextBreak", typeof(bool)));
            _legacySidebarProperties.Add("ShowChipSet", new PropertySetting("Show Chip Set", "ShowChipColorValues", typeof(bool)));
            _legacySidebarProperties.Add("ShowHandRankings", new PropertySetting("Show Poker Hand Rankings", "ShowHandRankings", typeof(bool)));

            // Sidebar panel positions plus two custom texts. These are written to the sidebar
            // model because the section is named "Sidebars", so that section name must stay as it
            // is.
            _sidebarProperties.Add("PrizeListSidebar", new PropertySetting("Prize List Sidebar", "PrizesAndPlayersPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("PrizePoolSidebar", new PropertySetting("Prize Pool Sidebar", "PrizePoolPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("PlayersSidebar", new PropertySetting("Players, Average Stack Sidebar", "PlayersAvgStackPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("TimeToNextBreakSidebar", new PropertySetting("Time to Next Break Sidebar", "TimeToNextBreakPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("ChipSetSidebar", new PropertySetting("Chip Set Sidebar", "ChipSetPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("HandRankingsSidebar", new PropertySetting("Poker Hand Rankings Sidebar", "HandRankingsPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("CallTheClockSidebar", new PropertySetting("Call the Clock Sidebar", "CallTheClockPosition", typeof(SidebarPosition)));
            _sidebarProperties.Add("Custom1Sidebar", new PropertySetting("Custom 1 Sidebar", "Custom1Position", typeof(SidebarPosition)));
            _sidebarProperties.Add("Custom1Text", new PropertySetting("Custom 1 Text", "Custom1Text", typeof(string)));
            _sidebarProperties.Add("Custom2Sidebar", new PropertySetting("Custom 2 Sidebar", "Custom2Position", typeof(SidebarPosition)));
            _sidebarProperties.Add("Custom2Text", new PropertySetting("Custom 2 Text", "Custom2Text", typeof(string)));
            _sidebarProperties.Add("LeftSidebarWidth", new PropertySetting("Left Sidebar Width", "LeftSidebarWidth", typeof(SidebarWidthType)));
            _sidebarProperties.Add("RightSidebarWidth", new PropertySetting("Right Sidebar Width", "RightSidebarWidth", typeof(SidebarWidthType)));
            _sidebarProperties.Add("SidebarPlayerNameFormat", new PropertySetting("Player Name Format", "PlayerNameFormat", typeof(PlayerNameFormat)));

            // The target names here must match the switch cases in CopyToBlindsModel and
            // AppendCSV, or the colour is logged as unsupported.
            _coloursProperties.Add("BackgroundColor", new PropertySetting("Background Colour", "BlindsDisplayBackColor", typeof(Color)));
            _coloursProperties.Add("CustomBackgroundColor", new PropertySetting("Custom Background Colour", "CustomBlindsDisplayBackColor", typeof(Color)));
            _coloursProperties.Add("TextColor", new PropertySetting("Text Colour", "BlindsDisplayTextColor", typeof(Color)));
            _coloursProperties.Add("CustomTextColor", new PropertySetting("Custom Text Colour", "CustomBlindsDisplayTextColor", typeof(Color)));

            // BackgroundImageType is an enum and is read as an int. BackgroundImageName is
            // recognised in SummaryText by its target name, for the file-name display and the
            // existence warning.
            _backgroundImageProperties.Add("BackgroundImageType", new PropertySetting("Background Type", "BackgroundImageSource", typeof(XBackgroundImageSource)));
            _backgroundImageProperties.Add("BackgroundImageName", new PropertySetting("Background Image", "BackgroundImageName", typeof(string)));

            _endOfLevelSoundProperties.Add("EndOfLevelSoundEnabled", new PropertySetting("Sound Enabled", "EndOfLevelAlarmEnabled", typeof(bool)));
            _endOfLevelSoundProperties.Add("EndOfLevelSoundName", new PropertySetting("Sound Name", "EndOfLevelAlarmSoundName", typeof(string)));
            _endOfLevelSoundProperties.Add("EndOfLevelSoundMaxLength", new PropertySetting("Max Sound Length", "MaxAlarmLength", typeof(int)));
            _endOfLevelSoundProperties.Add("EndOfLevelSoundPlayLocally", new PropertySetting("Play Sound Locally", "EndOfLevelAlarmSoundPlayLocally", typeof(bool)));

            // AlarmVibrateType fields get their own branch in SummaryText, which checks that the
            // stored value is an int.
            _endOfLevelVibrateProperties.Add("EndOfLevelVibrateEnabled", new PropertySetting("Vibrate Enabled", "AlarmVibrate", typeof(bool)));
            _endOfLevelVibrateProperties.Add("EndOfLevelVibrateType", new PropertySetting("Vibrate Type", "AlarmVibrateNum", typeof(XBlindsModel.AlarmVibrateType)));

            _endOfLevelSpeechProperties.Add("SpeechEnabled", new PropertySetting("Speech Enabled", "AlarmSpeechEnabled", typeof(bool)));
            _endOfLevelSpeechProperties.Add("SpeechStartTournamentEnabled", new PropertySetting("Start Tournament Enabled", "AlarmSpeechStartTournamentEnabled", typeof(bool)));
            _endOfLevelSpeechProperties.Add("SpeechStartTournament", new PropertySetting("Start Tournament", "AlarmSpeechStartTournament", typeof(string)));
            _endOfLevelSpeechProperties.Add("SpeechNewLevelEnabled", new PropertySetting("New Level Enabled", "AlarmSpeechNewLevelEnabled", typeof(bool)));
            _endOfLevelSpeechProperties.Add("SpeechNewLevel", new PropertySetting("New Level", "AlarmSpeechNewLevel", typeof(string)));
            _endOfLevelSpeechProperties.Add("SpeechBlindsAntesEnabled", new PropertySetting("Blinds and Antes Enabled", "AlarmSpeechBlindAmountsEnabled", typeof(bool)));
            _endOfLevelSpeechProperties.Add("SpeechBlindsIntro", new PropertySetting("Blinds Intro", "AlarmSpeechBlindAmountsIntro", typeof(string)));
            _endOfLevelSpeechProperties.Add("SpeechAntesIntro", new PropertySetting("Antes Intro", "AlarmSpeechAnteAmountIntro", typeof(string)));
            _endOfLevelSpeechProperties.Add("SpeechBreakEnabled", new PropertySetting("Break Enabled", "AlarmSpeechBreakAnnouncementEnabled", typeof(bool)));
            _endOfLevelSpeechProperties.Add("SpeechBreak", new PropertySetting("Break", "AlarmSpeechBreakAnnouncement", typeof(string)));

            // This section holds only the seconds value. On export it is written when any
            // early-warning choice is selected, not by its own "Selected" flag.
            _earlyWarningProperties.Add("EarlyWarningSecondsBeforeEndOfLevel", new PropertySetting("Seconds Before End-of-Level", "EarlyWarningAlarmSeconds", typeof(int)));

            _earlyWarningSoundProperties.Add("EarlyWarningSoundEnabled", new PropertySetting("Sound Enabled", "EarlyWarningAlarmEnabled", typeof(bool)));
            _earlyWarningSoundProperties.Add("EarlyWarningSoundName", new PropertySetting("Sound Name", "EarlyWarningAlarmSoundName", typeof(string)));
            _earlyWarningSoundProperties.Add("EarlyWarningSoundMaxLength", new PropertySetting("Max Sound Length", "EarlyWarningMaxAlarmLength", typeof(int)));
            _earlyWarningSoundProperties.Add("EarlyWarningSoundPlayLocally", new PropertySetting("Play Sound Locally", "EarlyWarningAlarmSoundPlayLocally", typeof(bool)));

            _earlyWarningVibrateProperties.Add("EarlyWarningVibrateEnabled", new PropertySetting("Vibrate Enabled", "EarlyWarningAlarmVibrate", typeof(bool)));
            _earlyWarningVibrateProperties.Add("EarlyWarningVibrateType", new PropertySetting("Vibrate Type", "EarlyWarningAlarmVibrateNum", typeof(XBlindsModel.AlarmVibrateType)));

            _earlyWarningSpeechProperties.Add("EarlyWarningSpeechEnabled", new PropertySetting("Speech Enabled", "EarlyWarningAlarmSpeechEnabled", typeof(bool)));
            _earlyWarningSpeechProperties.Add("EarlyWarningSpeechEndOfLevel", new PropertySetting("End of Level", "EarlyWarningAlarmLevelSpeech", typeof(string)));
            _earlyWarningSpeechProperties.Add("EarlyWarningSpeechEndOfBreak", new PropertySetting("End of Break", "EarlyWarningAlarmBreakSpeech", typeof(string)));

            // These fields reach the clock model only because the section name passed in the
            // constructor is exactly "Call The Clock", which both CopyToBlindsModel and AppendCSV
            // check.
            _callTheClockProperties.Add("CallTheClockTimeAllowed", new PropertySetting("Time Allowed", "TimeAllowedSeconds", typeof(int)));
            _callTheClockProperties.Add("CallTheClockSoundEnabled", new PropertySetting("Sound Enabled", "TimesUpAlarmEnabled", typeof(bool)));
            _callTheClockProperties.Add("CallTheClockSoundName", new PropertySetting("Sound Name", "TimesUpAlarmSoundName", typeof(string)));
            _callTheClockProperties.Add("CallTheClockSoundMaxLength", new PropertySetting("Max Sound Length", "TimesUpMaxAlarmLength", typeof(int)));
            _callTheClockProperties.Add("CallTheClockSoundPlayLocally", new PropertySetting("Play Sound Locally", "TimesUpAlarmSoundPlayLocally", typeof(bool)));
        }

        /// <summary>
        /// Creates fresh Settings objects per instance, so each import starts with empty Values and
        /// HasSettings false. The order of the Add calls sets the order of the lists.
        /// </summary>
        public ModelSettings()
        {
            // Built like the others but added to no list, so it is only used as a last resort for
            // field lookup.
            LegacySidebar = new Settings("Sidebar", messageNoneSet: "(Not shown)", _legacySidebarProperties);
            AllDisplaySettings.Add(MainDisplay = new Settings("Main Display", "(Timer and Blinds only)", _mainDisplayProperties));
            AllDisplaySettings.Add(Sidebars = new Settings("Sidebars", "(Not shown)", _sidebarProperties));
            AllDisplaySettings.Add(Colours = new Settings("Colours", messageNoneSet: "(No colours defined)", _coloursProperties));
            AllDisplaySettings.Add(BackgroundImage = new Settings("Background Image", null, _backgroundImageProperties));

            AllAlarmSettings.Add(EndOfLevelSound = new Settings("End-of-Level Sound", null, _endOfLevelSoundProperties));
            AllAlarmSettings.Add(EndOfLevelVibrate = new Settings("End-of-Level Vibrate", null, _endOfLevelVibrateProperties));
            AllAlarmSettings.Add(EndOfLevelSpeech = new Settings("End-of-Level Speech", null, _endOfLevelSpeechProperties));

            // Vibrate needs platform support. The early-warning sound and vibrate sections below
            // also need the early-warning feature.
            EndOfLevelVibrate.Supported = XPlatform.Native.SupportsVibrate;
            
            // An empty fallback message is passed rather than null, so the "(Not given)" default
            // does not apply to this section.
            AllAlarmSettings.Add(EarlyWarning = new Settings("Early Warning", "", _earlyWarningProperties));
            AllAlarmSettings.Add(EarlyWarningSound = new Settings("Early Warning Sound", null, _earlyWarningSoundProperties));
            AllAlarmSettings.Add(EarlyWarningVibrate = new Settings("Early Warning Vibrate", null, _earlyWarningVibrateProperties));
            AllAlarmSettings.Add(EarlyWarningSpeech = new Settings("Early Warning Speech", null, _earlyWarningSpeechProperties));

            AllAlarmSettings.Add(CallTheClock = new Settings("Call The Clock", null, _callTheClockProperties));

            EarlyWarningSound.Supported = AppConfig.UserHasFeatureEarlyWarningAlarm;
            EarlyWarningVibrate.Supported = AppConfig.UserHasFeatureEarlyWarningAlarm && XPlatform.Native.SupportsVibrate;
        }

        /// <summary>
        /// True when any display section read at least one value; Supported is not considered.
        /// </summary>
        public bool HasAnyDisplaySettings
        {
            get { return AllDisplaySettings.Exists(s => s.HasSettings); }
        }

        public bool HasAnyAlarmSettings
        {
            // True when any alarm section read a value, whether or not that section is Supported.
            get { return AllAlarmSettings.Exists(s => s.HasSettings); }
        }

        /// <summary>
        /// Writes each display section whose "&lt;SectionId&gt;Selected" flag is true in the
        /// selection, for example "ColoursSelected", then each supported alarm section the same
        /// way. BoolProperty is given false as the default, so a missing flag means the section is
        /// not exported.
        /// </summary>
        public void AppendCSV(SettingsSelectionExport selection, StringBuilder out_CsvData)
        {
            foreach (var settings in AllDisplaySettings)
            {
                string storageName = settings.SectionId + "Selected";
                if (selection.BoolProperty(storageName, false))
                {
                    settings.AppendCSV(selection.BlindsModel, out_CsvData);
                }
            }
            foreach (var settings in AllAlarmSettings)
            {
                if (settings.Supported)
                {
                    // Compared by reference with the field. Early Warning is exported when any
                    // early-warning choice is selected rather than by its own flag.
                    if (settings == EarlyWarning)
                    {
                        if (selection.IsAnyEarlyWarningSelected)
                        {
                            settings.AppendCSV(selection.BlindsModel, out_CsvData);
                        }
                    }
                    else
                    {
                        string storageName = settings.SectionId + "Selected";
                        if (selection.BoolProperty(storageName, false))
                        {
                            settings.AppendCSV(selection.BlindsModel, out_CsvData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the summaries of display sections that read any value, or gives a fixed message
        /// when none did. TrimEnd removes the trailing newline left by the last section.
        /// </summary>
        public string DisplaySettingsSummary()
        {
            var description = new StringBuilder();
            foreach (var settings in AllDisplaySettings)
            {
                if (settings.HasSettings)
                {
                    description.Append(settings.SummaryText());
                }
            }
            if (description.Length == 0) description.Append("(No display settings)");
            return description.ToString().TrimEnd();
        }

        public string AlarmSettingsSummary()
        {
            var description = new StringBuilder();
            foreach (var settings in AllAlarmSettings)
            {
                // Unlike the display summary, alarm sections the user can't use are left out even
                // if values were read for them.
                if (settings.HasSettings && settings.Supported)
                {
                    description.Append(settings.SummaryText());
                }
            }
            if (description.Length == 0) description.Append("(No alarm settings)");
            return description.ToString().TrimEnd();
        }

        /// <summary>
        /// Returns true when fields[0] names a field of any section, even if its value fails to
        /// parse; the error then goes to onError, which may be null. Returns false for a name no
        /// section knows, and for a null or empty field list after the assertion logs it.
        /// </summary>
        public bool HasFieldAndRead(List<string> fields, Action<string> onError)
        {
            if (!XLog.AssertNotNull(fields, nameof(fields), nameof(HasFieldAndRead))) return false;
            if (!XLog.Assert(fields.Count >= 1, nameof(HasFieldAndRead), nameof(HasFieldAndRead))) return false;

            string fieldName = fields[0];

            // Display sections are searched first, then alarm sections, then the legacy table, and
            // the first match wins.
            foreach (var settings in AllDisplaySettings)
            {
                if (settings.HasField(fieldName))
                {
                    if (!settings.Read(fields, out string error))
                    {
                        onError?.Invoke(error);
                    }
                    return true;
                }
            }

            foreach (var settings in AllAlarmSettings)
            {
                if (settings.HasField(fieldName))
                {
                    if (!settings.Read(fields, out string error))
                    {
                        onError?.Invoke(error);
                    }
                    return true;
                }
            }

            // Legacy flags are read into LegacySidebar, then turned into the newer sidebar
            // position fields.
            if (LegacySidebar.HasField(fieldName))
            {
                if (!LegacySidebar.Read(fields, out string error))
                {
                    onError?.Invoke(error);
                }
                else if (XLog.Assert(LegacySidebar.Values.TryGetValue(fieldName, out object oValue) && oValue is bool, nameof(HasFieldAndRead), nameof(HasFieldAndRead)))
                {
                    string newFieldName  = null;
                    // Each legacy flag names its new sidebar position field. For example,
                    // ShowPrizePool becomes PrizePoolSidebar, and a False value there becomes
                    // SidebarPosition.None.
                    switch (fieldName)
                    {
                        case "ShowPrizeList": newFieldName = "PrizeListSidebar"; break;
                        case "ShowPrizePool": newFieldName = "PrizePoolSidebar"; break;
                        case "ShowPlayers": newFieldName = "PlayersSidebar"; break;
                        case "ShowTimeToNextBreak": newFieldName = "TimeToNextBreakSidebar"; break;
                        case "ShowChipSet": newFieldName = "ChipSetSidebar"; break;
                        case "ShowHandRankings": newFieldName = "HandRankingsSidebar"; break;
                        default: onError?.Invoke("Invalid field '" + fieldName + "'"); break;
                    }
                    if (newFieldName != null)
                    {
                        // A legacy true flag becomes a right-sidebar position and false becomes
                        // None. It is stored straight into Sidebars.Values, and Sidebars.HasSettings
                        // is set so the converted value is applied and summarised.
                        Sidebars.Values[newFieldName] = (bool)oValue ? SidebarPosition.Right : SidebarPosition.None;
                        Sidebars.HasSettings = true;
                    }
                }
                return true;  // field handled, if invalid it was converted to an error message
            }
            return false;
        }

        /// <summary>
        /// Applies read sections to the model: display sections if the import selection asks for
        /// display settings, and alarm sections if it asks for alarm ones. Sections that read
        /// nothing are skipped, so their model properties keep their current values.
        /// </summary>
        public void CopySettingsToModel(SettingsSelectionImport selection, XBlindsModel blindsModel)
        {
            if (selection.DisplaySettingsSelected)
            {
                foreach (var settings in AllDisplaySettings)
                {
                    if (settings.HasSettings)
                    {
                        settings.CopyToBlindsModel(blindsModel);
                    }
                }
            }
            if (selection.AlarmSettingsSelected)
            {
                foreach (var settings in AllAlarmSettings)
                {
                    if (settings.HasSettings)
                    {
                        settings.CopyToBlindsModel(blindsModel);
                    }
                }
            }
        }
    }
}
