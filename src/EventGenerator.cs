/// <summary>
/// Merges an up-front list of source events (the game's choice points) with evenly spaced ticks
/// between Start and End. Tick spacing is (End - Start) / (Cycles * TicksPerCycle) ms, computed in
/// whole milliseconds before conversion: a 60000 ms span with 10 cycles of 6 ticks gives 1000 ms
/// ticks, 6000 ms interest intervals and a ratio of 1/6. Next emits a tick when the next source
/// event lies strictly after the next tick time, or when none remain and that tick is not past End.
/// Otherwise it consumes the source event, and it returns null once both are exhausted. On restore,
/// the clocks resume from the saved state and source events earlier than the later clock are
/// counted as consumed. That count is then used as an index, so it lines up only if ChoicePoints is
/// ordered by time.
/// </summary>
public class EventGenerator
{
    public GameParams Game { get; private set; }
    public long StartTime;
    public long EndTime;

    private long LastTick;
    private long LastEvent;

    public EventGenerator(GameParams g, GameState restoreState = null)
    {
        Game = g;
        TicksPerCycle = g.TicksPerCycle;

        StartTime = g.Start;
        EndTime =  g.End;
        TickInterval = System.TimeSpan.FromMilliseconds((double)((EndTime - StartTime) / (g.Cycles * g.TicksPerCycle)));
        InterestInterval = System.TimeSpan.FromMilliseconds((double)((EndTime - StartTime) / (g.Cycles)));
        InterestTickRatio = TickInterval.TotalMilliseconds / InterestInterval.TotalMilliseconds;

        LastTick = StartTime;
        LastEvent = StartTime;
        SourceEvents = g.ChoicePoints;

        if (restoreState != null)
        {
            LastTick = LastEvent = restoreState.AtTime;
            if (restoreState.LastTick != null) LastTick = (long)restoreState.LastTick;

            foreach (ChoicePoint cp in g.ChoicePoints)
            {
                if (cp.ForTime < System.Math.Max(LastEvent, LastTick)) SourceEventsConsumed++;
            }
        }
    }

    public int GetRemainingEvents()
    {
        return SourceEvents.Length - SourceEventsConsumed;
    }

    public int GetRunEvents()
    {
        return SourceEventsConsumed;
    }

    public int GetTotalEvents()
    {
        return SourceEvents.Length;
    }

    public readonly int TicksPerCycle;

    public readonly System.TimeSpan TickInterval;
    public readonly System.TimeSpan InterestInterval;
    public readonly double InterestTickRatio;

    // these are generated up front
    private FinancialEvent[] SourceEvents;
    private int SourceEventsConsumed = 0;

    private FinancialEvent NextSourceEvent()
    {
        if (SourceEventsConsumed >= SourceEvents.Length) return null;
        return SourceEvents[SourceEventsConsumed];
    }

    private FinancialEvent ConsumeSourceEvent()
    {
        var f = NextSourceEvent();
        if (f != null)
        {
            LastEvent = f.ForTime;
            SourceEventsConsumed++;
        }
        return f;
    }

    public FinancialEvent Next()
    {
        var next = NextSourceEvent();

        long nextTime = LastTick + (long)TickInterval.TotalMilliseconds;

        // only put in a tick if...
        // there are no events yet remaining, OR
        // the next event is after our next tick
        if (
                (next != null && next.ForTime > nextTime) || (next == null && nextTime <= EndTime))
        {
            LastTick = nextTime;
            return new Tick() { ForTime = LastTick };
        }

        return ConsumeSourceEvent();
    }
    
    public long TimeOfNextChoicePoint()
    {
        var next = NextSourceEvent();
        if (next != null) return next.ForTime;
        return -1;
    }
    

}
