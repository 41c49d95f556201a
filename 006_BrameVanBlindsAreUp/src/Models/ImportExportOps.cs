/*
 * Writes the current blind schedule to a file as text and reads a schedule back from a CSV file.
 * Both methods catch every exception, log it and hand back its message instead of throwing. Export
 * returns null on success and the error text otherwise. Import returns a pair: the parsed schedule
 * (or null) and an error string.
 */
using XLib;
using XLib.IO;
using System;
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Views;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.SaveLoad;

namespace BrameVan.BlindsAreUp.Models
{
	public static class ImportExportOps
	{
		public static async Task<string> ExportCurrentSettings(XBlindsModel blindsModel, XFileData fileData, SettingsSelection sectionsSelectionModel)
		{
			try
			{
				// The live schedule is copied into a new empty one first, so the text is built
				// from that copy rather than from the model's own schedule object.
				XBlindSchedule sch = XBlindSchedule.NewEmptySchedule();
				sch.CopyAllFrom(blindsModel.BlindSchedule);
				var scriptLinesText = ScheduleOps.ScheduleToText(sch, sectionsSelectionModel);
				
				using (Stream stream = fileData.GetStream())
				{
					using (StreamWriter writer = new StreamWriter(stream, XFile.UTF8Unmarked))
					{
						await writer.WriteAsync(scriptLinesText);
					}
				}
				XObject.PostToBackgroundThreadDelayed(() => XPlatform.FileSystem.UpdateMediaBrowser(fileData.FilePath), 2000); // photos app, files app, etc.
				return null;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return ex.Message;
			}
		}

		public static async Task<Tuple<XBlindSchedule,string>> ReadSchedule(XFileData fileData)
		{
			
			try
			{
				// Every error ScheduleFromText reports is appended with a trailing newline, so an
				// empty string in the result means none were reported.
				string errors = "";
				using (Stream stream = fileData.GetStream())
				{
					using (StreamReader reader = new StreamReader(stream, true))
					{
						var csv = await XCsvFile.LoadAsync(reader);
						// A null CSV, null lines or zero lines all give a null schedule with the
						// message "Empty file", without calling ScheduleFromText.
						if (csv?.Lines == null || csv.Lines.Count == 0)
						{
							return new Tuple<XBlindSchedule, string>(null, "Empty file");
						}
						XBlindSchedule schedule = ScheduleOps.ScheduleFromText(fileData.FileName, csv.Lines, e => errors = errors + e + "\n");
						return new Tuple<XBlindSchedule, string>(schedule, errors);
					}
				}
			}
			catch (Exception e)
			{
				XLog.Error(e);
				return new Tuple<XBlindSchedule, string>(null, e.Message);
			}
		}

	}
}
