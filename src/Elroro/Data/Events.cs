/*
 * Event-argument types that pass subscribers a single chosen id, a waiting flag with a time until
 * the next event, or an outcome's result text, mood and game state. The two id-carrying types
 * expose writable public fields set by their constructors, while the waiting and outcome types
 * make every field readonly, so their values are fixed once the event is raised.
 */
using System;

namespace Elroro.Data
{
    public class CharacterChoiceArgs : EventArgs
    {
        public int CharacterId;

        public CharacterChoiceArgs(int i)
        {
            CharacterId = i;
        }
    }

    public class GoalChoiceArgs : EventArgs
    {
        public int GoalId;

        public GoalChoiceArgs(int i)
        {
            GoalId = i;
        }
    }

    public class WaitingUpdateArgs : EventArgs {
        public readonly bool Waiting;
        public readonly long TimeToEvent;

        public WaitingUpdateArgs(bool waiting, long time) {
            this.Waiting = waiting;
            this.TimeToEvent = time;
        }
    }

    public class OutcomeArgs : EventArgs {
        public readonly string Result;
        public readonly int Mood;
        public readonly GameState State;

        public OutcomeArgs(string result, int mood, GameState state) {
            this.Result = result;
            this.Mood = mood;
            this.State = state;
        }
    }
}
