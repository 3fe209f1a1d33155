/// <summary>
/// Timed events keyed by ForTime, which the processor compares with epoch milliseconds.
/// </summary>
public class FinancialEvent
{
    public long ForTime;

    static public EventType Type;
}

public class Tick : FinancialEvent
{
    static public EventType Type = EventType.Tick;
}
