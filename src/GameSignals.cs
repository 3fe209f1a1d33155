/*
 * Signal objects passed between the event processor and its listeners. A PausedForInteraction
 * wraps one ChoicePoint, and ResolveWithChoice forwards a ResolveChoiceArgs carrying the chosen id
 * and choice data to the attached OnResolved handler.
 */
using System;


// base signal
public class GameSignal 
{

}

public class ResolveChoiceArgs : EventArgs
{
    public int Choice;
    public Elroro.Data.ChoiceData ChoiceInst;

    public ResolveChoiceArgs(int id, Elroro.Data.ChoiceData choice)
    {
        Choice = id;
        ChoiceInst = choice;
    }

    public ResolveChoiceArgs()
    {
    }
};

public class PausedForInteraction : GameSignal
{
    public ChoicePoint Event;
    public EventHandler OnResolved;

    public PausedForInteraction(ChoicePoint e)
    {
        Event = e;
    }

    public virtual void ResolveWithChoice(ResolveChoiceArgs e)
    {
        // Copying to a local first means that a handler which clears OnResolved does not affect
        // this call, and that nothing happens when no handler is set.
        var res = OnResolved;
        if (res != null) res(this, e);
    }
}

public class StateUpdated : GameSignal
{
    public GameState PreviousState;
    public GameState State;
}
