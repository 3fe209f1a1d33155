using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Elroro.Data;

/// <summary>
/// Plays a challenge's intro, then its answer carousel, and reports the chosen answer through
/// OnInteractionComplete.
/// </summary>
public class Interaction : MonoBehaviour
{
    public GameObject m_CanvasParent;
    public GameObject m_ChallengeIntroPrefab;
    public GameObject m_ChallengeChoicesPrefab;

    // knowledge of the intro instance is local since 
    // only this class plays it
    GameObject Intro;
    ChallengeIntro IntroController;
    Animator IntroAnimator;

    public System.EventHandler OnInteractionComplete;

    // Internal references to data sources used by events
    private ChallengeData currentChallenge;
    private ChoiceData[] currentChoices;
    private ChoicePoint eventData;

    public void PlayInteraction(ChoicePoint eventData, ChallengeData challenge, ChoiceData[] choices)
    {
        currentChallenge = challenge;
        currentChoices = choices;
        this.eventData = eventData;

        // Show Intro stuff
        if (Intro == null)
        {
            Intro = GameObject.Instantiate(m_ChallengeIntroPrefab);            
        }
        Intro.transform.SetParent(m_CanvasParent.transform, false);
        Intro.transform.SetAsFirstSibling();

        if (IntroController == null)
        {
            IntroController = Intro.GetComponent<ChallengeIntro>();
        }

        IntroController.Initialize(currentChallenge, eventData);
        // Removed again in Cleanup, so each intro raises RunAnswer for one play only.
        IntroController.BuildOut += RunAnswer;
    }

    void RunAnswer(object sender, System.EventArgs e)
    {
        Elroro.Tracking.SendEvent("challenge","start_challenge",currentChallenge.id.ToString());
        // It is time to show the Choices Carousel, which has the balloons choices
        StartCoroutine(SwitchToAnswer());
        // When these fade out/finish, the run the output/result
    }

    IEnumerator SwitchToAnswer()
    {
        // Swap out the two GameObjects, since the canvas is staying
        GameObject newAnswers = GameObject.Instantiate(m_ChallengeChoicesPrefab);
        ChallengeQuestions answersController = newAnswers.GetComponent<ChallengeQuestions>();
        answersController.Initialize(currentChoices);
        answersController.OnAnswerChosen+=OnAnswer;
        newAnswers.transform.SetParent(m_CanvasParent.transform, false);
        // Index 1 keeps the answers just after the intro, which sits at index 0.
        newAnswers.transform.SetSiblingIndex(1);

        yield return null;
    }

    void OnAnswer(object sender, ResolveChoiceArgs e)
    {
        Elroro.Tracking.SendEvent("challenge","select_answer",currentChallenge.id.ToString());
        // Writes the decision into the choice point; GameController counts choice points with
        // DecisionId above zero.
        eventData.DecisionId = e.ChoiceInst.id;
        // Destroyed half a second later rather than at once.
        Destroy((sender as ChallengeQuestions).gameObject, 0.5f);
        OnInteractionComplete(this, e);
        Cleanup();
    }

    void Cleanup()
    {
        if (IntroController != null) IntroController.BuildOut-=RunAnswer;
        Destroy(Intro);
        Intro = null;
        IntroController = null;
        IntroAnimator = null;
    }

    void RunEnd(object sender, System.EventArgs e)
    {

    }

    IEnumerator DEV_ReturnRandomChoice()
    {
        Cleanup();
        yield return null;
    }
}
