/*
 * Holds a snapshot of a player's finances at one moment, with money in cents and times in epoch
 * milliseconds, and derives new snapshots from it. Tick advances one step using rates and counts
 * from an EventGenerator. MergeBIntoA adds a change set onto a state field by field. Lerp blends
 * two snapshots for display between ticks. CopyInto is the shared first step of Tick and
 * MergeWith, so both can build on a separate object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class GameState {
    public long AtTime;
    public long? LastTick;
    public long BankBalance;
    public long DebtBalance;
    public double BankInterestRate;
    public double DebtInterestRate;
    public long Income;
    public long Expenses;
    public long InterestEarned;
    public long InterestPaid;
    public long TotalIncome;
    public long TotalSpending;
    public string[] Tags = new string[0];


    public GameState() {
        
    }

    /// <summary>
    /// Income and expenses default to zero; rates are fractions, for example 0.02 for 2%, which is
    /// why ToString shows them with the percent format.
    /// </summary>
    public GameState(long bank, double bankInterest, long debt, double debtInterest, long income=0, long expenses=0) {
        BankBalance = bank;
        BankInterestRate = bankInterest;
        DebtBalance = debt;
        DebtInterestRate = debtInterest;
        Income = income;
        Expenses = expenses;
    }

    /// <summary>
    /// Starting point for a change set: every numeric field is zero, but MergeBIntoA copies AtTime
    /// over the target's time, so callers need to set AtTime before merging.
    /// </summary>
    public static GameState FinancialDelta() {
        return new GameState() {
            BankInterestRate = 0, DebtInterestRate = 0
        };
    }

	void Start () {
        
	}
	
	void Update () {
		
	}

    /// <summary>
    /// Adds every numeric field of b onto a, rates included, so b acts as a change rather than a
    /// full state. AtTime is replaced and LastTick is left as it was. Tags become a set union,
    /// which drops duplicates and leaves the order unspecified; a null or empty b.Tags leaves a's
    /// array alone.
    /// </summary>
    public static GameState MergeBIntoA(GameState a, GameState b) {
        a.AtTime = b.AtTime; // Always use newer time
        a.BankBalance += b.BankBalance;
        a.BankInterestRate += b.BankInterestRate;
        a.DebtBalance += b.DebtBalance;
        a.DebtInterestRate += b.DebtInterestRate;
        a.Income += b.Income;
        a.Expenses += b.Expenses;
        a.TotalIncome += b.TotalIncome;
        a.TotalSpending += b.TotalSpending;
        a.InterestEarned += b.InterestEarned;
        a.InterestPaid += b.InterestPaid;
        if(b.Tags != null && b.Tags.Length > 0) {
            var newTags = new HashSet<string>(a.Tags);
            newTags.UnionWith(b.Tags);
            a.Tags = new string[newTags.Count];
            newTags.CopyTo(a.Tags);
        }
        return a;
    }

    public void UpdateWith(GameState other) {
        MergeBIntoA(this, other);
    }

    /// <summary>
    /// Merges into a copy so this state is unchanged; the copy still shares this state's Tags array
    /// unless other brings new tags.
    /// </summary>
    public GameState MergeWith(GameState other) {
        var me = new GameState();
        this.CopyInto(me);
        MergeBIntoA(me, other);
        return me;
    }

    /// <summary>
    /// Tags is assigned by reference, so both states share one array; MergeBIntoA swaps in a new
    /// array instead of editing the shared one.
    /// </summary>
    public GameState CopyInto(GameState into) {
        into.AtTime = this.AtTime;
        into.LastTick = this.LastTick;
        into.BankBalance = this.BankBalance;
        into.DebtBalance = this.DebtBalance;
        into.BankInterestRate = this.BankInterestRate;
        into.DebtInterestRate = this.DebtInterestRate;
        into.Income = this.Income;
        into.Expenses = this.Expenses;
        into.TotalIncome = this.TotalIncome;
        into.TotalSpending = this.TotalSpending;
        into.InterestEarned = this.InterestEarned;
        into.InterestPaid = this.InterestPaid;
        into.Tags = this.Tags;
        return into;
    }

    public GameState Tick(EventGenerator gen, GameState into=null) {
        if(into == null) {
            into = new GameState();
        }
        CopyInto(into);

        // Time moves on from the last tick when there is one, otherwise from AtTime, so a state
        // whose AtTime was set by Lerp or a merge still ticks on its own grid.
        into.AtTime = (into.LastTick ?? into.AtTime) + (long)gen.TickInterval.TotalMilliseconds;
        into.LastTick = into.AtTime;

        // Income and expenses are per cycle and spread over its ticks, truncated toward zero: 1000
        // over 30 ticks gives 33 per tick.
        var scaledIncome = (long)((double)this.Income / gen.TicksPerCycle);
        var scaledExpenses = (long)((double)this.Expenses / gen.TicksPerCycle);

        var bankInterestEarned = (long)(this.BankBalance * this.BankInterestRate * gen.InterestTickRatio);
        // Clamped so a negative balance or rate never produces negative interest.
        bankInterestEarned = Math.Max(bankInterestEarned, 0);
        
        // 50% of the debt balance accumulates interest
        // (this is because we only pay the min payment)
        var debtInterestEarned = (long)((double)this.DebtBalance * 0.50f * this.DebtInterestRate * gen.InterestTickRatio);
        debtInterestEarned = Math.Max(debtInterestEarned, 0L);

        // Built from this state's balance, while the running totals below add onto the totals just
        // copied into into.
        into.BankBalance = BankBalance + scaledIncome + bankInterestEarned - scaledExpenses;
        into.TotalIncome += scaledIncome;
        into.TotalSpending += scaledExpenses;
        into.InterestEarned += bankInterestEarned;

        // Debt interest grows the debt and is counted as interest paid; nothing in Tick lowers the
        // debt.
        into.DebtBalance += debtInterestEarned;
        into.InterestPaid += debtInterestEarned;
        return into;
    }

    // We use 1 here as 100%, thus 0.5 is 50% of the way from s1 to s2
    public static GameState Lerp(GameState s1, GameState s2, float alpha, GameState into=null) {
        // A wrong order is only logged; the blend still runs.
        if(s1.AtTime > s2.AtTime) {
            Debug.LogError("s1 > s2, invalid ordering");
        }
        // Equal times return s1 itself, not into, so callers must use the return value and must
        // not treat it as scratch space.
        if(s1.AtTime == s2.AtTime) {
            // It's the same state, no lerp needed
            return s1;
        }
        if(into == null) {
            into = new GameState();
        }
        // Times 1000 and 3000 at alpha 0.25 give 1500. Mathf.Lerp clamps alpha to 0..1 for the
        // fields below, but this time calculation does not.
        into.AtTime = s1.AtTime + (long)((double)(s2.AtTime - s1.AtTime) * alpha);
        into.BankBalance = (long)Mathf.Lerp(s1.BankBalance, s2.BankBalance, alpha);
        into.DebtBalance = (long)Mathf.Lerp(s1.DebtBalance, s2.DebtBalance, alpha);
        into.BankInterestRate = Mathf.Lerp((float)s1.BankInterestRate, (float)s2.BankInterestRate, alpha);
        into.DebtInterestRate = Mathf.Lerp((float)s1.DebtInterestRate, (float)s2.DebtInterestRate, alpha);
        into.Income = (long)Mathf.Lerp(s1.Income, s2.Income, alpha);
        into.Expenses = (long)Mathf.Lerp(s1.Expenses, s2.Expenses, alpha);
        into.TotalIncome = (long)Mathf.Lerp(s1.TotalIncome, s2.TotalIncome, alpha);
        into.TotalSpending = (long)Mathf.Lerp(s1.TotalSpending, s2.TotalSpending, alpha);
        into.InterestEarned = (long)Mathf.Lerp(s1.InterestEarned, s2.InterestEarned, alpha);
        into.InterestPaid = (long)Mathf.Lerp(s1.InterestPaid, s2.InterestPaid, alpha);
        // Tags are taken from s1 without blending, and LastTick keeps whatever into already held.
        into.Tags = s1.Tags;
        return into;
    }

    public override string ToString() {
        return string.Format(
            "{6} {7}\nBank {0:C} | Debt {1:C}\nBankInterest {2:P} | DebtInterest {3:P}\nIncome {4:C} | Expenses {5:C} | {8}",
            this.BankBalance / 100.0,
            this.DebtBalance / 100.0,
            this.BankInterestRate,
            this.DebtInterestRate,
            this.Income / 100.0,
            this.Expenses / 100.0,
            TimeHelpers.FromEpochMillis(AtTime).ToShortDateString(),
            TimeHelpers.FromEpochMillis(AtTime).ToLongTimeString(),
            String.Join(", ", Tags)
        );
    }

    /// <summary>
    /// Net worth in cents: savings minus debt.
    /// </summary>
    public long FinalBalance() {
        return BankBalance - DebtBalance;
    }

    /// <summary>
    /// Takes cents and puts the sign before the dollar symbol, so -12345 gives -$123.45.
    /// </summary>
    public static string FormatCurrency(long b) {
        if (b >= 0) {
            return string.Format("${0:#,##0.00}", b / 100.0);
        }
        return string.Format("-${0:#,##0.00}", -b / 100.0);
    }

    public string FinalBalanceFormatted() {
        return FormatCurrency(FinalBalance());
    }

    public static GameState FromJson(string json) {
        return JsonUtility.FromJson<GameState>(json);
    }
    public static string ToJson(GameState data) {
        return JsonUtility.ToJson(data);
    }
}
