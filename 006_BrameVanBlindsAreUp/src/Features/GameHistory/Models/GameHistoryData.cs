
/*
 * Holds the record of one poker game: its settings, money totals, prize list and player entries.
 * It reads and writes that record as a CSV game status file with one field per line.
 * WriteGameDataForCurrentGame takes its values from a live blinds model, while WriteGameData
 * writes this object's own values. ReadGameData clears everything, then sends each row to a typed
 * setter according to its first field, and keeps the player rows aside. After the loop it builds
 * one PlayerStatus per player id, recounts the totals, gathers the entries, sets each entry's
 * prize from PrizeList and works out the money totals. That order matters, because prize amounts
 * need both the finish positions and the full prize list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Schema;

using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.GameHistory.Models
{
	/// <summary>
	/// Sorting a list of these with IComparable orders games by GameStarted, so the earliest game
	/// comes first.
	/// </summary>
	public class GameHistoryData : XObject, IComparable
	{
		// Public events
		
		public event System.Action? PlayerEntriesOrderChanged;


		// Public properties

		public readonly List<string>							Errors = new();
		/// <summary>
		/// Index 0 is first place. Prizes are appended in the order their rows appear in the file;
		/// the number in the "PrizeN" key is not used to place them.
		/// </summary>
		public readonly List<XDecimal<DecimalParams2>>			PrizeList = new();
		/// <summary>
		/// Kept ordered by PlayerEntry.SortTourneyOrder. HasWinner and the position lookups depend
		/// on that order.
		/// </summary>
		public readonly XCollection<PlayerEntry>				PlayerEntries = new(true, PlayerEntry.SortTourneyOrder);

		public GameHistoryData(SeasonData? parentSeason = null)
		{
			// Goes through the property setter so that OnParentSeasonChanged runs, although no
			// entries exist yet at construction.
			ParentSeason = parentSeason;
		}

		public SeasonData? ParentSeason
		{
			get => _parentSeason;
			set
			{
				_parentSeason = value;
				// Pushes the new season down to each entry's PlayerStatus.
				OnParentSeasonChanged();
			}
		}
		
		/// <summary>
		/// True after ReadGameData met an unsupported field or caught an exception; reading
		/// continues past unsupported fields.
		/// </summary>
		public bool							HasErrors => Errors.Count > 0;
		/// <summary>
		/// Every value below lives in the base property store. HasProperty can therefore tell a
		/// field that was read or set apart from one still at its default, and the writers and
		/// total calculations rely on that.
		/// </summary>
		public DateTime						OriginalGameStarted	{ get => Get(DateTime.MinValue);				set => Set(value); }
		public DateTime						GameStarted			{ get => Get(DateTime.MinValue);				set => Set(value); }
		public DateTime						LastUpdated			{ get => Get(DateTime.MinValue);				set => Set(value); }
		public string						GameTitle			{ get => GetString();							set => Set(value); }
		public int							EntryCount			{ get => GetInt();								set => Set(value); }
		public int							KnockoutCount		{ get => GetInt();								set => Set(value); }
		public int							RebuyCount			{ get => GetInt();								set => Set(value); }
		public int							AddOnCount			{ get => GetInt();								set => Set(value); }
		public int							EarlyBirdCount		{ get => GetInt();								set => Set(value); }
		public int							BountyCount			{ get => GetInt();								set => Set(value); }
		public int							ExtrasCount			{ get => GetInt();								set => Set(value); }
		public int							TotalChipsInPlay	{ get => GetInt();								set => Set(value); }
		public int							LastLevel			{ get => GetInt();								set => Set(value); }
		public string						LastBlinds			{ get => GetString();							set => Set(value); }
		/// <summary>
		/// The money settings have private setters. They are filled by ReadGameData through
		/// SetProperty with the file key as the property name, so file keys must match these names
		/// exactly.
		/// </summary>
		public XDecimal<DecimalParams2>		BuyinAmount			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		RebuyAmount			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public bool							RebuysAddKnockouts	{ get => GetBool();								private set => Set(value); }
		public XDecimal<DecimalParams2>		AddOnAmount			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		BountyAmount		{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public bool							SubtractBounties	{ get => GetBool();								private set => Set(value); }
		public XDecimal<DecimalParams2>		ExtraAmount			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		TableFees			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		PrizePoolGuaranteed	{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		PrizePoolOverlay	{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		TotalBuyins			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		TotalRebuys			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		TotalAddOns			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		TotalSubtractBounties { get => Get((XDecimal<DecimalParams2>)0);	private set => Set(value); }
		public XDecimal<DecimalParams2>		TotalExtras			{ get => Get((XDecimal<DecimalParams2>)0);		private set => Set(value); }
		public XDecimal<DecimalParams2>		PrizePool			{ get => Get((XDecimal<DecimalParams2>)0);		set => Set(value); }
		public XDecimal<DecimalParams2>		BountyPool			{ get => Get((XDecimal<DecimalParams2>)0);		set => Set(value); }


		// Public methods

		public XDecimal<DecimalParams2> GetPrizeForPosition(int place)
		{
			try
			{
				// Places are 1-based: place 1 reads PrizeList[0]. Place 0, a negative place, or a
				// place past the end of the list yields 0.
				int index = place - 1;

				if (index < 0 || index >= PrizeList.Count)
				{
					return 0;
				}
			
				return PrizeList[index];
			}
			catch (Exception e)
			{
				XLog.Error(e);
				return 0;
			}
		}
		
		/// <summary>
		/// Walks the entries in tourney order and counts only first entries (or only latest
		/// entries, when isFirstEntry is false). It returns the status of the Nth match. Example:
		/// with entries [A latest, B first, A first] and isFirstEntry true, position 2 lands on A's
		/// first entry. Position 0 or less never matches, so the result is null.
		/// </summary>
		public PlayerStatus? GetPlayerStatusForPointsPosition(int placementPosition, bool isFirstEntry)
		{
			PlayerStatus? rv = null;

			try
			{
				var withReEntries = PlayerEntries.SafeCopy();
				int withReEntriesIndex = -1;
				int count = 1;

				// The "withReEntries" list has to be added in display order.
				// 
				for (int i = 0; i < withReEntries.Count; i++)
				{
					if ((isFirstEntry && withReEntries[i].IsFirstEntry) || (!isFirstEntry && withReEntries[i].IsLatestEntry))
					{
						if (count == placementPosition)
						{
							withReEntriesIndex = i;
							break;
						}
						
						count++;
					}
				}
				
				if (withReEntriesIndex >= 0 && withReEntriesIndex < withReEntries.Count)
				{
					rv = withReEntries[withReEntriesIndex].PlayerStatus;
				}
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			
			return rv;
		}

		public void ShallowCopyFrom(GameHistoryData? other, bool pruneMissingProperties = true)
		{
			// Clears first, so a null source leaves this object empty rather than unchanged.
			Clear();

			if (!XLog.AssertArgumentNotNull(other))
			{
				return;
			}
			
			// Set while PlayerEntries is still empty after Clear, so OnParentSeasonChanged does
			// not touch the statuses of the entries copied next.
			ParentSeason = other.ParentSeason;

			PrizeList.AddRange(other.PrizeList);
			PlayerEntries.ReplaceAll(other.PlayerEntries);
			
			CopyPropertiesFrom(other, pruneMissingProperties);
		}
		
		/// <summary>
		/// Builds a game with default title and times, ready to be filled in by hand.
		/// </summary>
		public static GameHistoryData NewBlankGame()
		{
			var rv = new GameHistoryData();

			rv.InitForBlankGame();
			
			return rv;
		}
		
		private void InitForBlankGame()
		{
			Clear();

			var date = DateTime.Now.Date;
			
			// Today at 12:00 local time, with seconds and the time of day otherwise discarded.
			GameStarted = date.AddHours(12);
			LastUpdated = DateTime.Now;
			GameTitle = "New Game";

			// The only setting given a non-default value; all other money fields are absent after
			// Clear.
			RebuysAddKnockouts = true;
		}

		/// <summary>
		/// Resets everything except ParentSeason and the event subscribers.
		/// </summary>
		private void Clear()
		{
			ClearProperties();
			PrizeList.Clear();
			PlayerEntries.Clear();
			Errors.Clear();
		}
		
		public bool HasWinner
		{
			get 
			{
				var withReEntries = PlayerEntries.SafeCopy();
				// Relies on the sort order putting the winner first. An empty game, or one whose
				// first entry has no positive finish position, has no winner.
				return withReEntries.Count > 0 && withReEntries[0].FinishPosition > 0;
			}
		}

		/// <summary>
		/// Entries do not raise this by themselves; callers must invoke it after changing the
		/// order.
		/// </summary>
		public void NotifyPlayerEntriesOrderChanged()
		{
			PlayerEntriesOrderChanged?.Invoke();
		}

		/// <summary>
		/// Static: snapshots the live blinds and payout models, not this instance. Optional keys
		/// are written only when their feature is shown or available, so a later read leaves them
		/// absent. The '#' lines are skipped by the reader.
		/// </summary>
		public static void WriteGameDataForCurrentGame(StreamWriter w, DateTime gameStarted, XBlindsModel blindsModel)
		{
			try
			{
				DateTime now = DateTime.Now;
				var payoutCalculatorModel = blindsModel.PayoutCalculatorModel;

				
				// Format
				w.WriteLine("# BlindsAreUp! v" + XPlatform.Application.AppVersion + " Game Status File");
				w.WriteLine("# Game started " + gameStarted.ToLongDateStringWithDayOfWeek() + " " + gameStarted.ToShortTimeString());
				
				
				// Values
				w.WriteLine("GameTitle," + XCsvFile.ToCsvFieldString(blindsModel.BlindSchedule.Name, ','));
				// Uses the same "yyyy-MM-dd HH:mm" shape that SetFieldLocalDateTime parses;
				// seconds are dropped.
				w.WriteLine($"GameStarted,{gameStarted:yyyy}-{gameStarted:MM}-{gameStarted:dd} {gameStarted:HH}:{gameStarted:mm}");
				w.WriteLine($"LastUpdated,{now:yyyy}-{now:MM}-{now:dd} {now:HH}:{now:mm}");
				w.WriteLine($"LastLevel,{blindsModel.CurrentLevel}");
				// ToCsvFieldString is used so that commas in the blinds text do not split the
				// field.
				w.WriteLine("LastBlinds," + XCsvFile.ToCsvFieldString(blindsModel.getCurrentBlind().getBlindsTextSingleLine(), ','));
				w.WriteLine($"TotalChipsInPlay,{blindsModel.GameStatus.TotalChipsInPlay}");
				
				// ExtrasCount goes in the values section here and is not repeated in the
				// numbers-only section below.
				if (payoutCalculatorModel.ShowExtras)
				{
					w.WriteLine($"ExtrasCount,{payoutCalculatorModel.Extras}");
				}

				w.WriteLine("# Money");
				// Money is written with the invariant culture so that SetFieldMoneyInt, which
				// parses with InvariantCulture, reads it back regardless of locale.
				w.WriteLine("BuyinAmount," + payoutCalculatorModel.BuyinAmount.ToInvariantString());

				if (blindsModel.StackSizes.RebuysAvailable)
				{
					w.WriteLine("RebuyAmount," + payoutCalculatorModel.RebuyAmount.ToInvariantString());
					w.WriteLine($"RebuysAddKnockouts,{payoutCalculatorModel.RebuysAddKnockouts}");
				}
				
				if (blindsModel.StackSizes.AddOnsAvailable)
				{
					w.WriteLine("AddOnAmount," + payoutCalculatorModel.AddOnAmount.ToInvariantString());
				}

				if (payoutCalculatorModel.ShowBounties)
				{
					w.WriteLine("BountyAmount," + payoutCalculatorModel.BountyAmount.ToInvariantString());
					w.WriteLine($"SubtractBounties,{payoutCalculatorModel.SubtractBounties}");
				}

				if (payoutCalculatorModel.ShowExtras)
				{
					w.WriteLine("ExtraAmount," + payoutCalculatorModel.ExtraAmount.ToInvariantString());
				}

				if (payoutCalculatorModel.ShowTableFees)
				{
					w.WriteLine("TableFees," + payoutCalculatorModel.TableFees.ToInvariantString());
				}
				
				if (payoutCalculatorModel.ShowPrizePoolGuaranteed)
				{
					w.WriteLine("PrizePoolGuaranteed," + payoutCalculatorModel.PrizePoolGuaranteed.ToInvariantString());
					w.WriteLine("PrizePoolOverlay," + payoutCalculatorModel.PrizePoolOverlay.ToInvariantString());
				}
				
				w.WriteLine("# Prizes");
				w.WriteLine("PrizePool," + payoutCalculatorModel.PrizePool.ToInvariantString());
				
				var prizes = payoutCalculatorModel.PrizeArray;
				
				for (int i = 0, n = prizes.Length; i < n; i++)
				{
					// Keys are 1-based: prizes[0] becomes Prize1. The reader's default branch
					// accepts Prize10 and above.
					w.WriteLine($"Prize{i + 1},{prizes[i].ToInvariantString()}");
				}

				if (payoutCalculatorModel.ShowBounties)
				{
					w.WriteLine("BountyPool," + payoutCalculatorModel.BountyPool.ToInvariantString());
				}

				// With database tracking, per-player rows are written and the reader recomputes
				// the counts from them. Otherwise only the totals below are stored.
				if (blindsModel.PlayerTrackingUsesDatabase)
				{
					w.WriteLine("# Player Entries");
					GameStatusFile.Write(blindsModel.GameStatus.PlayerEntries.SafeCopy(), w);
				}
				else
				{
					w.WriteLine("# Numbers Only");
					w.WriteLine($"EntryCount,{payoutCalculatorModel.Players}");
					w.WriteLine($"KnockoutCount,{payoutCalculatorModel.Knockouts}");

					if (blindsModel.StackSizes.RebuysAvailable)
					{
						w.WriteLine($"RebuyCount,{payoutCalculatorModel.Rebuys}");
					}
					
					if (blindsModel.StackSizes.AddOnsAvailable)
					{
						w.WriteLine($"AddOnCount,{payoutCalculatorModel.AddOns}");
					}
					
					// Written only when positive, so a zero count stays absent on reading.
					if (payoutCalculatorModel.EarlyBirds > 0)
					{
						w.WriteLine($"EarlyBirdCount,{payoutCalculatorModel.EarlyBirds}");
					}

					if (payoutCalculatorModel.ShowBounties)
					{
						w.WriteLine($"BountyCount,{payoutCalculatorModel.BountiesUser}");
					}
				}
			}
			catch (Exception e)
			{
				// Errors are only logged; any lines already written stay in the writer.
				XLog.Error(e);
			}
		}

		/// <summary>
		/// Writes only the properties this object has, so a read-then-write round trip keeps absent
		/// fields absent. GameTitle, GameStarted, LastUpdated, PrizePool and the player entries are
		/// always written, even when empty or at MinValue.
		/// </summary>
		public void WriteGameData(StreamWriter w)
		{
			try
			{
				w.WriteLine("GameTitle," + XCsvFile.ToCsvFieldString(GameTitle, ','));

				if (OriginalGameStarted != DateTime.MinValue)
				{
					// OriginalGameStarted is written only once it has been set; MinValue means it
					// never was.
					w.WriteLine("OriginalGameStarted,{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}", OriginalGameStarted);
				}

				w.WriteLine("GameStarted,{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}", GameStarted);
				w.WriteLine("LastUpdated,{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}", LastUpdated);

				if (HasProperty("LastLevel"))
				{
					w.WriteLine($"LastLevel,{LastLevel}");
				}
				
				if (HasProperty("LastBlinds"))
				{
					w.WriteLine("LastBlinds," + XCsvFile.ToCsvFieldString(LastBlinds, ','));
				}
				
				if (HasProperty("TotalChipsInPlay"))
				{
					w.WriteLine($"TotalChipsInPlay,{TotalChipsInPlay}");
				}

				// A buy-in is also skipped when it is zero or less.
				if (HasProperty("BuyinAmount") && BuyinAmount > 0)
				{
					w.WriteLine("BuyinAmount," + BuyinAmount.ToInvariantString());
				}
				
				if (HasProperty("RebuyAmount"))
				{
					w.WriteLine("RebuyAmount," + RebuyAmount.ToInvariantString());
				}
				
				if (HasProperty("RebuysAddKnockouts"))
				{
					w.WriteLine($"RebuysAddKnockouts,{RebuysAddKnockouts}");
				}
				
				if (HasProperty("AddOnAmount"))
				{
					w.WriteLine("AddOnAmount," + AddOnAmount.ToInvariantString());
				}

				// Remembered so that BountyPool, written after the prizes, follows the same
				// condition as BountyAmount.
				bool addBounties = HasProperty("BountyAmount");
				if (addBounties)
				{
					w.WriteLine("BountyAmount," + BountyAmount.ToInvariantString());
					w.WriteLine($"SubtractBounties,{SubtractBounties}");
				}

				if (HasProperty("ExtraAmount"))
				{
					w.WriteLine("ExtraAmount," + ExtraAmount.ToInvariantString());
				}

				if (HasProperty("ExtrasCount"))
				{
					w.WriteLine($"ExtrasCount,{ExtrasCount}");
				}

				if (HasProperty("TableFees"))
				{
					w.WriteLine("TableFees," + TableFees.ToInvariantString());
				}

				if (HasProperty("PrizePoolGuaranteed"))
				{
					w.WriteLine("PrizePoolGuaranteed," + PrizePoolGuaranteed.ToInvariantString());
					w.WriteLine("PrizePoolOverlay," + PrizePoolOverlay.ToInvariantString());
				}
				
				w.WriteLine("PrizePool," + PrizePool.ToInvariantString());

				for (int i = 0; i < PrizeList.Count; i++)
				{
					w.WriteLine($"Prize{i + 1},{PrizeList[i].ToInvariantString()}");
				}
				
				if (addBounties)
				{
					w.WriteLine("BountyPool," + BountyPool.ToInvariantString());
				}

				// Player rows are written last, after all scalar fields.
				GameStatusFile.Write(PlayerEntries.SafeCopy(), w);
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
		}
		
		/// <summary>
		/// Exceptions from reading the file are not caught here and surface through the returned
		/// task.
		/// </summary>
		public Task ReadGameDataAsync(string pathAndFilename)
		{
			return Task.Run(async () =>
			{
				var csvFileLines = await XCsvFile.ReadCsvLinesAsync(pathAndFilename);
				await ReadGameDataAsync(csvFileLines);
			});
		}

		public Task ReadGameDataAsync(List<List<string>> csvFileLines)
		{
			return Task.Run(() =>
			{
				// Player lookups use the application's player database instead of a supplied list.
				ReadGameData(csvFileLines, 0, csvFileLines.Count, ((RalleDexApp) XPlatform.Application).BlindsModel.PlayerDatabase.Players.SafeCopy());
			});
		}

		public void ReadGameData(List<List<string>> csvFileLines, List<Player> players)
		{
			ReadGameData(csvFileLines, 0, csvFileLines.Count, players);
		}
		
		/// <summary>
		/// Reads rows in [start, end). A bad end or start is clamped after an assert. An empty
		/// range, or a null list, leaves the object cleared.
		/// </summary>
		public void ReadGameData(List<List<string>> csvFileLines, int start, int end, IReadOnlyList<Player> players)
		{
			Clear();
			
			if (!XLog.AssertArgumentNotNull(csvFileLines))
			{
				return;
			}

			if (!XLog.Assert(end <= csvFileLines.Count, $"end ({end}) <= csvFileLines.Count ({csvFileLines.Count})"))
			{
				end = csvFileLines.Count;
			}

			if (!XLog.Assert(start >= 0, $"start ({start}) >= 0"))
			{
				start = 0;
			}
			
			if (!XLog.Assert(start < end, $"start ({start}) < end ({end})"))
			{
				return;
			}

			try
			{
				List<string>? csvLinesHeaderCsvActiveRow = null;
				List<List<string>> csvLinesEntryCsvActiveRows = new();

				for (int rowIndex = start; rowIndex < end; rowIndex++)
				{
					var svLine = csvFileLines[rowIndex];

					// Empty rows are skipped without stopping the read.
					if (!XLog.Assert(svLine is { Count: > 0 }))
					{
						continue;
					}

					string key = svLine[0];

					// '#' lines are section comments.
					if (key.StartsWith('#'))
					{
						continue;
					}

					switch (key)
					{
						// Ignored fields
						//
						case "IsTestGame":
						{
							break;
						}

						// Fields with string values
						//
						case "GameTitle":
						case "LastBlinds":
						{
							// A key with no value is skipped quietly here, before SetFieldString's
							// assert would log it.
							if (svLine.Count < 2)
							{
								break;
							}

							SetFieldString(svLine);

							break;
						}

						// Fields with datetime values
						//
						case "OriginalGameStarted":
						case "GameStarted":
						case "LastUpdated":
						{
							// Each setter uses the row key as the property name.
							SetFieldLocalDateTime(svLine);

							break;
						}

						// Fields with int values
						//
						case "LastLevel":
						case "EntryCount":
						case "KnockoutCount":
						case "RebuyCount":
						case "AddOnCount":
						case "EarlyBirdCount":
						case "BountyCount":
						case "ExtrasCount":
						case "TotalChipsInPlay":
						{
							SetFieldInt(svLine);

							break;
						}
						
						// Fields with money values
						//
						case "BuyinAmount":
						case "RebuyAmount":
						case "AddOnAmount":
						case "BountyAmount":
						case "ExtraAmount":
						case "PrizePool":
						case "TableFees":
						case "PrizePoolGuaranteed":
						case "PrizePoolOverlay":
						case "BountyPool":
						{
							SetFieldMoneyInt(svLine);

							break;
						}
						
						// Fields with bool values
						//
						case "SubtractBounties":
						case "RebuysAddKnockouts":
						{
							SetFieldBoolean(svLine);

							break;
						}
						
						// Prizes list
						//
						case "Prize1":
						case "Prize2":
						case "Prize3":
						case "Prize4":
						case "Prize5":
						case "Prize6":
						case "Prize7":
						case "Prize8":
						case "Prize9":
						{
							AddPrize(svLine);

							break;
						}

						// PlayerStatus rows
						//
						case "PlayerStatus":
						{
							// Only the last PlayerStatus header row is kept.
							csvLinesHeaderCsvActiveRow = svLine;

							break;
						}
						case "Playing":
						case "Finished":
						{
							// Entry rows are collected wherever they appear and parsed only after
							// every scalar field has been read. This matters because the status
							// counts below check RebuyAmount, AddOnAmount and BountyAmount.
							csvLinesEntryCsvActiveRows.Add(svLine);

							break;
						}

						// Unsupported
						//
						default:
						{
							// Prize10 and above are the rest of the prizes list.
							if (key.StartsWith("Prize") && int.TryParse(key.Substring(5), out _))
							{
								AddPrize(svLine);
								break;
							}

							// Unknown keys are recorded in Errors, and the rest of the file is
							// still read.
							var message = $"Unsupported Game History File field: {key}";
							Errors.Add(message);
							XLog.Warning(message);
							break;
						}
					}
				}
				
				// Without a header row, any Playing or Finished rows are ignored.
				if (csvLinesHeaderCsvActiveRow != null)
				{
					Dictionary<int, PlayerStatus> playerIdToPlayerStatusMap = new();
					List<PlayerStatus> playerStatuses = new();
					
					var csvFile = new XCsvFile(csvLinesHeaderCsvActiveRow, csvLinesEntryCsvActiveRows);
					if (!csvFile.GetHeadingIndex("PlayerId", out int playerIdColumn))
					{
						// Caught by the outer handler, which puts the message in Errors. Scalar
						// fields already read are kept, but the totals below are not computed.
						throw new ApplicationException("Invalid Game Status File (PlayerId is missing)");
					}
					
					if (!csvFile.GetHeadingIndex("PlayerDisplayName", out int playerDisplayNameColumn))
					{
						throw new ApplicationException("Invalid Game Status File (PlayerDisplayName is missing)");
					}

					
					// Read the rows
					foreach (var playerEntryCsvRow in csvLinesEntryCsvActiveRows)
					{
						var playerIdStr = playerEntryCsvRow[playerIdColumn];
						// A non-numeric id or a short row throws and ends the read through the
						// same handler.
						int playerId = int.Parse(playerIdStr);

						var playerName = playerEntryCsvRow[playerDisplayNameColumn];

						bool isFirstEntry;
						PlayerStatus? playerStatus;
						
						// The first row seen for an id creates that player's status and counts as
						// the first entry; later rows with the same id are re-entries of that
						// status.
						if (!playerIdToPlayerStatusMap.TryGetValue(playerId, out playerStatus))
						{
							var player = players.FirstOrDefault(p => p.PlayerId == playerId);

							if (player == null)
							{
								XLog.Warning($"Player not found for PlayerId={playerId}: '{playerName}'");

								// An id missing from the supplied players gets a placeholder
								// Player, so the entry is still loaded.
								player = new Player(null, playerId);
							}
							
							playerStatus = new PlayerStatus(playerName, playerId, player, RebuysAddKnockouts, ParentSeason);

							playerIdToPlayerStatusMap[playerId] = playerStatus;
							playerStatuses.Add(playerStatus);
							
							isFirstEntry = true;
						}
						else
						{
							isFirstEntry = false;
						}
						
						playerStatus.ReadFromCsvLine(csvFile, playerEntryCsvRow, isFirstEntry);

						// Update the entry to point to player data
						if (XLog.AssertNotNull(players))
						{
							playerStatus.ResolveEntryPlayerIds(players);
						}
					}
					
					// Counts taken from the rows replace any EntryCount, KnockoutCount or other
					// count lines read earlier.
					UpdateStatusCounts(playerStatuses);
					
					// Collect all the entries
					foreach (var playerStatus in playerIdToPlayerStatusMap.Values)
					{
						// Entries are gathered status by status from the map.
						PlayerEntries.AddRange(playerStatus.Entries);
					}
					
					// Must run after both PrizeList and the finish positions are filled.
					UpdatePlayerEntryPrizeAmounts();
				}
				
				// TotalBuyins is always set, for example 20 × 12 entries = 240, and becomes 0 when
				// either value is absent.
				TotalBuyins = BuyinAmount * EntryCount;

				if (HasProperty("RebuyAmount") || HasProperty("RebuyCount"))
				{
					// Computed when either factor is present, with the missing one read as 0. For
					// example, RebuyAmount 10 with no RebuyCount gives 0.
					TotalRebuys = RebuyAmount * RebuyCount;
				}
				else
				{
					RemoveProperty("TotalRebuys");
				}

				if (HasProperty("AddOnAmount") || HasProperty("AddOnCount"))
				{
					TotalAddOns = AddOnAmount * AddOnCount;
				}
				else
				{
					RemoveProperty("TotalAddOns");
				}

				if (HasProperty("ExtraAmount") || HasProperty("ExtrasCount"))
				{
					TotalExtras = ExtraAmount * ExtrasCount;
				}
				else
				{
					RemoveProperty("TotalExtras");
				}

				// Bounty money is deducted only when the flag is on and bounties were counted. For
				// example, 5 × 3 bounties gives 15.
				if (SubtractBounties && BountyCount > 0)
				{
					TotalSubtractBounties = BountyAmount * BountyCount;
				}
				else
				{
					RemoveProperty("TotalSubtractBounties");
				}
			}
			catch (Exception e)
			{
				XLog.Error(e);
				// The exception text lets callers report the failure through HasErrors.
				Errors.Add(e.Message);
			}
		}
		
		/// <summary>
		/// Recounts from the distinct statuses behind the new entries before updating the list,
		/// then sets prizes again for the new finish positions.
		/// </summary>
		public void ReplaceEntries(IReadOnlyList<PlayerEntry> replacingList)
		{
			// Update statuses/entries
			List<PlayerStatus> replacingPlayerStatuses = new();
			
			foreach (var e in replacingList)
			{
				if (!replacingPlayerStatuses.Contains(e.PlayerStatus))
				{
					replacingPlayerStatuses.Add(e.PlayerStatus);
				}
			}
			
			UpdateStatusCounts(replacingPlayerStatuses);
			
			PlayerEntries.Update(replacingList);
			UpdatePlayerEntryPrizeAmounts();
		}
		
		/// <summary>
		/// Recounts from the statuses behind the current entries; each status is counted once,
		/// however many entries it has.
		/// </summary>
		public void UpdateStatusCounts()
		{
			// Collect all the player statuses
			List<PlayerStatus> allPlayerStatuses = new();
			
			foreach (var entry in PlayerEntries)
			{
				if (!allPlayerStatuses.Contains(entry.PlayerStatus))
				{
					allPlayerStatuses.Add(entry.PlayerStatus);
				}
			}
			
			UpdateStatusCounts(allPlayerStatuses);
		}

		/// <summary>
		/// EntryCount and KnockoutCount are always set. The other counts are kept only when their
		/// money amount or count is positive and are otherwise removed, so later HasProperty checks
		/// see them as absent.
		/// </summary>
		private void UpdateStatusCounts(List<PlayerStatus> list)
		{
			PlayerStatus.GetStats(list, out int entryCount, out int knockoutCount, out int rebuyCount, out int addOnCount, out int earlyBirdCount, out int bountyCount);

			EntryCount = entryCount;
			KnockoutCount = knockoutCount;
			
			if (RebuyAmount > 0 || rebuyCount > 0)
			{
				RebuyCount = rebuyCount;
			}
			else
			{
				RemoveProperty("RebuyCount");
			}
			
			if (AddOnAmount > 0 || addOnCount > 0)
			{
				AddOnCount = addOnCount;
			}
			else
			{
				RemoveProperty("AddOnCount");
			}
			
			if (earlyBirdCount > 0)
			{
				EarlyBirdCount = earlyBirdCount;
			}
			else
			{
				RemoveProperty("EarlyBirdCount");
			}
			
			if (BountyAmount > 0 || bountyCount > 0)
			{
				BountyCount = bountyCount;
			}
			else
			{
				RemoveProperty("BountyCount");
			}
		}
		
		/// <summary>
		/// The prize follows the finish position. For example, position 3 with only two prizes, or
		/// position 0 for an entry still playing, gets 0.
		/// </summary>
		public void UpdatePlayerEntryPrizeAmounts()
		{
			foreach (var entry in PlayerEntries)
			{
				int finishPosition = entry.FinishPosition;
				
				if (finishPosition > 0 && finishPosition <= PrizeList.Count)
				{
					entry.PrizeAmount = PrizeList[finishPosition - 1];
				}
				else
				{
					entry.PrizeAmount = 0;
				}
			}
		}

		/// <summary>
		/// Works on a sorted copy, from the last place upward, and gives each entry without a
		/// finish position its sorted position plus one. Each such entry below first place adds one
		/// knockout to its own PlayerStatus. The game-level KnockoutCount changes only when
		/// UpdateStatusCounts runs afterwards.
		/// </summary>
		public void AssignMissingFinishingOrder()
		{
			var entries = PlayerEntries.OwnSafeCopy();
			
			entries.Sort(PlayerEntry.SortTourneyOrder);
			
			for (int i = entries.Count - 1; i >= 0; --i)
			{
				int placementPosition = i + 1;
				
				var entry = entries[i];
				
				if (entry.FinishPosition <= 0)
				{
					if (placementPosition > 1)
					{
						entry.PlayerStatus.KnockoutCount++;
					}

					entry.FinishPosition = placementPosition;
				}
			}
			
			UpdatePlayerEntryPrizeAmounts();
		}

		/// <summary>
		/// Accepts a boxed DateTime. Any other object, including null, throws inside the try, is
		/// logged and yields "".
		/// </summary>
		public static string ConvertStartDateToString(object obj)
		{
			try
			{
				var gameStarted = (DateTime)obj;
				return gameStarted.ToLongDateStringWithDayOfWeek();
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}

			return "";
		}

		private void SetFieldLocalDateTime(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			// Parsed as local time. A value that does not match "yyyy-MM-dd HH:mm" is skipped
			// without adding to Errors.
			if (!DateTime.TryParseExact(svLine[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dateTime))
			{
				return;
			}

			SetProperty(svLine[0], dateTime);
		}

		private void SetFieldString(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			SetProperty(svLine[0], svLine[1]);
		}

		private void SetFieldInt(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			if (!int.TryParse(svLine[1], out int value))
			{
				return;
			}

			SetProperty(svLine[0], value);
		}

		private void SetFieldMoneyInt(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			// Uses the invariant culture to match the writers.
			if (!XDecimal<DecimalParams2>.TryParse(svLine[1], CultureInfo.InvariantCulture, out var value))
			{
				return;
			}

			SetProperty(svLine[0], (object)value);
		}
		
		private void SetFieldBoolean(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			// bool.TryParse ignores case, so the "True" and "False" text written by the writers
			// reads back.
			if (!bool.TryParse(svLine[1], out bool value))
			{
				return;
			}

			SetProperty(svLine[0], value);
		}
		
		private void AddPrize(List<string> svLine)
		{
			if (!XLog.Assert(svLine is { Count: >= 2 }))
			{
				return;
			}

			// An unparseable amount is skipped, so every later prize moves up one position.
			if (!XDecimal<DecimalParams2>.TryParse(svLine[1], CultureInfo.InvariantCulture, out var place))
			{
				return;
			}
			
			PrizeList.Add(place);
		}
		
		/// <summary>
		/// A status whose season already matches is left alone. A status with a different season
		/// fails the assert, which logs it, and is then overwritten. A null new season clears the
		/// season of every status.
		/// </summary>
		private void OnParentSeasonChanged()
		{
			foreach (var entry in PlayerEntries)
			{
				var playerStatus = entry.PlayerStatus;

				if (playerStatus == null)
				{
					continue;
				}

				if (playerStatus.ParentSeason != null && ParentSeason != null &&
				    XLog.AssertEqual(playerStatus.ParentSeason, ParentSeason, "Invalid playerStatus.ParentSeason!"))
				{
					continue;
				}

				playerStatus.ParentSeason = ParentSeason;
			}
		}

		public int CompareTo(object? obj)
		{
			// Anything that is not a GameHistoryData, including null, compares as smaller, so this
			// game sorts after it.
			if (obj is not GameHistoryData other)
			{
				return 1;
			}

			return GameStarted.CompareTo(other.GameStarted);
		}
		
		/// <summary>
		/// Backing field for ParentSeason; it is kept outside the property store, so Clear does not
		/// reset it.
		/// </summary>
		private SeasonData? _parentSeason;
	}
}
