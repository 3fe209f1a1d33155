/*
 * A serializable timed event where play pauses; DecisionId stays -1 until resolved.
 */
using System;

[Serializable]
public class ChoicePoint : FinancialEvent
{
    static public EventType Type = EventType.Choice;

    public int ChallengeId;
    public int ChallengeNumber, ChallengeCount;

    public int DecisionId = -1; // opt in chosen
}
