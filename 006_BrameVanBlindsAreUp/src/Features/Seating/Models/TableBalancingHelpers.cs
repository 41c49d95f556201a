using System.Collections.Generic;
using System.Linq;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Seating.Models;

public static class TableBalancingHelpers
{
	/// <summary>
	/// tempSeatStatusesToBalanceList - must be Seat list, not OccupiedSeat list
	/// If occupiedSeatStatusesForReplaySeating is not null, all the explicitly-specified seat statuses in that list are counted towards number of players at corresponding table
	/// </summary>
	public static bool GetPlayerAndFreeSeatCounts(
		IReadOnlyList<SeatStatus> tempSeatStatusesToBalanceList,
		IReadOnlyList<SeatStatus> occupiedSeatStatusesForReplaySeating,
		int tableNumOfSeatsWithTentativelyAssignedPlayers,
		ref int[] tempTablePlayerCounts,
		ref int[] tempTableFreeSeatCounts,
		ref int[] tempFreeSeats,
		out int lastTableNum)	// will be set to max table number
	{
		var seatStatusesToBalance_Count = tempSeatStatusesToBalanceList.Count;
		if (seatStatusesToBalance_Count == 0)
		{
			lastTableNum = 0;
			return false;
		}

		if (tempFreeSeats == null || tempFreeSeats.Length < seatStatusesToBalance_Count)
		{
			tempFreeSeats = new int[seatStatusesToBalance_Count];
		}
		else
		{
			for (var i = 0; i < tempFreeSeats.Length; i++)
			{
				tempFreeSeats[i] = 0;
			}
		}

		// Counts arrays are indexed directly by table number, so they are sized lastTableNum + 1
		// and slot 0 is unused.
		lastTableNum = tempSeatStatusesToBalanceList.Max(s => s.TableNum);

		if (tempTablePlayerCounts == null || tempTablePlayerCounts.Length <= lastTableNum)
		{
			tempTablePlayerCounts = new int[lastTableNum + 1];
			tempTableFreeSeatCounts = new int[lastTableNum + 1];
		}
		else
		{
			// Starts at 1 because table 0 is never counted; arrays are reused to avoid allocating
			// each time.
			for (var i = 1; i < tempTablePlayerCounts.Length; i++)
			{
				tempTablePlayerCounts[i] = 0;
				tempTableFreeSeatCounts[i] = 0;
			}
		}

		var freeSeatCount = 0;

		for (var i = 0; i < seatStatusesToBalance_Count; i++)
		{
			var seatStatus = tempSeatStatusesToBalanceList[i];
			var tableNum = seatStatus.TableNum;

			// WARNING: Need to only include tables where seating is enabled in tablePlayerCounts, even if the potential number of players at the (inactive) table would put it at min, because that will result in a "d rule" seat move trying to move players to the (inactive) table
			if (!XLog.Assert(tableNum > 0 && tableNum < tempTablePlayerCounts.Length && tableNum < tempTableFreeSeatCounts.Length, $"Invalid table number {tableNum}", nameof(GetPlayerAndFreeSeatCounts)))
			{
				continue;
			}
			// WARNING: Need to differentiate between no players at table -vs- inactive table, because no players has count of 0, but inactive table has count of -1

            if (seatStatus.TableNum == tableNumOfSeatsWithTentativelyAssignedPlayers || !seatStatus.Table.IsActive)
			{
				// -1 marks a table left out of balancing; a later seat at the same table may still
				// increment it, giving 0 or more.
				tempTablePlayerCounts[tableNum] = -1;
			}
			else if (occupiedSeatStatusesForReplaySeating != null && occupiedSeatStatusesForReplaySeating.Contains(seatStatus))
			{
				tempTablePlayerCounts[tableNum]++;
			}
			else if (seatStatus.IsTentativeSeat)
			{
				tempTablePlayerCounts[tableNum]++;
			}
			else if (seatStatus.IsOccupiedSeat)
			{
				// Non-players sit in seats without counting toward table size and are not free
				// seats either.
				if (seatStatus.SeatedPlayerStatus.IsInTournament)   // ignore non-players
				{
					tempTablePlayerCounts[tableNum]++;
				}
			}
			else if (!seatStatus.IsReservedSeat)
			{
				// Reserved empty seats are neither free nor counted, so they can't be picked as
				// move targets.
				tempFreeSeats[freeSeatCount++] = seatStatus.Seat.Id;
				tempTableFreeSeatCounts[tableNum]++;
			}
		}

		return true;
	}

	// NOTE: This function might be called multiple times for the same input, do not modify tablePlayerCounts
	/// <summary>
	/// Gets minMaxTablePlayerCounts.minTablePlayerCount and minMaxTablePlayerCounts.maxTablePlayerCount, excluding inactive tables (indicated by -1 entry in tablePlayerCounts).
	/// Returns false if no active tables found.
	/// </summary>
	public static bool GetMinMaxTablePlayerCounts(int tableCount, ref int[] tempTablePlayerCounts, out int minTablePlayerCount, out int maxTablePlayerCount)
	{
		minTablePlayerCount = -1;
		maxTablePlayerCount = -1;

		if (!XLog.Assert(tableCount > 0, $"tableCount ({tableCount}) > 0", nameof(GetMinMaxTablePlayerCounts)))
		{
			return false;
		}
		if (!XLog.AssertArgumentNotNull(tempTablePlayerCounts, nameof(tempTablePlayerCounts)))
		{
			return false;
		}
		if (!XLog.Assert(tempTablePlayerCounts.Length > tableCount, $"tempTablePlayerCounts.Length ({tempTablePlayerCounts.Length}) > tableCount ({tableCount})", nameof(GetMinMaxTablePlayerCounts)))
		{
			return false;
		}

		// Counts of -1 are skipped; if every table is -1, both results stay -1 even though the
		// method returns true.
		for (var tableNum = 1; tableNum <= tableCount; tableNum++)
		{
			var playerCount = tempTablePlayerCounts[tableNum];
			if (playerCount != -1)	// -1 means inactive table
			{
				if (minTablePlayerCount == -1)
				{
					minTablePlayerCount = playerCount;
					maxTablePlayerCount = playerCount;
				}
				else if (minTablePlayerCount > playerCount)
				{
					minTablePlayerCount = playerCount;
				}
				else if (maxTablePlayerCount < playerCount)
				{
					maxTablePlayerCount = playerCount;
				}
			}
		}

		return true;
	}
}
