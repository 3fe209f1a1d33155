/*
 * Runs a play session. It boots game data and params, taking them from a scene data exchange if it
 * is ready or from the loaders otherwise, then walks through character, tutorial, goal and intro
 * steps in one coroutine. After that it decides between queued status updates, challenges,
 * reaction alerts, the wait timer and the end screen. `currentState` gates `ChooseNextAction`:
 * launching something sets `Running`, and the callbacks from `StatusUpdate`, `Interaction`, the
 * camera and the `StateRunner` set `Waiting` again and call `ChooseNextAction`. Challenges come in
 * through the runner's interaction signal into a queue. Each one first plays its intro as a status
 * update, then launches as an interaction whose choice queues a reaction status update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Elroro.Data;
using Elroro.States;

public class GameController : MonoBehaviour
{
    // Loading: just loading json from disk or network
    // Assembling: Loading prefabs, choosing character and goals etc.
    // Waiting: Nothing happening, between interactions/status updates
    // Running: Launching or in between status updates, choice intros, reaction sequences, etc
    private enum AppState { Loading, Assembling, Waiting, Running, Unknown }

    /// <summary>
    /// The state stays `Unknown` until `Start` sets `Loading`. `ChooseNextAction` acts only in
    /// `Waiting`.
    /// </summary>
    private AppState currentState = AppState.Unknown;

    private GameData gameData;
    [SerializeField] private GameObject overlayParent;
    [SerializeField] private StatusUpdate statusUpdate;
    [SerializeField] private Interaction interaction;
    [SerializeField] private StateRunner runner;
    // Editor references to prefabs
    [SerializeField] private GameObject ChooseCharacterPrefab;
    [SerializeField] private GameObject ChooseGoalPrefab;
    [SerializeField] private GameObject ReactionPrefab;
    [SerializeField] private GameObject TutorialPrefab;
    [SerializeField] private GameObject EndScreenPrefab;
    [SerializeField] private Titles Title;
    [SerializeField] private TimerPanel TimerPanel;

    // How we manage game states is clunky, but this is the game.
    private StatusUpdateData queuedStatusUpdate;
    /// <summary>
    /// The head challenge stays in this queue while its intro plays and is dequeued only when its
    /// interaction launches. So a nonzero `Count` means a challenge is waiting or is partway
    /// through its intro.
    /// </summary>
    private Queue<ChoicePoint> queuedChallenges = new Queue<ChoicePoint>();
    /// <summary>
    /// While this is non-null, no challenge starts, but a queued status update still launches. It
    /// is cleared in `ReactionDismissed`.
    /// </summary>
    private ReactiveAlert activeReaction;

    /// <summary>
    /// This starts true and is cleared by each setup step that shows a screen. So the intro
    /// animation plays only when character, tutorial and goal were all already saved, and only if a
    /// challenge is queued.
    /// </summary>
    private bool bShouldPlayIntro = true;
    private bool bIntroHasBeenPlayed;
    private bool bPreStatusUpdatePlayed;
    /// <summary>
    /// This is set when the goal carousel is shown. `PlayIntro` then skips `PlayWaiting`.
    /// </summary>
    private bool bGoalWasJustChosen;

    private OutcomeArgs Outcome;
    private ChallengeState CurrentChallenge;
    /// <summary>
    /// This is the latest runner wait-timer event, kept so `ChooseNextAction` can show the timer
    /// panel again when it has nothing else to launch.
    /// </summary>
    private WaitingUpdateArgs LastTimerUpdate;

    private SceneDataExchange Exchange;

    /// <summary>
    /// The empty default delegates let these events be raised with no subscribers.
    /// </summary>
    public System.EventHandler OnInteractionComplete = delegate { };
    public System.EventHandler<CharacterChoiceArgs> OnCharacterChosen = delegate { };

    void Start()
    {
        Elroro.Tracking.CheckDeps();
        
        // Attempt to find the data exchange, probably just an error though
        Exchange = FindObjectOfType<SceneDataExchange>();
        if (Exchange != null)
        {
            Debug.Log("exchange found");
        }
        else
        {
            // Adding a component when none is found keeps `Exchange` non-null for the lock and the
            // `IsReady` checks that follow.
            Exchange = gameObject.AddComponent<SceneDataExchange>();
        }

        CameraParent.MoveToPresetLocation(LocationName.StartingPosition, 0f);
        // The handlers are attached before any fetch starts, so the loader callbacks have
        // somewhere to go.
        GameDataLoader.OnGameDataFetched    += OnGameDataFetched;
        GameDataLoader.OnGameDataError      += OnGameDataError;
        GameParamsLoader.OnGameParamsLoaded += OnGameParamsLoaded;
        GameParamsLoader.OnGameParamsError  += OnGameParamsError;

        statusUpdate.OnReactionFinished += StatusUpdateFinished;
        statusUpdate.OnIntroAnimationFinished += IntroAnimationFinished;
        interaction.OnInteractionComplete += InteractionFinished;
        // `SetCameraOffset` runs on each raise of `OnCharacterChosen`, whether the character was
        // just picked or restored from a save.
        OnCharacterChosen += SetCameraOffset;

        // Declare that we are ready to play the game, and assemble when ready
        currentState = AppState.Loading;

        // If we have exchanged data, we shouldn't fetch it
        lock (Exchange.Lock)
        {
            // With exchanged data ready, both loaders are skipped; `OnGameDataFetched` also takes
            // the params from the exchange.
            if (Exchange.IsReady)
            {
                // On Exchanged data setup game
                Debug.Log("Booting from exchanged data");
                OnGameDataFetched(Exchange.Data);
            }
            else
            {
                GameDataLoader.FetchGameData();
            }
        }
    }

    // Starts coroutine after we've fetched all our data
    void Assemble()
    {
        StartCoroutine(AssembleRoutine());
    }

    /// <summary>
    /// Each `WaitWhile` polls its predicate once per frame. The predicates read `runner.Game`, so
    /// steps that are already saved pass at once. For example, with `CharacterId` 2,
    /// `TutorialComplete` true and a `GoalId` set, only the half-second pause and the intro remain.
    /// </summary>
    IEnumerator AssembleRoutine()
    {
        currentState = AppState.Assembling;
        yield return new WaitForSeconds(0.5f);
        LaunchChooseCharacter();
        yield return new WaitWhile(CharacterNotChosen);
        LaunchTutorial();
        yield return new WaitWhile(TutorialNotComplete);
        LaunchChooseGoal();
        yield return new WaitWhile(GoalNotChosen);
        PlayIntro();
        yield return new WaitWhile(IntroHasntBeenPlayed);
        // `Waiting` is set only after the intro, so challenge signals that arrive during assembly
        // just queue until this point.
        currentState = AppState.Waiting;
        ChooseNextAction();
    }

    // This is the crazy logic that prevents statusUpdates/challenges from happening at the same time
    void ChooseNextAction()
    {
        // Calls made while `Loading`, `Assembling` or `Running` are ignored. Whatever ends
        // `Running` calls this method again.
        if (currentState != AppState.Waiting) return;

        // The order of priority is: a queued status update, then a challenge if no reaction alert
        // is up, then the timer and the outcome.
        if (queuedStatusUpdate != null)
        {
            LaunchStatusUpdate(queuedStatusUpdate);
        }
        else if (activeReaction == null)
        {
            if (HasNewChallenge())
            {
                // so much messy logic to remove the relationship between having queuedChallenges
                // and having an active CurrentChallenge (for now)
                if (CurrentChallenge == null)
                {
                    // `Peek` rather than `Dequeue` keeps the challenge queued while its intro
                    // plays. `HasNewChallenge` stays true, so the pass after the intro finishes
                    // comes back here and launches the interaction.
                    var newChallengeData = queuedChallenges.Peek();
                    // One `ChallengeState` is built per head challenge and reused across both
                    // passes, the intro pass and the interaction pass.
                    CurrentChallenge = new ChallengeState(newChallengeData, gameData);
                    WillEnterChallenge(CurrentChallenge);
                }

                CameraParent.MoveToPresetLocation(LocationName.ChoiceIntro);

                if (!CurrentChallenge.IntroHasBeenPlayed)
                {
                    statusUpdate.PlayIdle();

                    // The challenge intro plays as an ordinary status update. It is launched from
                    // `LaunchStatusUpdateAfterCameraMove`, so its finish arrives in
                    // `StatusUpdateFinished` like any other.
                    queuedStatusUpdate = CurrentChallenge.introAnim;
                    bPreStatusUpdatePlayed = true;

                    // Wait on camerea movement to launch the update; Running keeps other callers
                    // from launching it before the camera arrives.
                    CameraParent.OnReachedNewPosition+=LaunchStatusUpdateAfterCameraMove;
                    currentState = AppState.Running;
                }
                else
                {
                    // The intro has already played here, so the challenge leaves the queue as its
                    // interaction starts.
                    queuedChallenges.Dequeue();
                    LaunchInteraction(CurrentChallenge);
                    bPreStatusUpdatePlayed = false;
                }
            }
            else
            {
                if (LastTimerUpdate != null)
                {
                    if (LastTimerUpdate.Waiting)
                    {
                        Debug.Log("Show timer!");

                        // This counts choice points that have a `DecisionId` above 0; the count is
                        // used only for the log.
                        var completed = 0;
                        foreach (var cp in runner.Game.ChoicePoints)
                        {
                            if (cp.DecisionId > 0) completed++;
                        }
                        Debug.LogFormat("{0} completed challenges", completed);
                        TimerPanel.SetVisible(true, runner.Game.SetupPhaseComplete());
                    }
                }

                // The outcome is reached only when no status update or challenge is queued and no
                // reaction alert is up, so the end screen waits for pending challenges.
                if (Outcome != null)
                {
                    EnterGameFinished();
                }
            }
        }
    }

    /// <summary>
    /// The handler launches only if the camera arrived at `ChoiceIntro`. It unsubscribes after the
    /// first arrival, whichever location that was.
    /// </summary>
    void LaunchStatusUpdateAfterCameraMove(object sender, ReachedNewPositionArgs args)
    {
        if (args.CurrentLocationName == LocationName.ChoiceIntro) {
            LaunchStatusUpdate(queuedStatusUpdate);
        }
        CameraParent.OnReachedNewPosition-=LaunchStatusUpdateAfterCameraMove;
    }

    /// <summary>
    /// This is the second boot step. Params come next, from the exchange or from
    /// `GameParamsLoader`.
    /// </summary>
    void OnGameDataFetched(GameData gameData)
    {
        this.gameData = gameData;
        if (Exchange.IsReady)
        {
            Debug.Log("booting from Exchanged params");
            StartCoroutine(AsyncOnGameParamsLoaded(Exchange.Params));
        }
        else
        {
            GameParamsLoader.FetchGameParams(gameData);
        }
    }

    void OnGameDataError()
    {

    }

    IEnumerator AsyncOnGameParamsLoaded(GameParams gameParams)
    {
        // Waiting one frame makes exchanged params arrive asynchronously, like params from the
        // loader.
        yield return null;
        OnGameParamsLoaded(gameParams);
    }

    /// <summary>
    /// This wires the runner's events and then starts assembly. If `runner` is null it logs and
    /// returns, and the game never assembles.
    /// </summary>
    void OnGameParamsLoaded(GameParams gameParams)
    {
        if (runner == null)
        {
            Debug.LogError("StateRunner is null so the game loop cannot start");
            return;
        }
        runner.Initialize(gameParams, gameData);
        runner.BindInteractionSignalListener(InteractionSignal);
        // The loaded params are saved right away, before any runner event fires.
        GameParamsLoader.SaveGameParams(gameParams);

        runner.SaveEvent += OnSaveEvent;
        runner.ResetRequested += OnResetRequest;
        runner.WaitTimerEvent += OnWaitTimerEvent;

        runner.GameFinished += OnGameFinished;

        Assemble();
    }

    void OnGameParamsError(string error)
    {
        Debug.LogError(error);
    }

    void OnSaveEvent(object sender, SaveEventArgs e)
    {
        // A null state or a `DontSave` state clears the saved game instead of writing one.
        if (e.gameState == null || e.gameState.DontSave)
        {
            GameParamsLoader.ClearSavedGame();
        }
        else
        {
            GameParamsLoader.SaveGameParams(e.gameState);
        }
    }

    /// <summary>
    /// A reset keeps the saved game and clears the data cache only when asked. `OnRestartRequest`
    /// below differs by clearing the saved game instead.
    /// </summary>
    void OnResetRequest(object sender, ResetEventArgs e)
    {
        if (e.ClearCaches)
        {
            GameDataLoader.RemoveCache();
        }
        CameraParent.ClearListeners();
        // Camera listeners are cleared before the title scene loads.
        SceneManager.LoadScene("TitleScene");
        Notifications.Clear();
    }

    void OnRestartRequest(object sender, ResetEventArgs e)
    {
        GameParamsLoader.ClearSavedGame();
        CameraParent.ClearListeners();
        SceneManager.LoadScene("TitleScene");
        Notifications.Clear();
    }

    /// <summary>
    /// A null event is stored and otherwise ignored. `Waiting` false hides the panel. `Waiting`
    /// true shows the panel only if this controller is `Waiting` and the panel is hidden, and it
    /// updates the time in either case.
    /// </summary>
    void OnWaitTimerEvent(object sender, WaitingUpdateArgs e)
    {
        LastTimerUpdate = e;
        if (e != null)
        {
            if (!e.Waiting)
            {
                Debug.Log("Hide timer!");
                TimerPanel.SetVisible(false, false);
            }
            else
            {
                if (currentState == AppState.Waiting && !TimerPanel.GetVisible())
                {
                    TimerPanel.SetVisible(true, runner.Game.SetupPhaseComplete());
                }
                TimerPanel.SetTime(e.TimeToEvent);
            }
        }
    }

    void HandleTitleStateChange(object sender, TitleBuildArgs e)
    {
        if (e.State == TitleBuildState.StartBuildOut)
        {
            Assemble();
        }
    }

    void LaunchChooseCharacter()
    {
        // A negative `CharacterId` means no character is chosen yet. The selection screen is
        // shown, and `AssembleRoutine` waits until `CharacterChosen` writes an id.
        if (runner.Game.CharacterId < 0)
        {
            bShouldPlayIntro = false;
            CameraParent.MoveToPresetLocation(LocationName.CharacterSelection, 1);
            GameObject chooseCharacter = Instantiate(ChooseCharacterPrefab, overlayParent.transform, false);
            // Sibling index 0 puts the screen first among the overlay children, so the other
            // overlay children draw over it.
            chooseCharacter.transform.SetSiblingIndex(0);
            charController = chooseCharacter.GetComponent<ChooseCharacter>();
            charController.CharacterChosen += CharacterChosen;
            
        }
        else
        {
            statusUpdate.SetCharacter(runner.Game.CharacterId);
            OnCharacterChosen(this, new CharacterChoiceArgs(runner.Game.CharacterId));
        }
    }

    /// <summary>
    /// This is kept so `CharacterChosen` can unsubscribe from the same screen it was attached to.
    /// </summary>
    ChooseCharacter charController;

    void CharacterChosen(object sender, CharacterChoiceArgs e)
    {
        charController.CharacterChosen-=CharacterChosen;
        statusUpdate.SetCharacter(e.CharacterId);
        statusUpdate.PlaySelected();
        // Writing the id ends the `CharacterNotChosen` wait in `AssembleRoutine`.
        runner.Game.CharacterId = e.CharacterId;
        // Save character choice
        runner.SaveNow();

        OnCharacterChosen(this, e);   
    }

    void SetCameraOffset(object sender, CharacterChoiceArgs e)
    {
        // The character id indexes `CharacterHeight.Offsets` directly, so it must be in range.
        CameraParent.HeightOffset = CharacterHeight.Offsets[e.CharacterId];
    }

    void LaunchTutorial()
    {
        // If the tutorial is already complete, nothing is shown and the `TutorialNotComplete` wait
        // passes immediately.
        if (!runner.Game.TutorialComplete)
        {
            bShouldPlayIntro = false;
            CameraParent.MoveToPresetLocation(LocationName.Default, 1);
            GameObject tutorial = Instantiate(TutorialPrefab, overlayParent.transform, false);
            tutorial.transform.SetAsFirstSibling();
            Tutorial tutController = tutorial.GetComponent<Tutorial>();
            tutController.Initialize(gameData.tutorial);
            tutController.TutorialProgress+=TutorialProgress;
            tutController.TutorialComplete+=TutorialComplete;
        }
    }

    private void TutorialProgress(object sender, TutorialProgressArgs e)
    {
        // When progress reaches 4, the camera moves to the choice intro spot and the character
        // plays its pop-head animation.
        if (e.Progress == 4)
        {
            CameraParent.MoveToPresetLocation(LocationName.ChoiceIntro, 0.5f);
            statusUpdate.PlayPopHead();
        }
    }

    void TutorialComplete(object sender, System.EventArgs e)
    {
        // Setting this flag ends the `TutorialNotComplete` wait.
        runner.Game.TutorialComplete = true;
        // Save tutorial complete
        runner.SaveNow();
    }

    void LaunchChooseGoal()
    {
        if (runner.Game.GoalId < 0)
        {
            bShouldPlayIntro = false;
            bGoalWasJustChosen = true;
            CameraParent.MoveToPresetLocation(LocationName.ChoiceCarousel);
            GameObject carousel = Instantiate(ChooseGoalPrefab, overlayParent.transform, false);
            carousel.transform.SetSiblingIndex(0);
            GoalCarousel carouselController = carousel.GetComponent<GoalCarousel>();
            carouselController.GoalChosen+=GoalChosen;
            // The handler is attached before `Initialize`, so a choice raised during setup is
            // still caught.
            carouselController.Initialize(gameData.goals);
        }
    }

    void GoalChosen(object sender, GoalChoiceArgs e)
    {
        // This should only get called once currently, since we just need to show the
        // carousel a single time, but logic is here in case game allows changing goals in
        // the future
        if (runner.Game.GoalId < 0)
        {
            // Only the first choice is stored; once `GoalId` is non-negative, later raises are
            // ignored.
            Debug.LogFormat("chose goal {0}", e.GoalId);
            runner.Game.GoalId = e.GoalId;
            // Save chosen goal  
            runner.SaveNow();
        }
    }

    void PlayIntro()
    {
        // On the animation path, `bIntroHasBeenPlayed` is set later by `IntroAnimationFinished`.
        // On the other path it is set here at once, so `AssembleRoutine` continues the next frame.
        if (ShouldPlayIntro())
        {
            CameraParent.MoveToPresetLocation(LocationName.Default);
            bShouldPlayIntro = false;
            statusUpdate.PlayIntroAnimation();
        }
        else
        {
            CameraParent.MoveToPresetLocation(LocationName.Default);
            bIntroHasBeenPlayed = true;
            if (!bGoalWasJustChosen)
            {
                statusUpdate.PlayWaiting();
            }
        }
    }

    /// <summary>
    /// This is raised through `StatusUpdate` when the main character's intro ends, and it releases
    /// the last wait in `AssembleRoutine`.
    /// </summary>
    void IntroAnimationFinished(object sender, System.EventArgs e)
    {
        bIntroHasBeenPlayed = true;
    }

    bool CharacterNotChosen()
    {
        return runner.Game.CharacterId < 0; 
    }

    bool TutorialNotComplete()
    {
        return runner.Game.TutorialComplete == false;
    }

    bool GoalNotChosen()
    {
        return runner.Game.GoalId < 0;
    }

    bool ShouldPlayIntro()
    {
        // The intro plays only if a challenge was queued by the time assembly reached `PlayIntro`.
        return bShouldPlayIntro && queuedChallenges.Count > 0;
    }

    bool IntroHasntBeenPlayed()
    {
        return bIntroHasBeenPlayed == false;
    }

    bool HasNewChallenge()
    {
        return queuedChallenges.Count != 0;
    }

    /// <summary>
    /// `Running` holds until `StatusUpdateFinished` sets `Waiting`. `StatusUpdate` drops a new
    /// update while one is still playing.
    /// </summary>
    void LaunchStatusUpdate(StatusUpdateData data)
    {
        currentState = AppState.Running;
        Debug.LogFormat("Launching status update: {0}",data.id);

        statusUpdate.PlayStatusUpdate(data);
    }

    void WillEnterChallenge(ChallengeState challenge)
    {
        Debug.LogFormat("entering challenge {0}", challenge.challenge.id);
        // The mood is reset only when the challenge intro brings no color of its own.
        if (!challenge.IntroHasColor())
        {
            ElroroMoods.GetInstance().Reset(1f);    
        }
    }

    void DidExitChallenge(ChallengeState challenge)
    {
        Debug.LogFormat("exited challenge {0}", challenge.challenge.id);
        ElroroMoods.GetInstance().Reset(2f);
    }

    // Escape/all statusUpdates end with this call so its a good place to
    // Coordinate what to launch/play alerts etc
    void StatusUpdateFinished(object sender, System.EventArgs e)
    {
        // Each challenge passes through here twice. The first finish is its intro: the intro is
        // marked played and the challenge stays current. The second is the reaction to the choice:
        // the challenge is exited and cleared.
        Debug.Log("Status update finished");
        // Logic to keep track of entering a challenge and after finishing choices
        if (CurrentChallenge != null)
        {
            if (!CurrentChallenge.IntroHasBeenPlayed)
            {
                Debug.Log("Finished intro animation");
                // We shouldn't launch the interaction just yet?
                CurrentChallenge.IntroHasBeenPlayed = true;
            }
            else
            {
                Debug.Log("Finished choice reaction animation");
                DidExitChallenge(CurrentChallenge);
                CurrentChallenge = null;
            }
        }
        // With the update done and the state back to `Waiting`, the calls below can launch the
        // next thing.
        queuedStatusUpdate = null;
        currentState = AppState.Waiting;
        // If challenges remain, including the one whose intro just ended, `ChooseNextAction` runs
        // now, and the pop-in follows after 0.8 s. Otherwise the camera returns to default, and
        // the next choice waits for it to arrive.
        if (HasNewChallenge())
        {
            Delay.FireNoArgumentsAfterTime(0.8f, statusUpdate.PlayPopIn);
            CameraParent.MoveToPresetLocation(LocationName.ChoiceIntro);
            ChooseNextAction();
        }
        else
        {
            CameraParent.OnReachedNewPosition+=OnCameraFinishedMoving;
            CameraParent.MoveToPresetLocation(LocationName.Default, 0.8f);
            statusUpdate.PlayWaiting();
            
        }
    }

    /// <summary>
    /// The handler acts only on arrival at `Default` and unsubscribes after the first arrival,
    /// whichever location that was.
    /// </summary>
    void OnCameraFinishedMoving(object sender, ReachedNewPositionArgs args)
    {
        if (args.CurrentLocationName == LocationName.Default) {
            ChooseNextAction();
        }
        CameraParent.OnReachedNewPosition-=OnCameraFinishedMoving;
    }
    
    void InteractionSignal(object sender, System.EventArgs e)
    {
        // Signals that are not choice signals are ignored. A challenge is queued and started at
        // once if the controller is `Waiting`.
        SignalChoiceArgs args = e as SignalChoiceArgs;
        if (args == null) return;
        queuedChallenges.Enqueue(args.Data.Event);
        // just so I can see it
        
        Debug.LogFormat("{0} challenge{1} queued",queuedChallenges.Count,queuedChallenges.Count == 1 ? string.Empty : "s");

        ChooseNextAction();
    }

    // Launching choice stuff is WAY simpler but whatever
    void LaunchInteraction(ChallengeState challenge)
    {
        statusUpdate.PlayIdle();
        // `Running` holds until `InteractionFinished` sets `Waiting` again.
        currentState = AppState.Running;
        Debug.LogFormat("Launching interaction: {0}",challenge.challenge.id);
        interaction.PlayInteraction(challenge.choiceData, challenge.challenge, challenge.choices);
        statusUpdate.PlayPopHead();
    }

    void InteractionFinished(object sender, System.EventArgs e)
    {
        // Events that are not `ResolveChoiceArgs` are ignored. The choice is passed to the runner
        // before the reaction and the status update are set up.
        ResolveChoiceArgs args = e as ResolveChoiceArgs;
        if (args == null) return;
        OnInteractionComplete(sender,e);
        Debug.LogFormat("Interaction finished with choice {0}", args.Choice);
        runner.ResolveChoice(args);

        ChoiceData choiceData = gameData.GetChoiceById(args.Choice);
        // Not sure how to handle this missing choice id
        if (choiceData == null)
        {
            // Oops
            CurrentChallenge = null;
            // The challenge has already left the queue. The state returns to `Waiting` without
            // calling `ChooseNextAction`, so the next pass waits for another event.
            currentState = AppState.Waiting;
            return;
        }
        
        // While the alert exists, `activeReaction` blocks new challenges; the reaction status
        // update can still play.
        if (choiceData.reaction != null && choiceData.reaction != string.Empty)
        {
            Debug.LogFormat("reaction found: {0}", choiceData.reaction);
            GameObject reaction = Instantiate(ReactionPrefab, overlayParent.transform, false);
            // The new alert is the last child, so `childCount - 3` leaves two older children above
            // it. For example, with 5 children including the alert, it moves to index 2.
            reaction.transform.SetSiblingIndex(overlayParent.transform.childCount-3);
            ReactiveAlert reactiveAlert = reaction.GetComponent<ReactiveAlert>();
            reactiveAlert.Initialize(choiceData.reaction);
            reactiveAlert.Dismissed+=ReactionDismissed;
            reaction.SetActive(true);
            activeReaction = reactiveAlert;
        }

        // A missing status update id falls back to the fixed id 9905, so a status update still
        // plays and the challenge can exit.
        StatusUpdateData su = gameData.GetStatusUpdateById(choiceData.statusUpdate);
        queuedStatusUpdate = su;
        if (queuedStatusUpdate == null) {
            Debug.LogErrorFormat("Null status update {0}, falling back to default", choiceData.statusUpdate);
            queuedStatusUpdate = gameData.GetStatusUpdateById(9905);
        }

        // The queued update has first priority, so `ChooseNextAction` launches it now. When it
        // finishes, `CurrentChallenge` already has its intro played, so that finish exits the
        // challenge.
        currentState = AppState.Waiting;
        ChooseNextAction();
    }

    void ReactionDismissed(object sender, System.EventArgs e)
    {
        // The alert's GameObject is destroyed. A new pass starts only if the controller is
        // `Waiting`; otherwise the running update's finish triggers it.
        MonoBehaviour reaction = sender as MonoBehaviour;
        if (reaction != null) Destroy(reaction.gameObject);
        activeReaction = null;
        if (currentState == AppState.Waiting)
        {
            ChooseNextAction();
        }
    }

    void OnGameFinished(object sender, OutcomeArgs e)
    {
        // The outcome is stored and the end screen is raised through `ChooseNextAction`, once
        // nothing else is pending.
        Outcome = e;
        if (currentState == AppState.Waiting)
        {
            ChooseNextAction();
        }
    }

    void EnterGameFinished()
    {
        // This shows the end screen and plays the outcome animation; `currentState` is left
        // unchanged.
        GameObject go = Instantiate(EndScreenPrefab, overlayParent.transform, false);
        EndScreen es = go.GetComponent<EndScreen>();
        es.Initialize(Outcome);
        es.RestartRequested+=OnRestartRequest;
        statusUpdate.PlayOutcome(this.Outcome);
        go.transform.SetAsFirstSibling();
    }
}
