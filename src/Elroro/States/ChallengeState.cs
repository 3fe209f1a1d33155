using Elroro.Data;

namespace Elroro.States
{
    /// <summary>
    /// The challenge a choice point asks, with its choices and the status update that introduces it.
    /// </summary>
    public class ChallengeState
    {
        public ChoicePoint choiceData;
        public ChallengeData challenge;
        public ChoiceData[] choices;
        public StatusUpdateData introAnim;
        public bool IntroHasBeenPlayed;

        public ChallengeState(ChoicePoint choicePoint, GameData gameData)
        {
            choiceData = choicePoint;
            challenge = gameData.GetChallengeById(choicePoint.ChallengeId);
            choices = gameData.GetChoiceById(challenge.choices);
            introAnim = gameData.GetStatusUpdateById(challenge.statusUpdate);
        }

        public bool IntroHasColor()
        {
            return !string.IsNullOrEmpty(introAnim.color);
        }
    }
}
