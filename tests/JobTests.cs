/*
 * Each test drives the whole game through engine frames. Play.Boot points the persistent data path
 * at a new temporary folder, optionally saves a game there, loads the title scene and runs frames
 * until a StateRunner holds a game. Tests then advance time with Run or Until, which step
 * Engine.RunFrame at a fixed dt. They press buttons by name through Player.Click and read results
 * from named Text objects, the runner's game, the "SavedGame" PlayerPrefs entry and private fields
 * read by reflection. Saved games place their choice points relative to the wall clock, so time
 * checks compare against Play.Now within tolerances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.SimpleAndroidNotifications;
using Elroro.Data;
using Xunit;
using Object = UnityEngine.Object;

// Runs the game as the Player does: the scenes Scenes builds, frames of fixed length, buttons clicked by name.
static class Play {
    /// <summary>
    /// Times in these tests are epoch milliseconds, like Now: Hour is 3,600,000 and Day is
    /// 86,400,000.
    /// </summary>
    public const long Hour = 3600000, Day = 24 * Hour;
    /// <summary>
    /// Being static readonly, the game data is read once and shared by every test, which compares
    /// what the game shows against it.
    /// </summary>
    public static readonly GameData Data = GameData.CreateFromJson(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "gamedata.json")));

    /// <summary>
    /// FindObjectOfType gives null while no StateRunner is active, which is why the Until
    /// conditions use Runner?.Game.
    /// </summary>
    public static StateRunner Runner => Object.FindObjectOfType<StateRunner>();
    /// <summary>
    /// The JSON is parsed again on each read, so this is what the game last saved, not the live
    /// game object.
    /// </summary>
    public static GameParams SavedGame => GameParams.FromJson(PlayerPrefs.GetString("SavedGame"));
    public static long Now => DateTime.Now.EpochMilliseconds();

    // Starts the game in a fresh data folder (from a saved game, if given) and runs it until the main scene has its game.
    public static string Boot(GameParams saved = null) {
        // Each boot gets its own folder, so runs never share files; the path is returned so a test
        // can point persistentDataPath back at it (Job11).
        var dir = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = dir;
        if (saved != null) {
            // The save is written into the new folder before any scene loads, so starting the
            // title scene finds it there.
            GameParamsLoader.SaveGameParams(saved);
        }
        Scenes.Register();
        SceneManager.LoadScene("TitleScene");
        Engine.RunFrame(0.05f); // the scenes of an earlier run go at the end of this frame
        // Until gives false after its ten seconds of frames, so a start that never completes fails
        // here instead of in later lookups.
        Assert.True(Until(() => Runner?.Game != null), "main scene started");
        return dir;
    }

    // A saved game with character, tutorial and goal chosen: ten points `step` apart, the first `due` of them
    // past (the last of those half a step ago), the first `answered` of them answered, the state dated after them.
    public static GameParams Saved(int due, int answered = 0, long step = Day) {
        var g = new GameParams(Data) { CharacterId = 1, TutorialComplete = true, GoalId = 1 };
        // Example with due 2 and step Day: Start is Now minus 1.5 days. The points fall at Start
        // and at Now minus half a day, which are past, then at Now plus half a day and later.
        g.Start = g.CurrentState.AtTime = Now - due * step + step / 2;
        // The end lies ten steps after Start, so the last point, at Start plus nine steps, comes
        // one step before it.
        g.End = g.Start + 10 * step;
        for (int i = 0; i < 10; i++) {
            g.ChoicePoints[i].ForTime = g.Start + i * step;
        }
        for (int i = 0; i < answered; i++) {
            // Each answered point takes its challenge's first choice, and the state is dated 1 ms
            // after it, so it ends just past the last answered point; with none answered it stays
            // at Start.
            g.ChoicePoints[i].DecisionId = Data.GetChallengeById(g.ChoicePoints[i].ChallengeId).choices[0];
            g.CurrentState.AtTime = g.ChoicePoints[i].ForTime + 1;
        }
        return g;
    }

    public static void Run(float seconds, float dt = 0.05f) {
        // The 0.001 margin keeps float drift from adding a frame: Run(1) at dt 0.05 runs exactly
        // 20 frames, Run(0.25f) five and Run(0.05f) one.
        for (float t = 0; t < seconds - 0.001f; t += dt) {
            Engine.RunFrame(dt);
        }
    }

    // Runs frames until done() holds; false if it never did within the time.
    public static bool Until(Func<bool> done, float seconds = 10, float dt = 0.05f) {
        // The condition is checked before every frame, so one that already holds runs no frame;
        // otherwise frames run until t passes seconds, about seconds/dt frames.
        for (float t = 0; !done(); t += dt) {
            if (t > seconds) {
                return false;
            }
            Engine.RunFrame(dt);
        }
        return true;
    }

    public static void Click(string name) {
        // A click the test expects to fail is made through Player.Click directly (Job06), since
        // this asserts.
        Assert.True(Player.Click(name), "no button " + name);
    }

    // The text of the first active Text of that name, null if none.
    public static string Text(string name) {
        return Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == name)?.text;
    }

    public static T Find<T>(string name) where T : Component {
        // First throws when no active component has the name, so a missing object fails the test
        // at the lookup.
        return Object.FindObjectsOfType<T>().First(c => c.name == name);
    }

    public static T Field<T>(object o, string name) {
        // Fields of any visibility are found by name; a wrong name makes GetField return null, and
        // the GetValue call then throws.
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
    }

    // Degrees between two rotations, from the chord (exact for small angles, unlike acos of the dot).
    public static double Angle(Quaternion a, Quaternion b) {
        // chord(sign) is the four-dimensional distance between a and sign times b; the smaller of
        // the two treats q and -q, the same rotation, as equal.
        Func<int, double> chord = sign => Math.Sqrt(Math.Pow(a.x - sign * b.x, 2) + Math.Pow(a.y - sign * b.y, 2) + Math.Pow(a.z - sign * b.z, 2) + Math.Pow(a.w - sign * b.w, 2));
        // Unit quaternions θ degrees apart have a chord of 2·sin(θ/4), so θ = 4·asin(chord/2);
        // equal rotations, or q against -q, give 0.
        return 4 * Math.Asin(Math.Min(chord(1), chord(-1)) / 2) * 180 / Math.PI;
    }

    public static bool Near(Color a, Color b) {
        // Alpha is ignored: colours count as near when the summed red, green and blue differences
        // stay below 0.01.
        return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) < 0.01f;
    }
}

// One test per job of the plan, each through the game as the Player runs it.
public class JobTests {
    static GameData Data => Play.Data;

    [Fact]
    public void Job01_TitleHandsDataAndNewGameToMainScene() {
        Play.Boot();
        var exchange = Object.FindObjectOfType<SceneDataExchange>();
        Assert.True(exchange.IsReady);
        Assert.Equal(Data.challenges.Length, exchange.Data.challenges.Length);
        // Same checks that the runner holds the very GameData object the exchange has, not an
        // equal copy.
        Assert.Same(exchange.Data, Play.Field<GameData>(Play.Runner, "Data"));
        Assert.Same(exchange.Params, Play.Runner.Game);
        // With no saved game in the fresh folder, the new game is a RealTimeGame.
        Assert.Equal("RealTimeGame", exchange.Params.GetType().Name);
        // The new game is saved at once: the stored JSON matches it exactly.
        Assert.Equal(GameParams.ToJson(exchange.Params), PlayerPrefs.GetString("SavedGame"));
        Assert.Equal("MainScene", SceneManager.GetSceneByName("MainScene").name);
        Play.Run(1);
        Assert.Empty(Object.FindObjectsOfType<Titles>());
    }

    [Fact]
    public void Job02_NextCyclesCharactersAndConfirmSavesOne() {
        Play.Boot();
        Play.Run(2);
        for (int i = 0; i < 8; i++) { // 0 → 4 wraps to 0 → 3
            Play.Click("NextButton");
        }
        Play.Click("ConfirmButton");
        Play.Run(1);
        Assert.Equal(3, Play.SavedGame.CharacterId);
        Assert.Equal("MainCharacter3(Clone)", Object.FindObjectOfType<MainCharacterAnimation>().name);
        // The chosen character's height offset must reach both the camera parent and the thought
        // bubble's height, which is compared to five decimals.
        Assert.Equal(CharacterHeight.Offsets[3], CameraParent.HeightOffset);
        Assert.Equal(CharacterHeight.Offsets[3], Object.FindObjectOfType<ThoughtBubble>().transform.position.y, 5);
        Assert.Empty(Object.FindObjectsOfType<ChooseCharacter>());
    }

    [Fact]
    public void Job03_TutorialEndsAsChallengeIntroAndIsSaved() {
        var g = Play.Saved(0);
        // The tutorial is left unfinished and no goal is chosen, so the tutorial runs first and
        // the goal carousel follows it.
        g.TutorialComplete = false;
        g.GoalId = -1;
        Play.Boot(g);
        Play.Run(1);
        for (int i = 0; i < 4; i++) {
            Assert.Equal(Data.tutorial[i], Play.Text("TutorialText(Clone)"));
            Play.Click("ContinueButton");
            Play.Run(1);
        }
        Assert.Null(Play.Text("TutorialText(Clone)"));
        // The fifth tutorial line is shown as a challenge intro, with an empty number text instead
        // of "n/10".
        Assert.Equal((Data.tutorial[4], ""), (Play.Text("QuestionText"), Play.Text("NumberText")));
        // Completion is saved only after Continue on that last intro, not when the tutorial pages
        // end.
        Assert.False(Play.SavedGame.TutorialComplete);
        Play.Click("ContinueButton");
        Play.Run(1);
        Assert.True(Play.SavedGame.TutorialComplete);
        Assert.Equal(Data.goals[0].title, Play.Text("GoalTitle")); // the goal carousel comes next
    }

    [Fact]
    public void Job04_GoalCarouselWrapsAndConfirmSavesGoal() {
        var g = Play.Saved(0);
        g.GoalId = -1;
        Play.Boot(g);
        // Each check runs a second of frames, then reads goal i's 1-based number, its title and
        // its formatted target.
        Action<int> shows = i => {
            Play.Run(1);
            Assert.Equal(((i + 1).ToString(), Data.goals[i].title, GameState.FormatCurrency(Data.goals[i].target)),
                (Play.Text("GoalNumber(Clone)"), Play.Text("GoalTitle"), Play.Text("GoalTarget")));
        };
        shows(0);
        Play.Click("PrevButton");
        // Prev from the first goal wraps to goals[2], so these steps expect exactly three goals.
        shows(2);
        Play.Click("NextButton");
        shows(0);
        Play.Click("NextButton");
        shows(1);
        Play.Click("ConfirmButton");
        Play.Run(1);
        // The saved GoalId is the goal's id, not its index in the carousel.
        Assert.Equal(Data.goals[1].id, Play.SavedGame.GoalId);
        Assert.Empty(Object.FindObjectsOfType<GoalCarousel>());
    }

    [Fact]
    public void Job05_MoneyTicksUpToTheDueChallengeThenPauses() {
        var g = Play.Saved(2, 1); // the second point is due half a day ago
        Play.Boot(g);
        var debug = Play.Find<Text>("DebugText");
        Play.Run(0.25f);
        var s = Play.Runner.CurrentState();
        // After five frames the game clock and the bank balance have both moved on from the saved
        // state.
        Assert.True(s.AtTime > g.CurrentState.AtTime && s.BankBalance != g.CurrentState.BankBalance);
        Assert.Equal(Color.black, debug.color);
        Play.Run(3);
        s = Play.Runner.CurrentState();
        // After three more seconds the clock has stopped short of the due point, by at least 1 ms
        // and at most one tick of Day / TicksPerCycle.
        Assert.InRange(g.ChoicePoints[1].ForTime - s.AtTime, 1, Play.Day / g.TicksPerCycle);
        Assert.Contains(string.Format("Bank {0:C}", s.BankBalance / 100.0), debug.text);
        Assert.Equal(Color.grey, debug.color);
        var (at, text) = (s.AtTime, debug.text);
        Play.Run(1);
        // The pause holds: a further second changes neither the time nor the debug text.
        Assert.Equal((at, text), (Play.Runner.CurrentState().AtTime, debug.text));
    }

    [Fact]
    public void Job06_ChallengeAnswerMovesMoneyWithAlertAndReaction() {
        var g = Play.Saved(2);
        // Point 1 gets challenge 3, so its first answer is choice 301.
        g.ChoicePoints[1].ChallengeId = 3;
        Play.Boot(g);
        var mood = Play.Field<Material>(Object.FindObjectOfType<ElroroMoods>(), "m_Material");
        // Two points are due, so the first challenge, "1/10", comes up without any click.
        Assert.True(Play.Until(() => Play.Text("NumberText") == "1/10"));
        Play.Run(0.5f);
        Assert.True(Object.FindObjectOfType<ReactionSounds>().GetComponent<AudioSource>().isPlaying); // the intro's reaction
        Assert.Equal(Data.GetChallengeById(1).question, Play.Text("QuestionText"));
        Play.Click("ContinueButton");
        Play.Run(0.5f);
        var s = Play.Runner.Game.CurrentState;
        var before = (s.BankBalance, s.DebtBalance);
        Play.Click("Answer(Clone)"); // 101: pay down debt
        Assert.False(Player.Click("Answer(Clone)")); // the other answers no longer answer
        // s is the live state taken before the click, so this reads its changed fields: bank and
        // debt both drop by 50000, that is 500.00.
        Assert.Equal((before.BankBalance - 50000, before.DebtBalance - 50000), (s.BankBalance, s.DebtBalance));
        Assert.Equal(101, Play.Runner.Game.ChoicePoints[0].DecisionId);
        Assert.Equal(Data.GetChoiceById(101).reaction, Play.Text("ReactionText"));
        // The mood material's colour eases over frames, so Until waits for it to come within Near
        // of pink.
        Assert.True(Play.Until(() => Play.Near(mood.GetColor("_ColorOne"), ElroroMoods.PinkColor)));
        Play.Click("DismissButton");
        Assert.True(Play.Until(() => Play.Text("NumberText") == "2/10"));
        Play.Run(0.5f);
        Play.Click("ContinueButton");
        Play.Run(0.5f);
        Play.Click("Answer(Clone)"); // 301: flowers
        // The flowers choice must leave exactly one reaction prop and one Vase copy.
        Assert.True(Play.Until(() => Object.FindObjectsOfType<ReactionAnimationProp>().Length == 1));
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Vase(Clone)");
        Assert.True(Play.Until(() => Play.Near(mood.GetColor("_ColorOne"), ElroroMoods.TanColor)));
    }

    [Fact]
    public void Job07_TimerShowsTimeToNextChallenge() {
        foreach (int answered in new[] { 3, 4 }) { // the caption stays once the three setup challenges are done
            // With step 4 h, point index answered lies at Start + answered·4 h = Now + 2 h, so the
            // timer should read about two hours.
            var g = Play.Saved(answered, answered, 4 * Play.Hour);
            Play.Boot(g);
            Assert.True(Play.Until(() => Play.Text("TimeText") != ""));
            Play.Run(0.5f);
            var left = TimeSpan.FromMilliseconds(g.ChoicePoints[answered].ForTime - Play.Now);
            // The shown time may trail the time left by up to 3 s and lead it by up to 1 s, since
            // frames ran after the text was set.
            Assert.InRange(TimeSpan.Parse(Play.Text("TimeText")), left - TimeSpan.FromSeconds(3), left + TimeSpan.FromSeconds(1));
            Assert.Equal("Warm-up done! Next challenge in", Play.Text("CaptionText"));
        }
    }

    [Fact]
    public void Job08_EndShowsOutcomeAndRestartsAtTitle() {
        var g = Play.Saved(10, 10);
        // All ten points are answered and the end equals the state's time, so the game is over at
        // boot.
        g.End = g.CurrentState.AtTime;
        g.CurrentState.BankBalance = 250000;
        g.CurrentState.DebtBalance = 50000;
        Play.Boot(g);
        Assert.True(Play.Until(() => Play.Text("ResultText") != null));
        Play.Run(0.5f);
        var outcome = Data.goals[0].outcomes[1]; // above 1000.00, not above 3000.00
        // The final balance is bank minus debt: 250000 − 50000 = 200000.
        Assert.Equal(outcome.result.Replace("{$balance}", GameState.FormatCurrency(200000)), Play.Text("ResultText"));
        Assert.True(Play.SavedGame.GameComplete);
        Play.Click("RestartButton");
        // One frame is enough for the restart to delete the save and leave only the title scene
        // loaded.
        Engine.RunFrame(0.05f);
        Assert.False(PlayerPrefs.HasKey("SavedGame"));
        Assert.Equal(("TitleScene", null), (SceneManager.GetSceneByName("TitleScene").name, SceneManager.GetSceneByName("MainScene").name));
        Assert.True(Play.Until(() => Play.Runner?.Game != null));
        // The new game has no character and no goal chosen yet, both -1.
        Assert.Equal((-1, -1), (Play.Runner.Game.CharacterId, Play.Runner.Game.GoalId));

        g = Play.Saved(10, 10, 180000); // one tick left, 6 s long, ending 3 s from now
        g.End = Play.Now + 3000;
        // Thirty minutes before the end is ten steps of three minutes, so the ten points span the
        // whole game.
        g.Start = g.End - 1800000;
        g.CurrentState.AtTime = g.End - 6000;
        Play.Boot(g);
        Play.Run(0.05f); // a frame inside the last tick
        // Sleeping until 100 ms past the real end puts the next frame's wall clock after End.
        System.Threading.Thread.Sleep((int)Math.Max(0, g.End - Play.Now) + 100);
        Assert.True(Play.Until(() => Play.Text("ResultText") != null)); // the next frame is past the end
        Assert.Contains(Play.Runner.Game.CurrentState.FinalBalanceFormatted(), Play.Text("ResultText"));
    }

    [Fact]
    public void Job09_StatsPanelShowsTotalsAndNeedle() {
        var g = Play.Saved(0);
        var s = g.CurrentState;
        (s.TotalIncome, s.TotalSpending, s.InterestEarned, s.InterestPaid, s.BankBalance, s.DebtBalance) = (500000, 320000, 1234, 5678, 400000, 100000);
        Play.Boot(g);
        Play.Click("StatsButton");
        Play.Run(2);
        var shown = new[] { "Income", "Expenses", "InterestEarned", "InterestPaid", "Bank", "Debt", "Overall" }.Select(Play.Text);
        // Overall is bank minus debt: 400000 − 100000 = 300000.
        Assert.Equal(new long[] { 500000, 320000, 1234, 5678, 400000, 100000, 300000 }.Select(GameState.FormatCurrency), shown);
        // The dial should read 270 degrees, within three degrees either way.
        Assert.InRange(Play.Find<Transform>("DialNeedle").localEulerAngles.z, 267f, 273f); // at the goal: -90
        Play.Click("CloseButton");
        Play.Run(0.5f);
        Assert.Empty(Object.FindObjectsOfType<SummaryPanel>());
    }

    [Fact]
    public void Job10_SettingsNoSwitchesGameTypeYesResets() {
        Play.Boot(Play.Saved(0));
        var game = Play.Runner.Game;
        Play.Click("SettingsButton");
        Play.Run(0.5f);
        for (int i = 0; i < 4; i++) {
            Play.Click("ResetButton");
            Assert.Equal("Start a new game?", Play.Text("ConfirmText"));
            Play.Click("NoButton");
            Assert.Null(Play.Text("ConfirmText"));
            Assert.Equal(i < 3 ? "" : "Game type: TwoMinuteCycle", Play.Text("ModeText")); // the fourth No switches
        }
        // The switched game type is kept in PlayerPrefs under "GameType".
        Assert.Equal((int)GameType.TwoMinuteCycle, PlayerPrefs.GetInt("GameType"));
        Play.Click("ResetButton");
        Play.Click("YesButton");
        // Yes replaces the game, so the wait is for a runner whose game is a different object.
        Assert.True(Play.Until(() => Play.Runner?.Game != null && Play.Runner.Game != game));
        Assert.Equal(("TwoMinuteGame", -1), (Play.Runner.Game.GetType().Name, Play.Runner.Game.CharacterId));
    }

    [Fact]
    public void Job11_QuitAndStartAgainContinuesTheGame() {
        var dir = Play.Boot();
        Play.Run(2);
        Play.Click("ConfirmButton");
        Play.Run(1);
        var game = Play.Runner.Game;
        // The quit broadcast makes the game save its state to the file in dir.
        Engine.Broadcast("OnApplicationQuit");
        Application.persistentDataPath = dir; // read back from the file, as a new start would
        SceneManager.LoadScene("TitleScene");
        Assert.True(Play.Until(() => Play.Runner?.Game != null && Play.Runner.Game != game));
        var again = Play.Runner.Game;
        // Confirm without Next keeps character 0, and the clock start, the end and the challenge
        // order come back unchanged.
        Assert.Equal((game.ClockStart, game.End, 0), (again.ClockStart, again.End, again.CharacterId));
        Assert.Equal(game.ChoicePoints.Select(p => p.ChallengeId), again.ChoicePoints.Select(p => p.ChallengeId));
        Play.Run(1);
        Assert.Equal(Data.tutorial[0], Play.Text("TutorialText(Clone)")); // the character is not asked again
    }

    [Fact]
    public void Job12_PauseSchedulesRemindersResumeClears() {
        var g = Play.Saved(3, 3);
        Play.Boot(g);
        Play.Run(1);
        Engine.Broadcast("OnApplicationPause", true);
        // Expected delays in seconds: one for each unanswered point, indexes 3 to 9, plus one for
        // the end, eight in all.
        var due = g.ChoicePoints.Skip(3).Select(p => p.ForTime).Append(g.End).Select(t => (t - Play.Now) / 1000.0).ToList();
        Assert.Equal(due.Count, NotificationManager.Scheduled.Count);
        for (int i = 0; i < due.Count; i++) {
            // Each reminder's delay must lie between 1 s below and 3 s above the expected value,
            // in the same order.
            Assert.InRange(NotificationManager.Scheduled[i].Delay.TotalSeconds, due[i] - 1, due[i] + 3);
        }
        Engine.Broadcast("OnApplicationPause", false);
        Assert.Empty(NotificationManager.Scheduled);
    }

    [Fact]
    public void Job13_CameraEasesToPresetAndReportsArrival() {
        Play.Boot(Play.Saved(0));
        Play.Run(2);
        var cam = Camera.main.transform;
        var arrivals = new List<LocationName>();
        CameraParent.OnReachedNewPosition += (o, a) => arrivals.Add(a.CurrentLocationName);
        var from = cam.position;
        var to = CameraParent.GetTransform(LocationName.Reaction);
        CameraParent.MoveToPresetLocation(LocationName.Reaction, 1f);
        Play.Run(0.2f); // a quarter of the way in time: smootherstep gives 0.1035
        // The fraction of the distance covered is compared to three decimals.
        Assert.Equal(0.1035f, Vector3.Distance(from, cam.position) / Vector3.Distance(from, to.position), 3);
        Assert.Empty(arrivals);
        Play.Run(1);
        // Arrival means within 1 mm and 0.1 degrees of the preset.
        Assert.True(Vector3.Distance(to.position, cam.position) < 0.001f && Play.Angle(to.rotation, cam.rotation) < 0.1f);
        Assert.Equal(new[] { LocationName.Reaction }, arrivals);

        arrivals.Clear(); // a second move stops the first: one arrival, once the camera is there
        CameraParent.MoveToPresetLocation(LocationName.Default, 1f);
        Play.Run(0.5f);
        CameraParent.MoveToPresetLocation(LocationName.ChoiceIntro, 1f);
        // The second move starts half way through the first; 0.6 s later it is not finished, and
        // 0.5 s after that it has reported one arrival.
        Play.Run(0.6f);
        Assert.Empty(arrivals);
        Play.Run(0.5f);
        Assert.Equal(new[] { LocationName.ChoiceIntro }, arrivals);

        var bubble = Object.FindObjectOfType<ThoughtBubble>(); // a destroyed bubble leaves the camera's events
        Object.Destroy(bubble.gameObject);
        Engine.RunFrame(0.05f);
        var handlers = CameraParent.OnReachedNewPosition.GetInvocationList().Concat(CameraParent.OnBeganMoveTo.GetInvocationList());
        // Handlers of the destroyed bubble must be gone from both camera events after one frame.
        Assert.DoesNotContain(handlers, h => ReferenceEquals(h.Target, bubble));
    }

    [Fact]
    public void Job14_EffectsRunOnTheStandIns() {
        Play.Boot(Play.Saved(0));
        // The start time is kept for the check, about ten seconds later, that the reminder came on
        // time.
        float start = Time.time;
        var reflection = Play.Find<Camera>("ReflectionCamera");
        var material = Play.Field<Material>(Object.FindObjectOfType<PostProcessing>(), "ppMaterial");
        var cloud = Play.Find<Transform>("Cloud");
        var coin = Play.Find<Transform>("Coin");
        float offset = Play.Field<float>(cloud.GetComponent<Hover>(), "AnimationOffset");
        float spin = Play.Field<Vector3>(coin.GetComponent<RandomRotator>(), "RandomRotation").y;
        var turned = coin.rotation;
        for (int i = 0; i < 10; i++) {
            Play.Run(0.05f);
            // Each frame the cloud's height must be sin(time + offset) × 0.1, to four decimals.
            Assert.Equal(Mathf.Sin(Time.time + offset) * 0.1f, cloud.position.y, 4); // hover
        }
        Assert.InRange(spin, -100f, 100f);
        // Ten frames are 0.5 s, so the coin turns spin × 0.5 degrees about y; spin is therefore
        // degrees per second.
        Assert.True(Play.Angle(Quaternion.Euler(0, spin * 0.5f, 0) * turned, coin.rotation) < 0.1f); // a steady spin about y
        Assert.Equal(-2f, reflection.depth); // reflections render
        Assert.False(material.IsKeywordEnabled("NO_REFLECTIONS"));

        var cam = Camera.main.transform; // gyro: the level device holds the camera at its base pose
        cam.localRotation = Quaternion.Euler(20, 30, 0);
        Play.Run(0.05f);
        Assert.True(Play.Angle(Quaternion.identity, cam.localRotation) < 0.01f);

        var puppet = Object.FindObjectOfType<Marionette>().transform; // strings from anchors to the six limbs
        var springs = puppet.GetComponentsInChildren<SpringJoint>();
        // Seven joints reach six bodies, so one limb hangs from two strings.
        Assert.Equal(7, springs.Length);
        Assert.Equal(6, springs.Select(j => j.connectedBody).Distinct().Count());
        // Each joint's maxDistance must equal its starting distance to its connected body.
        Assert.All(springs, j => Assert.Equal(Vector3.Distance(j.transform.position, j.connectedBody.transform.position), j.maxDistance, 4));
        puppet.position = new Vector3(1, 0, 0);
        Play.Run(0.25f); // pulled back to its rest place at 2 units a second
        // A quarter second at 2 units a second takes x from 1 back to 0.5.
        Assert.Equal(0.5f, puppet.position.x, 3);

        var arm = Play.Find<Renderer>("Arm");
        arm.gameObject.AddComponent<Rigidbody>();
        arm.gameObject.layer = 5;
        Assert.True(Play.Until(() => !arm.enabled)); // physics: the copy shows
        Assert.True(Play.Find<Renderer>("Arm(Clone)").enabled);
        Assert.Equal((5, 0), (arm.gameObject.layer, Play.Find<Renderer>("Arm(Clone)").gameObject.layer)); // the copy collides
        Assert.True(Play.Until(() => NotificationManager.Scheduled.Any(n => n.Title == "Hi there Assembly!")));
        // The reminder must come ten seconds after the test began, within 0.2 s.
        Assert.InRange(Time.time - start, 9.8f, 10.2f);
        Assert.Equal(10, NotificationManager.Scheduled.Last().Delay.TotalSeconds);
        Assert.True(Play.Until(() => arm.enabled)); // blended back to animation

        Assert.False(material.IsKeywordEnabled("NO_REFLECTIONS")); // 20 fps is enough
        // Frames of 0.1 s are 10 fps, and for up to 21 s of them the keyword must turn on.
        Assert.True(Play.Until(() => material.IsKeywordEnabled("NO_REFLECTIONS"), 21, 0.1f));
        // When reflections are dropped, the reflection camera's game object is switched off.
        Assert.False(reflection.gameObject.activeSelf);
    }

    [Fact]
    public void Job14_LowFpsWithoutReflectionCamera() {
        Play.Boot(Play.Saved(0));
        var post = Object.FindObjectOfType<PostProcessing>();
        // The private reflectionCamera is cleared, so the low-fps handler must still set the
        // keyword without a camera.
        typeof(PostProcessing).GetField("reflectionCamera", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(post, null);
        AdaptiveQuality.OnFpsTooLow(null, EventArgs.Empty);
        Assert.True(Play.Field<Material>(post, "ppMaterial").IsKeywordEnabled("NO_REFLECTIONS"));
    }

    [Fact]
    public void Job14_AverageMinMaxKeepsRunningValues() {
        var a = new AverageMinMax();
        foreach (var v in new[] { 4f, -2f, 7f, 3f }) {
            a.Add(v);
        }
        // For 4, -2, 7 and 3 the average is 12 / 4 = 3, the minimum is -2 and the maximum is 7.
        Assert.Equal((3f, -2f, 7f), (a.average, a.min, a.max));
    }
}
