using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Elroro.Data;

// All saved info about an individual session.
// This includes the start, end, goal, and character.
[Serializable]
public class GameParams {
    [NonSerialized]
    public bool DontSave;
    public bool TutorialComplete;
    public int GoalId = -1;
    public int CharacterId = -1;

    /// <summary>
    /// The challenge id array below has Cycles entries and assumes Cycles is at least 3.
    /// </summary>
    public int Cycles = 10;
    public int TicksPerCycle = 30;

    // Start and End refer to when the game begins and finishes
    public long Start;
    public long ClockStart;
    public long End;

    // Outcome stuff is about the end of the game
    public string Outcome = String.Empty;
    public int OutcomeMood = -1;
    public bool GameComplete;

    // The plotted course for the player's future and what they chose to do about it.
    public ChoicePoint[] ChoicePoints = new ChoicePoint[0];

    // The initial state of the game.
    public GameState CurrentState = new GameState() {
        BankBalance = 10000,
        DebtBalance = 1000,
        BankInterestRate = 0.02f, // 2% interest = low
        DebtInterestRate = 0.1925f, // 19.25% interest = high
        Income = 1000,
        Expenses = 400
    };

    /// <summary>
    /// Calls the virtual GetEventInterval from the base constructor, so a subclass override with
    /// its own interval applies here.
    /// </summary>
    public GameParams(GameData data) {
        // Pick start time and clock start
        ClockStart = TimeHelpers.EpochMilliseconds(DateTime.Now);
        // Start is 2 intervals before now and End 8 after, a 10-interval span that matches the
        // default Cycles of 10.
        Start = ClockStart - (long)TimeHelpers.Multiply(GetEventInterval(), 2).TotalMilliseconds;
        End = ClockStart + (long)TimeHelpers.Multiply(GetEventInterval(), 8).TotalMilliseconds;
        
        // Pick challenges
        List<ChoicePoint> points = new List<ChoicePoint>();
        
        int[] ids = new int[Cycles];

        // First 3 are the safe ones
        ids[0] = 1;
        ids[1] = 2;
        ids[2] = 3;

        // Rerolls until it finds an unused id, so data.challenges needs at least Cycles minus 3
        // ids outside 1, 2 and 3 or the loop never ends. Empty slots hold 0 while filling, so an
        // id of 0 is also treated as used.
        for(int ix = 3; ix < Cycles;) {
            int selection = UnityEngine.Random.Range(0, data.challenges.Length);
            int challengeId = data.challenges[selection].id;
            if(!ids.Contains(challengeId)) {
                ids[ix] = challengeId;
                ix++;
            }
        }

        long at = Start;
        // One point per interval from Start up to but not including End, 10 points by default.
        // This indexes ids, so the span must not exceed Cycles intervals.
        for(int ix = 0; at < End; ix++) {
            points.Add(new ChoicePoint() {
                ChallengeId = ids[ix],
                DecisionId = -1,
                ForTime = at,
                ChallengeNumber = ix+1,
                ChallengeCount = ids.Length
            });
            at += (long)GetEventInterval().TotalMilliseconds;
        }

        ChoicePoints = points.ToArray();
        
        if(data.initialState != null) {
            data.initialState.CopyInto(CurrentState);
        }
        // The initial state is dated to Start, two intervals in the past, so the first points are
        // already due.
        CurrentState.AtTime = Start;
    }

    public virtual TimeSpan GetEventInterval() {
        return TimeSpan.FromDays(1);
    }

    public static GameParams FromJson(string json) {
        return JsonUtility.FromJson<GameParams>(json);
    }

    public static string ToJson(GameParams data) {
        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Counts answered points in order and stops at the first unanswered one, so answers after a
    /// gap are not counted.
    /// </summary>
    public int ChallengesComplete() {
        int ttl = 0;
        foreach(var point in ChoicePoints) {
            if(point.DecisionId > 0) {
                ttl++;
            } else {
                break;
            }
        }
        return ttl;
    }
    public bool SetupPhaseComplete() {
        // True from the third answered challenge on.
        return ChallengesComplete() >= 3;
    }
}

class FastGamesAGoodGame : GameParams {
    public FastGamesAGoodGame(GameData data) : base(data) {}

    public override TimeSpan GetEventInterval() {
        return TimeSpan.FromSeconds(15);
    }
}

class RealTimeGame : GameParams {
    public RealTimeGame(GameData data) : base(data) {}

    public override TimeSpan GetEventInterval() {
        return TimeSpan.FromDays(1);
    }
}

class FastSimulationGame : GameParams {
    public FastSimulationGame(GameData data) : base(data) {}

    // Nearly instant
    public override TimeSpan GetEventInterval() {
        return TimeSpan.FromMilliseconds(30);
    }
}

class TwoMinuteGame : GameParams {
    public TwoMinuteGame(GameData data) : base(data) { }

    public override TimeSpan GetEventInterval() {
        // 2 minutes per event
        return TimeSpan.FromSeconds(2 * 60);
    }
}

class LegalSignoffGame : GameParams {
    public LegalSignoffGame(GameData data) : base(data) {
        // Use ALL available choice points.
        var points = new List<ChoicePoint>();
        // Points start at ClockStart, not Start, and replace the ones picked by the base
        // constructor.
        var at = ClockStart;

        foreach(var challenge in data.challenges) {
            points.Add(new ChoicePoint() {
                ChallengeId = challenge.id,
                DecisionId = -1,
                ForTime = at,
                ChallengeNumber = points.Count + 1,
                ChallengeCount = data.challenges.Length
            });
            at += (long)GetEventInterval().TotalMilliseconds;
        }
        ChoicePoints = points.ToArray();
    }

    public override TimeSpan GetEventInterval() {
        // Nearly instant
        return TimeSpan.FromSeconds(1);
    }
}
