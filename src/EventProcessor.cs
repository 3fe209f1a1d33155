/*
 * Advances a game simulation toward a given time by pulling events from an EventGenerator one at a
 * time. Each tick produces a new GameState and raises UpdateSignal with the previous and next
 * states. Each due choice point raises InteractionSignal with a PausedForInteraction and blocks
 * stepping until its OnResolved callback runs OnChoiceResolved. QueuedEvent holds a pulled event
 * that is not yet due, PendingEvent holds an unresolved choice, and LastEvent holds the latest
 * pulled event. Both signals are invoked without a null check, so handlers must be attached before
 * the first step.
 */
using System;

// Controller needs to know if there are more events, and can
// buffer up event data so it doesn't have to re-process at each state

public class SignalChoiceArgs : EventArgs
{
    public PausedForInteraction Data;
}

public class SignalUpdateArgs : EventArgs
{
    public GameState PreviousState;
    public GameState NextState;
}

class EventProcessor
{
    /// <summary>
    /// Its time marks how far generation has run, including a pulled choice that is still queued.
    /// </summary>
    private FinancialEvent LastEvent;
    private FinancialEvent QueuedEvent;
    private FinancialEvent PendingEvent;

    private PausedForInteraction PendingInteraction;

    private EventGenerator Gen;

    public EventHandler<SignalChoiceArgs> InteractionSignal;
    public EventHandler<SignalUpdateArgs> UpdateSignal;

    private GameState CurrentState;
    /// <summary>
    /// Two GameState references swap roles at each transition, and the object displaced from
    /// PreviousState is handed to the computation of the new CurrentState.
    /// </summary>
    private GameState PreviousState = new GameState();

    public EventProcessor(EventGenerator e, GameState initial)
    {
        Gen = e;
        CurrentState = initial;
        initial.CopyInto(PreviousState);

        // Stays -1 until a call to StepToTime takes the up-to-date path.
        TimeToNextChoice = -1;
    }

    public long TimeToNextChoice { get; private set; }

    public PausedForInteraction GetPendingInteraction()
    {
        return PendingInteraction;
    }

    public StepResult StepToTime(DateTime t)
    {
        // cleanup for an realtime skip case
        if (LastEvent != null && LastEvent.ForTime >= t.EpochMilliseconds())
        {
            // using linq is too slow..
            long? nextTime = null;
            if (QueuedEvent != null) nextTime = QueuedEvent.ForTime;
            if (nextTime == null && PendingEvent != null) nextTime = PendingEvent.ForTime;
            if (nextTime == null) nextTime = Gen.TimeOfNextChoicePoint();
            // TimeOfNextChoicePoint returns -1 when no source event remains, in which case the
            // game's end time is used instead.
            if (nextTime == -1 && nextTime != null) nextTime = Gen.EndTime;
            // Example: next event at 5000 and t at 3200 gives 1800; a time already past t clamps
            // to 0.
            TimeToNextChoice = System.Math.Max(0, (long)nextTime - t.EpochMilliseconds());

            return StepResult.UpToDate;
        }

        // An unresolved choice blocks all stepping until OnChoiceResolved clears it.
        if (PendingEvent != null)
        {
            return StepResult.Pending;
        }

        if (QueuedEvent == null)
        {
            var nextGeneratedEvent = Gen.Next();
            if (nextGeneratedEvent == null)
            {
                // Empty is returned only when no source events are left and the next tick would
                // pass EndTime.
                return StepResult.Empty;
            }

            LastEvent = nextGeneratedEvent;
            QueuedEvent = nextGeneratedEvent;
        }

        var qChoice = QueuedEvent as ChoicePoint;
        var qTick = QueuedEvent as Tick;

        if (qChoice != null)
        {
            // A choice still in the future stays queued and is picked up by a later call once t
            // reaches it.
            if (qChoice.ForTime >= t.EpochMilliseconds()) return StepResult.UpToDate;

            QueuedEvent = null;

            var cs = new PausedForInteraction(qChoice);
            // Pending state and the subscription are set before signalling, so a handler that
            // resolves at once finds them in place; Pending is still returned in that case.
            PendingEvent = qChoice;
            PendingInteraction = cs;
            cs.OnResolved += this.OnChoiceResolved;
            InteractionSignal(this, new SignalChoiceArgs() { Data = cs });

            return StepResult.Pending;
        }
        else if (qTick != null)
        {
            // A tick is applied as soon as it is pulled, even if its time is beyond t; the check
            // below then reports UpToDate.
            QueuedEvent = null;
            var prev = PreviousState;
            PreviousState = CurrentState;
            CurrentState = CurrentState.Tick(Gen, prev);

            SendUpdate();
        }

        // have we stepped up to date yet
        if (LastEvent.ForTime >= t.EpochMilliseconds()) // just in case
        {
            return StepResult.UpToDate;
        }

        // otherwise we've just done another step

        return StepResult.Continue;
    }

    private void SendUpdate()
    {
        UpdateSignal(this, new SignalUpdateArgs() { PreviousState = PreviousState, NextState = CurrentState });
    }


    /// <summary>
    /// Each Continue means exactly one tick was applied, and the loop stops on UpToDate, Pending or
    /// Empty.
    /// </summary>
    public StepResult RunToTime(DateTime t)
    {
        for (; ;)
        {
            var step = StepToTime(t);
            if (step == StepResult.Continue)
            {
                continue;
            }
            else
            {
                return step;
            }
        }
    }

    public void OnChoiceResolved(object send, EventArgs e)
    {

        bool applyDelta = false;

        // Detaching means a second resolve of the same interaction does not re-enter here.
        PendingInteraction.OnResolved = null;

        var resolved = e as ResolveChoiceArgs;
        if (resolved != null)
        {
            // The decision is recorded even when the choice carries no financial change.
            PendingInteraction.Event.DecisionId = resolved.Choice;

            // we can only do this after we know the state transition for the choice

            // assert: choice is the same
            if (resolved.ChoiceInst != null)
            {
                var newState = resolved.ChoiceInst.financialDelta;
                if (newState != null)
                {

                    var prev = PreviousState;
                    PreviousState = CurrentState;

                    // The displaced previous object is passed to CopyInto, the result becomes
                    // CurrentState, and that state is stamped with the choice's time rather than a
                    // tick's.
                    CurrentState = CurrentState.CopyInto(prev);
                    CurrentState.UpdateWith(newState);
                    CurrentState.AtTime = PendingInteraction.Event.ForTime;

                    applyDelta = true;
                }
            }
        }

        // Clearing these unblocks StepToTime whatever type the args were.
        PendingEvent = null;
        PendingInteraction = null;

        // An update is sent only when a delta was actually applied.
        if (applyDelta) SendUpdate();
    }
}
