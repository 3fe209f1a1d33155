/*
 * Tests the game's money and timing rules through its own classes: ticking, merging and blending
 * states, event order, pausing for and resolving choices, choice points per game type, picking
 * outcomes, data lookup, currency text, both loaders and reaction sounds. Every test builds its
 * game from the one inline JSON, so the counts asserted below come from it: twelve challenges, ten
 * choice points, four outcome thresholds and a starting balance of 777. Internal game types are
 * created and called through reflection on the game assembly. Loader tests clear their listeners
 * when done, and scene objects are deactivated and then destroyed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Elroro.Data;
using Xunit;

// The rules the jobs rest on, through the game's own classes.
public class RuleTests {
    /// <summary>
    /// Single-quoted JSON. Choice id 1 appears twice ('a' first, 'dup' last) to test duplicate
    /// handling. Status update id 0 is listed to show that 0 still finds nothing. Goal 1's outcome
    /// balances are deliberately out of order (500, 100, 0, 50), so the order in which outcomes are
    /// checked matters.
    /// </summary>
    static readonly string Json = "{'initialState':{'BankBalance':777},"
        + "'choices':[{'id':1,'answer':'a'},{'id':2,'answer':'b'},{'id':1,'answer':'dup'}],"
        + "'challenges':[" + string.Join(",", Enumerable.Range(1, 12).Select(i => "{'id':" + i + "}")) + "],"
        + "'statusUpdates':[{'id':1,'propId':7},{'id':0}],"
        + "'goals':[{'id':1,'outcomes':[{'balance':500,'result':'A {$balance}','mood':3},{'balance':100,'result':'B','mood':2},"
        + "{'balance':0,'result':'C {$balance}','mood':1},{'balance':50,'result':'D','mood':0}]},"
        + "{'id':2,'outcomes':[{'balance':100,'result':'E','mood':4}]}]}";

    /// <summary>
    /// Parses a fresh copy on each call, so a test can change its data without affecting other
    /// tests.
    /// </summary>
    static GameData Data() {
        return GameData.CreateFromJson(Json);
    }

    // Times in milliseconds from 0; the choice points hold challenge 1.
    static GameParams Params(long end, int cycles, int ticks, params long[] points) {
        // Uses plain millisecond times rather than clock times, so asserted event times read
        // directly. With end 1000, 2 cycles and 5 ticks per cycle, ticks fall every 100 ms.
        return new GameParams(Data()) {
            Start = 0, End = end, Cycles = cycles, TicksPerCycle = ticks,
            ChoicePoints = points.Select(t => new ChoicePoint { ForTime = t, ChallengeId = 1 }).ToArray()
        };
    }

    // The game types other than the base class are internal to the game assembly.
    static GameParams NewGame(string type, GameData d) {
        // Looks up the type by its plain name in the assembly that defines GameParams and calls
        // its constructor that takes GameData; an unknown name makes GetType return null.
        return (GameParams)Activator.CreateInstance(typeof(GameParams).Assembly.GetType(type), d);
    }

    /// <summary>
    /// Pulls events until Next returns null and writes each as T or C plus its time, so a whole
    /// event sequence can be compared as one string such as "T100 C250".
    /// </summary>
    static string Drain(EventGenerator gen) {
        var seen = new List<string>();
        for (var e = gen.Next(); e != null; e = gen.Next()) {
            seen.Add((e is Tick ? "T" : "C") + e.ForTime);
        }
        return string.Join(" ", seen);
    }

    [Fact]
    public void TickSplitsFlowsAndClampsInterest() {
        // 800 ms split into 2 cycles of 4 ticks gives eight 100 ms ticks.
        var gen = new EventGenerator(Params(800, 2, 4)); // 100 ms ticks, a quarter of an interest period each
        // The asserted figures add up as 10000 + 250 income - 124 spending + 312 interest = 10438
        // for the bank, and 8000 + 250 interest = 8250 for the debt.
        var s = new GameState(10000, 0.125, 8000, 0.25, 1003, 499).Tick(gen);
        Assert.Equal((100L, 100L, 10438L, 8250L), (s.AtTime, s.LastTick.Value, s.BankBalance, s.DebtBalance));
        Assert.Equal((250L, 124L, 312L, 250L), (s.TotalIncome, s.TotalSpending, s.InterestEarned, s.InterestPaid));
        // The state returned by the first Tick can itself be ticked, and the next tick lands 100
        // ms later.
        Assert.Equal(200, s.Tick(gen).AtTime);

        // Negative balances earn and owe nothing: the bank only moves by income minus spending
        // (-10000 + 250 - 124 = -9874), and the debt stays at -8000.
        var neg = new GameState(-10000, 0.125, -8000, 0.25, 1003, 499).Tick(gen);
        Assert.Equal((-9874L, 0L, -8000L, 0L), (neg.BankBalance, neg.InterestEarned, neg.DebtBalance, neg.InterestPaid));
    }

    [Fact]
    public void MergeAddsEveryFieldAndUnionsTags() {
        var a = new GameState { AtTime = 1, LastTick = 5, BankBalance = 1, DebtBalance = 2, BankInterestRate = 0.5, DebtInterestRate = 0.25,
            Income = 3, Expenses = 4, TotalIncome = 5, TotalSpending = 6, InterestEarned = 7, InterestPaid = 8, Tags = new[] { "x", "y" } };
        var b = new GameState { AtTime = 9, LastTick = 99, BankBalance = 10, DebtBalance = 20, BankInterestRate = 0.25, DebtInterestRate = 0.5,
            Income = 30, Expenses = 40, TotalIncome = 50, TotalSpending = 60, InterestEarned = 70, InterestPaid = 80, Tags = new[] { "y", "z" } };
        // Merging changes a in place and returns it. AtTime takes b's value (9), while LastTick
        // keeps a's (5).
        Assert.Same(a, GameState.MergeBIntoA(a, b));
        // The rates are summed like the money fields: 0.5 + 0.25 = 0.75.
        Assert.Equal((9L, 5L, 11L, 22L, 0.75, 0.75), (a.AtTime, a.LastTick.Value, a.BankBalance, a.DebtBalance, a.BankInterestRate, a.DebtInterestRate));
        Assert.Equal((33L, 44L, 55L, 66L, 77L, 88L), (a.Income, a.Expenses, a.TotalIncome, a.TotalSpending, a.InterestEarned, a.InterestPaid));
        Assert.Equal(new[] { "x", "y", "z" }, a.Tags.OrderBy(t => t));

        // A state with no tags must not replace a's tag array, so the same array instance has to
        // survive the merge.
        var tags = a.Tags;
        GameState.MergeBIntoA(a, new GameState());
        Assert.Same(tags, a.Tags);
    }

    [Fact]
    public void LerpBlendsClampsAndShortCuts() {
        var s1 = new GameState { AtTime = 1000, BankBalance = 100, Tags = new[] { "a" } };
        var s2 = new GameState { AtTime = 3000, BankBalance = 500, DebtBalance = 800, Tags = new[] { "b" } };
        var into = new GameState();
        Assert.Same(into, GameState.Lerp(s1, s2, 0.25f, into));
        // At t = 0.25 between 1000 and 3000 the time is 1500. The bank goes from 100 to 500,
        // giving 200, and the debt from 0 to 800, also giving 200.
        Assert.Equal((1500L, 200L, 200L), (into.AtTime, into.BankBalance, into.DebtBalance));
        // Tags are not blended; the result shares s1's array.
        Assert.Same(s1.Tags, into.Tags);
        // t is clamped to 0..1, so 2 gives s2's balance and -1 gives s1's.
        Assert.Equal(500, GameState.Lerp(s1, s2, 2f).BankBalance);
        Assert.Equal(100, GameState.Lerp(s1, s2, -1f).BankBalance);
        // When both states have the same time there is nothing to blend, and s1 itself comes back.
        Assert.Same(s1, GameState.Lerp(s1, new GameState { AtTime = 1000, BankBalance = 9 }, 0.5f));
    }

    [Fact]
    public void GeneratorOrdersEventsAndSkipsConsumedOnRestore() {
        var g = Params(1000, 2, 5, 250, 500, 750);
        // Ten ticks every 100 ms plus choices at 250, 500 and 750. At 500 the choice comes before
        // the tick that has the same time.
        Assert.Equal("T100 T200 C250 T300 T400 C500 T500 T600 T700 C750 T800 T900 T1000", Drain(new EventGenerator(g)));

        // Restoring at AtTime 500 counts one event already run and restarts at the choice for that
        // time.
        var restored = new EventGenerator(g, new GameState { AtTime = 500 });
        Assert.Equal(1, restored.GetRunEvents());
        Assert.Equal("C500 T600 T700 C750 T800 T900 T1000", Drain(restored));
        // A LastTick of 600 moves the resume point past both the choice at 500 and the tick at
        // 600.
        Assert.Equal("T700 C750 T800 T900 T1000", Drain(new EventGenerator(g, new GameState { AtTime = 500, LastTick = 600 })));
    }

    [Fact]
    public void ProcessorPausesAtDueChoiceAndAppliesItOnce() {
        var g = Params(1000, 2, 5, 250, 600);
        g.CurrentState = new GameState { BankBalance = 1000 };
        var type = typeof(GameState).Assembly.GetType("EventProcessor"); // internal to the game assembly
        // The processor gets the generator and the state that holds the current balance; choices
        // at 250 and 600 interrupt the ten 100 ms ticks.
        var proc = Activator.CreateInstance(type, new EventGenerator(g), g.CurrentState);
        PausedForInteraction paused = null;
        var updates = new List<(long, long)>();
        // Both signals are public fields holding delegates, so the test sets them directly to
        // record pauses and each update's time and bank balance.
        type.GetField("InteractionSignal").SetValue(proc, new EventHandler<SignalChoiceArgs>((o, a) => paused = a.Data));
        type.GetField("UpdateSignal").SetValue(proc, new EventHandler<SignalUpdateArgs>((o, a) => updates.Add((a.NextState.AtTime, a.NextState.BankBalance))));
        Func<long, StepResult> run = ms => (StepResult)type.GetMethod("RunToTime").Invoke(proc, new object[] { TimeHelpers.FromEpochMillis(ms) });

        // Running to 400 stops at the unresolved choice at 250, after the updates for the ticks at
        // 100 and 200.
        Assert.Equal(StepResult.Pending, run(400));
        Assert.Equal(250, paused.Event.ForTime);
        Assert.Same(paused, type.GetMethod("GetPendingInteraction").Invoke(proc, null));
        // While the choice is unresolved, asking for a later time stays Pending and adds no
        // updates.
        Assert.Equal(StepResult.Pending, run(900));
        Assert.Equal(2, updates.Count);

        var args = new ResolveChoiceArgs(7, new ChoiceData { financialDelta = new GameState { BankBalance = 500 } });
        // Resolving adds the choice's delta at the choice's own time: 1000 + 500 = 1500 at 250. It
        // also records the decision id on the event.
        paused.ResolveWithChoice(args);
        Assert.Equal((250L, 1500L), updates[2]);
        Assert.Equal(7, paused.Event.DecisionId);
        // A second resolve of the same pause sends no further update.
        paused.ResolveWithChoice(args);
        Assert.Equal(3, updates.Count);

        var first = paused;
        // Running to 590 processes ticks up to 500 and returns UpToDate; the choice at 600 is
        // later than the target, so it raises no pause.
        Assert.Equal(StepResult.UpToDate, run(590)); // the point at 600 is queued, not raised
        Assert.Same(first, paused);
        Assert.Equal((500L, 1500L), updates.Last());

        Assert.Equal(StepResult.Pending, run(2000));
        Assert.Equal(600, paused.Event.ForTime);
        // An empty resolve adds nothing to the balance, and the run then finishes at 1000 with the
        // bank still at 1500 and reports Empty.
        paused.ResolveWithChoice(new ResolveChoiceArgs());
        Assert.Equal(StepResult.Empty, run(2000));
        Assert.Equal((1000L, 1500L), updates.Last());
    }

    [Fact]
    public void GamePointsFollowTheGameType() {
        var d = Data();
        var g = NewGame("TwoMinuteGame", d);
        // 120000 ms is two minutes, the spacing between this game type's choice points.
        const long step = 120000;
        // The game starts two steps before ClockStart and ends eight steps after it, leaving room
        // for ten points starting at Start.
        Assert.Equal((g.ClockStart - 2 * step, g.ClockStart + 8 * step), (g.Start, g.End));
        Assert.Equal(Enumerable.Range(0, 10).Select(i => g.Start + i * step), g.ChoicePoints.Select(p => p.ForTime));
        Assert.Equal(Enumerable.Range(1, 10), g.ChoicePoints.Select(p => p.ChallengeNumber));
        // The first three challenges follow the data order. The rest are only checked to be ten
        // different ids.
        Assert.Equal(new[] { 1, 2, 3 }, g.ChoicePoints.Take(3).Select(p => p.ChallengeId));
        Assert.Equal(10, g.ChoicePoints.Select(p => p.ChallengeId).Distinct().Count());
        Assert.All(g.ChoicePoints, p => Assert.Equal((10, -1), (p.ChallengeCount, p.DecisionId)));
        // The starting state takes its time from Start and its bank balance of 777 from the JSON's
        // initialState.
        Assert.Equal((g.Start, 777L), (g.CurrentState.AtTime, g.CurrentState.BankBalance));

        var legal = NewGame("LegalSignoffGame", d);
        // The legal sign-off game places all twelve challenges one second apart from ClockStart,
        // in id order.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => legal.ClockStart + i * 1000L), legal.ChoicePoints.Select(p => p.ForTime));
        Assert.Equal(Enumerable.Range(1, 12), legal.ChoicePoints.Select(p => p.ChallengeId));
        Assert.All(legal.ChoicePoints, p => Assert.Equal(12, p.ChallengeCount));
    }

    [Fact]
    public void ChallengesCompleteStopsAtFirstUnanswered() {
        var g = Params(1000, 2, 5, 100, 200, 300, 400, 500);
        var p = g.ChoicePoints;
        // Point 2 is left unanswered, so the count stops there, at 2.
        p[0].DecisionId = 5; p[1].DecisionId = 6; p[3].DecisionId = 7;
        Assert.Equal((2, false), (g.ChallengesComplete(), g.SetupPhaseComplete()));
        p[2].DecisionId = 8;
        Assert.Equal((4, true), (g.ChallengesComplete(), g.SetupPhaseComplete())); // still past the setup phase
        // A DecisionId of 0 counts as unanswered, so the count now stops at point 3.
        p[3].DecisionId = 0;
        Assert.Equal((3, true), (g.ChallengesComplete(), g.SetupPhaseComplete()));
    }

    [Fact]
    public void OutcomeIsFirstInOrderAboveItsBalance() {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        var d = Data();
        var g = new GameParams(d) { GoalId = 1 };
        var go = new GameObject("runner");
        var runner = go.AddComponent<StateRunner>();
        runner.Initialize(g, d);
        var finished = 0;
        runner.GameFinished += (o, a) => finished++;
        // Each call judges the net balance, bank minus debt, and reads back the chosen outcome
        // text and mood.
        Func<long, long, string> outcome = (bank, debt) => {
            runner.CalculateOutcome(g, d, new GameState { BankBalance = bank, DebtBalance = debt });
            return g.Outcome + "|" + g.OutcomeMood;
        };

        // 123556 - 100 = 123456 cents, which is above 500, so outcome A is chosen and {$balance}
        // becomes $1,234.56.
        Assert.Equal("A $1,234.56|3", outcome(123556, 100));
        Assert.True(g.GameComplete);
        Assert.Equal("B|2", outcome(101, 0));
        // The outcome with balance 0 accepts any net balance, as -500 also shows, so D's threshold
        // of 50 is never reached.
        Assert.Equal("C $1.00|1", outcome(300, 200)); // equal to B's balance; the catch-all comes before D
        Assert.Equal("C -$5.00|1", outcome(0, 500));
        g.GoalId = 2;
        // When no outcome matches, or the goal does not exist, the previous outcome is left in
        // place. Only the four goal-1 calls raise GameFinished.
        Assert.Equal("C -$5.00|1", outcome(50, 0)); // nothing matches
        g.GoalId = 9;
        Assert.Equal("C -$5.00|1", outcome(50000, 0)); // no such goal
        Assert.Equal(4, finished);
        go.SetActive(false); // out of the way of later tests
        UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void GameDataMapsById() {
        var d = Data();
        Assert.Equal("a", d.GetChoiceById(1).answer); // a duplicate id keeps the first
        Assert.Equal(new[] { "a", null, "b" }, d.GetChoiceById(new[] { 1, 99, 2 }).Select(c => c?.answer));
        Assert.Null(d.GetChoiceById(99));
        Assert.Null(d.GetChallengeById(99));
        Assert.Null(d.GetGoalById(99));
        Assert.Equal(7, d.GetStatusUpdateById(1).propId);
        Assert.Null(d.GetStatusUpdateById(0)); // listed, but 0 means none
        Assert.Null(d.GetStatusUpdateById(-1));
        Assert.Null(d.GetStatusUpdateById(5));
    }

    [Fact]
    public void FormatCurrencySignAndSeparators() {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        Assert.Equal(new[] { "$0.00", "$0.05", "$1,234,567.89", "-$12.34", "-$0.01" },
            new long[] { 0, 5, 123456789, -1234, -1 }.Select(GameState.FormatCurrency));
    }

    [Fact]
    public void DataLoaderReportsErrorsAndCaches() {
        // streamingAssetsPath lies under AppContext.BaseDirectory, which this setting moves.
        const string key = "APP_CONTEXT_BASE_DIRECTORY";
        // The old base directory is saved so the finally block can put it back for other tests.
        var baseDir = AppContext.GetData(key);
        var dir = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "StreamingAssets", "gamedata.json");
        var errors = 0;
        GameData got = null;
        GameDataLoader.ClearListeners();
        GameDataLoader.OnGameDataError += () => errors++;
        GameDataLoader.OnGameDataFetched += x => got = x;
        try {
            AppContext.SetData(key, dir);
            GameDataLoader.RemoveCache();
            // The first fetch finds no file at all. Together with the two bad files this gives
            // three errors and no data.
            GameDataLoader.FetchGameData();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            foreach (var text in new[] { "{broken", "{'version':1}" }) { // not JSON; JSON without the arrays
                File.WriteAllText(file, text);
                GameDataLoader.FetchGameData();
            }
            Assert.Equal((3, null), (errors, got));

            File.WriteAllText(file, Json);
            GameDataLoader.FetchGameData();
            var first = got;
            Assert.Equal("a", first.GetChoiceById(1).answer);
            File.Delete(file);
            // With the file deleted, the cached data is returned again as the same instance.
            GameDataLoader.FetchGameData();
            Assert.Same(first, got);
            GameDataLoader.RemoveCache();
            // Once the cache is cleared, the missing file becomes an error again.
            GameDataLoader.FetchGameData();
            Assert.Equal(4, errors);
        } finally {
            AppContext.SetData(key, baseDir);
            GameDataLoader.RemoveCache();
            GameDataLoader.ClearListeners();
        }
    }

    [Fact]
    public void ParamsLoaderNewGamesSavesAndErrors() {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = dir;
        GameParams got = null;
        string error = null;
        GameParamsLoader.ClearListeners();
        GameParamsLoader.OnGameParamsLoaded += p => got = p;
        GameParamsLoader.OnGameParamsError += e => error = e;
        var d = Data();
        GameParamsLoader.FetchGameParams(d);
        // With nothing saved, the loader's default is the real-time game.
        Assert.Equal("RealTimeGame", got.GetType().Name);

        var seen = new List<string>();
        // Each switch moves on to the next type in a cycle of four that comes back to RealTime.
        foreach (var type in new[] { GameType.TwoMinuteCycle, GameType.Fast, GameType.LegalSignoff, GameType.RealTime }) {
            Assert.Equal(type, GameParamsLoader.SwitchToNextGameType());
            Application.persistentDataPath = dir; // PlayerPrefs read again from the file
            GameParamsLoader.FetchGameParams(d);
            seen.Add(got.GetType().Name);
        }
        Assert.Equal(new[] { "TwoMinuteGame", "FastGamesAGoodGame", "LegalSignoffGame", "RealTimeGame" }, seen);

        var game = new GameParams(d) { GoalId = 2 };
        // Saving and reloading gives a new instance with the same goal and ClockStart, and with
        // ten choice points.
        GameParamsLoader.SaveGameParams(game);
        Application.persistentDataPath = dir;
        GameParamsLoader.FetchGameParams(d);
        Assert.NotSame(game, got);
        Assert.Equal((2, game.ClockStart, 10), (got.GoalId, got.ClockStart, got.ChoicePoints.Length));
        // After the save is cleared, a fetch builds a new game, and its goal is -1.
        GameParamsLoader.ClearSavedGame();
        GameParamsLoader.FetchGameParams(d);
        Assert.Equal(-1, got.GoalId);

        // A saved game that cannot be parsed yields no params and raises the error message.
        PlayerPrefs.SetString("SavedGame", "{broken");
        got = null;
        GameParamsLoader.FetchGameParams(d);
        Assert.Equal((null, "Saved game could not be read"), (got, error));
        GameParamsLoader.ClearListeners();
    }

    [Fact]
    public void PlaySoundTakesIdAndVariant() {
        var go = new GameObject("sounds");
        var sounds = go.AddComponent<ReactionSounds>();
        var source = go.GetComponent<AudioSource>();
        // The id 999 is not a defined enum value, but it is still listed with a clip list.
        sounds.animationIds = new[] { ReactionAnimationId.SadPhone, ReactionAnimationId.KeepyUppy, (ReactionAnimationId)999 };
        var one = new ReactionSounds.AudioList { audio = new[] { new AudioClip() } };
        sounds.audioClips = new[] {
            one,
            new ReactionSounds.AudioList { audio = new[] { new AudioClip(), new AudioClip() } },
            one
        };
        // No colon, extra part, not numbers, undefined id (though listed), unlisted id, variant out of range.
        foreach (var id in new[] { "13", "13:0:0", "x:0", "13:y", "999:0", "10:0", "13:1", "13:-1" }) {
            sounds.PlaySound(id);
            Assert.False(source.isPlaying, id);
        }
        // Only the second clip list has two clips, so variant 1 exists only for its id.
        sounds.PlaySound("7:1");
        Assert.True(source.isPlaying);
        go.SetActive(false); // out of the way of later tests
        UnityEngine.Object.Destroy(go);
    }
}
