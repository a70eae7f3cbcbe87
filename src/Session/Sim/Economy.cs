using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Util;
using Game.Services;
using Game.Util;
using UnityEngine;
using System.Linq;
using Game.Session.Sim;
using MideTra.Math;
using Game.Services.Settings;

namespace Game.Session.Sim
{
  /// <summary>
  /// Represents the "ledger" entries that add up to the money sum at a given point in time.
  /// A reason along with the amount of the transaction for each budget entry.
  /// </summary>
  public struct LedgerEntry
  {
    public Reason r;
    public int amt;
    public int id;
    public Reason reason { get { return r; } }
    public int amount { get { return amt; } }
    public int targetid { get { return id; } }
  }

  /// <summary>
  /// Contains 24 hours of comprehensive budget information, ie current money, and all money transactions that happened
  /// </summary>
  public class DailyLedger
  {
    /// <summary>
    /// Start is the balance when the day began; current adds every recorded change on top.
    /// </summary>
    public Money start = (Money)0;
    public Money current = (Money)0;
    public List<LedgerEntry> entries = new List<LedgerEntry>(1024);

    /// <summary>
    /// Anything not listed here, including refunds, counts as an expense in the revenue and expense
    /// sums.
    /// </summary>
    public static bool IsRevenue(Reason r)
    { return r == Reason.RentIncome || r == Reason.HotelRevenues || r == Reason.EventRevenues || r == Reason.OtherOneTimeRevenue; }

    /// <summary>
    /// Recurring means things like rent and property tax, as opposed to fire department visits which aren't scheduled "one time" as it were
    /// </summary>
    public static bool IsRecurringReason(Reason r)
    { return r == Reason.RentIncome || r == Reason.OtherOpx || r == Reason.Utilities || r == Reason.LoanPayments; }

    /// <summary>
    /// Amounts are signed: income positive, spending negative.
    /// </summary>
    public void RecordChange(int amount, Reason reason, int eid)
    {
      entries.Add(new LedgerEntry { amt = amount, r = reason, id = eid });
      current += amount;
    }

    public void Reset(Money start)
    {
      this.start = this.current = start;
      entries.Clear();
    }

    private Money Sum(IEnumerable<LedgerEntry> entries)
    {
      Money sum = (Money)0;
      foreach (var item in entries)
        sum += item.amt;
      return sum;
    }

    public Money SumEntries() { return Sum(entries); }
    public Money SumRecurring() { return Sum(entries.Where(item => IsRecurringReason(item.r))); }
    public Money SumOneTime() {return Sum(entries.Where(item => !IsRecurringReason(item.r)));}
    public Money SumByReason(Reason reason) {return Sum(entries.Where(item => item.r == reason));}
    public Money SumNegative() { return Sum(entries.Where(item => item.amt < 0)); }
    public Money SumPositive() { return Sum(entries.Where(item => item.amt > 0)); }
    public Money SumRevs() { return Sum(entries.Where(item => IsRevenue(item.r))); }
    public Money SumExps() { return Sum(entries.Where(item => !IsRevenue(item.r))); }
    public Money SumRecurRevs() { return Sum(entries.Where(item => IsRecurringReason(item.r) && IsRevenue(item.r))); }
    public Money SumRecurExps() { return Sum(entries.Where(item => IsRecurringReason(item.r) && !IsRevenue(item.r))); }
    public Money SumOtherRevs() { return Sum(entries.Where(item => !IsRecurringReason(item.r) && IsRevenue(item.r))); }
    public Money SumOtherExps() { return Sum(entries.Where(item => !IsRecurringReason(item.r) && !IsRevenue(item.r))); }
    /// <summary>
    /// Returns the larger of total income and total spending, both positive; for +300 and -500 it
    /// returns 500.
    /// </summary>
    public Money GetLargerSumAbsolute() { var p = SumPositive(); var n = SumNegative(); return -n > p ? -n : p; }

  }

  /// <summary>
  /// Stores a historical record of the game's budget "ledgers" with daily granularity
  /// </summary>
  public class BudgetHistory
  {
    /// <summary>
    /// Always ten ledgers, with index 0 today and index 9 the oldest.
    /// </summary>
    public readonly int HistorySize = 10; //record however many days on the player's budget they have
    public List<DailyLedger> dailies = new List<DailyLedger>();

    public BudgetHistory()
    {
      // Creates HistorySize ledgers up front; today and yesterday rely on at least two existing.
      dailies.Add(() => new DailyLedger(), HistorySize);
    }

    public DailyLedger today { get { return dailies[0]; } }
    /// <summary>
    ///  yesterday is so often referenced that it's worth special-casing it
    /// </summary>
    public DailyLedger yesterday { get { return dailies[1]; } }

    /// <summary>
    /// Use this on initial game load to scribble (fake) history that preceded game start
    /// </summary>
    public void ResetAllHistory(Money amount)
    {
      for (int i=0; i<dailies.Count;i++)
        dailies[i].Reset(amount);
    }

    /// <summary>
    /// Called when a new day ticks over. Re-use the oldest DailyLedger and make it now have the most recent daytime
    /// </summary>
    public void SwitchToNextDay()
    {
      // Recycles the oldest ledger as the new today, starting from yesterday's closing balance, so
      // no ledger is allocated per day.
      DailyLedger oldest = dailies.RemoveLast();
      oldest.Reset(today.current);
      dailies.Insert(0, oldest);
    }

    public void RecordChange(Money amount, Reason reason, int eid)
    {
      today.RecordChange((int)amount, reason, eid);
    }
  }
}
