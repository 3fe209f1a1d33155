/*
 * Builds the title and main scenes in code and hands their builders to Engine by name, so a scene
 * is made only when it is loaded. Each builder creates GameObjects, adds components, fills their
 * fields by reflection, and gives animators controllers whose clips send animation events after
 * set delays. BuildMain first makes templates under an inactive Prefabs object, then the live
 * objects that hold references to them, so a template must exist before whatever receives it.
 * Every value passed for a field must match that field's type, or SetValue throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

// What the scene and prefab files held, built in code: objects, components, wired fields, animator clips.
public static class Scenes
{
	/// <summary>
	/// These flags reach instance fields, public and private, so private serialized fields can be
	/// filled; GetField with them still does not find a private field declared in a base class of
	/// T, and gives null there.
	/// </summary>
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static void Register()
	{
		Engine.RegisterScene("TitleScene", BuildTitle);
		Engine.RegisterScene("MainScene", BuildMain);
	}

	/// <summary>
	/// worldPositionStays is false, so the child keeps its local position rather than its world
	/// position.
	/// </summary>
	static GameObject Go(string name, GameObject parent, params Type[] types)
	{
		var go = new GameObject(name, types);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject Ui(string name, GameObject parent, params Type[] types)
	{
		// RectTransform goes first in the type list, so every UI object has one.
		return Go(name, parent, types.Prepend(typeof(RectTransform)).ToArray());
	}

	// Adds T and sets its fields by name: Add<T>(go, "field", value, ...).
	static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		// The fields array holds name/value pairs: Add<EndScreen>(go, "m_ResultText", t) sets
		// m_ResultText to t. An odd count reads past the end and throws, and an unknown name gives
		// a null FieldInfo, which throws too.
		T c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
			typeof(T).GetField((string)fields[i], Fields).SetValue(c, fields[i + 1]);
		return c;
	}

	static void Sounds(object o, AudioClip clip)
	{
		// Only fields whose type is exactly AudioClip get the clip; arrays and lists of clips are
		// left alone.
		foreach (FieldInfo f in o.GetType().GetFields(Fields).Where(f => f.FieldType == typeof(AudioClip)))
			f.SetValue(o, clip);
	}

	static Text Txt(string name, GameObject parent, string text = "")
	{
		Text t = Ui(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Button Btn(string name, GameObject parent, string label)
	{
		Button b = Ui(name, parent, typeof(Button)).GetComponent<Button>();
		// The label Text sits on the button's own object, where Player.Look finds it.
		b.gameObject.AddComponent<Text>().text = label;
		return b;
	}

	static ElroroButton EBtn(string name, GameObject parent, string label, ButtonType type = ButtonType.Primary)
	{
		GameObject go = Btn(name, parent, label).gameObject;
		// The Animator is given no controller, so setting its parameters plays nothing.
		go.AddComponent<Animator>();
		return Add<ElroroButton>(go, "Type", type);
	}

	static Animator Anim(GameObject go, RuntimeAnimatorController controller)
	{
		// Reuses an Animator added earlier, for example through the type list given to Ui, so an
		// object never gets a second one.
		Animator a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
		a.runtimeAnimatorController = controller;
		return a;
	}

	static RuntimeAnimatorController Ctrl(params AnimationClip[] clips)
	{
		var c = new RuntimeAnimatorController();
		c.clips.AddRange(clips);
		return c;
	}

	/// <summary>
	/// A null parameter makes the clip play once when the animator is first enabled. Otherwise a
	/// trigger plays it every time; any other change of the parameter plays it if value is null, or
	/// only when the parameter changes to value.
	/// </summary>
	static AnimationClip Clip(string parameter, object value, params AnimationEvent[] events)
	{
		return new AnimationClip { parameter = parameter, value = value, events = events.ToList() };
	}

	static AnimationClip While(AnimationClip clip, string parameter, object value)
	{
		// The clip then plays only if that parameter currently equals the value, so one trigger
		// can pick among several clips.
		clip.whileParameter = parameter;
		clip.whileValue = value;
		return clip;
	}

	static AnimationEvent Ev(float time, string function, object arg = null)
	{
		// An int goes to intParameter and a string to stringParameter; the receiver gets the
		// string when its one parameter is a string, and the int otherwise.
		return new AnimationEvent { time = time, functionName = function, intParameter = arg is int i ? i : 0, stringParameter = arg as string };
	}

	static void BuildTitle()
	{
		// Title screen: camera and titles under the parent that is switched off after the build-out
		GameObject parent = Go("SceneParent", null);
		GameObject camera = Go("Camera", parent, typeof(Camera));
		GameObject titles = Go("Titles", parent, typeof(Titles));
		// The first clip has no parameter, so OnBuildIn arrives 0.5 s after the animator starts;
		// setting Out to true sends OnStartBuildOut at once and OnEndBuildOut 0.5 s later.
		Anim(titles, Ctrl(Clip(null, null, Ev(0.5f, "OnBuildIn")), Clip("Out", true, Ev(0f, "OnStartBuildOut"), Ev(0.5f, "OnEndBuildOut"))));
		// The controller is kept outside SceneParent, so switching that parent off leaves the
		// controller running.
		GameObject controller = Go("TitleSceneController", null);
		// The SceneDataExchange is added to the controller's own object inside the argument list,
		// before TitleSceneController is added.
		Add<TitleSceneController>(controller, "TitleScript", titles.GetComponent<Titles>(), "Camera", camera.GetComponent<Camera>(),
			"Exchange", controller.AddComponent<SceneDataExchange>(), "SceneParent", parent);
	}

	static void BuildMain()
	{
		// One Material and one AudioClip are shared by everything in the scene; ElroroMoods and
		// PostProcessing get the same material.
		var material = new Material();
		var sound = new AudioClip();
		GameObject prefabs = Go("Prefabs", null);
		// Prefabs is switched off before anything is added, so the templates under it never run as
		// live objects.
		prefabs.SetActive(false);

		// Characters: five main and five reaction characters, reaction props
		RuntimeAnimatorController mainController = Ctrl(
			Clip("Intro", null, Ev(0f, "IntroAnimationStarted"), Ev(1f, "IntroAnimationFinished")),
			Clip("PopOut", null, Ev(0f, "PopOutStarted"), Ev(0.5f, "PopOutFinished")),
			Clip("PopIn", null, Ev(0f, "PopInStarted")),
			Clip("PopHead", null, Ev(0f, "HeadPopStarted"), Ev(0.3f, "HeadPop")),
			Clip("Selected", null, Ev(0f, "SelectedAnimationStarted")),
			Clip("Waiting", null, Ev(1f, "WaitingAnimationFinished")));
		// Three Outcome clips share one trigger, and While keeps only the one matching the Mood
		// integer; its event passes the mood, so with Mood 1, OutcomeAnimationStarted gets 1.
		for (int mood = 0; mood < 3; mood++)
			mainController.clips.Add(While(Clip("Outcome", null, Ev(0f, "OutcomeAnimationStarted", mood)), "Mood", mood));
		var soundIds = new[] { ReactionAnimationId.WaveA, ReactionAnimationId.SadPhone, ReactionAnimationId.Flowers };
		// The ungated Reaction clip plays on every Reaction trigger and sends
		// ReactionAnimationFinished after 1 s. Each clip added below plays only when ReactionAnim
		// equals its id, and sends SoundEvent 0.2 s in with the text (int)id followed by ":0".
		RuntimeAnimatorController reactionController = Ctrl(Clip("Reaction", null, Ev(1f, "ReactionAnimationFinished")));
		foreach (ReactionAnimationId id in soundIds)
			reactionController.clips.Add(While(Clip("Reaction", null, Ev(0.2f, "SoundEvent", (int)id + ":0")), "ReactionAnim", (int)id));
		// There are two prop lists, in the order of the animationIds given to each reaction below;
		// only the first has a static prop.
		var props = new[]
		{
			new ReactionCharacterAnimation.PropPrefabList { propAnimations = new[] { Go("FlowersProp", prefabs, typeof(ReactionAnimationProp)).GetComponent<ReactionAnimationProp>() }, staticProps = Go("Vase", prefabs) },
			new ReactionCharacterAnimation.PropPrefabList { propAnimations = new[] { Go("BallProp", prefabs, typeof(ReactionAnimationProp)).GetComponent<ReactionAnimationProp>() } }
		};
		var mains = new MainCharacterAnimation[5];
		var reactions = new ReactionCharacterAnimation[5];
		// All five main templates share one controller, and all five reaction templates share
		// another plus the same props array, so changing either controller or the array changes
		// all of them.
		for (int i = 0; i < 5; i++)
		{
			GameObject main = Go("MainCharacter" + i, prefabs);
			mains[i] = Add<MainCharacterAnimation>(main);
			Sounds(mains[i], sound);
			Anim(main, mainController);
			GameObject reaction = Go("ReactionCharacter" + i, prefabs);
			// The three ReactionSounds arrays run in parallel, with one entry per sound id at the
			// same index.
			Add<ReactionSounds>(reaction, "animationIds", soundIds, "audioClips", soundIds.Select(id => new ReactionSounds.AudioList { audio = new[] { sound } }).ToArray(),
				"oneShots", soundIds.Select(id => sound).ToArray());
			reactions[i] = Add<ReactionCharacterAnimation>(reaction, "animationIds", new[] { ReactionAnimationId.Flowers, ReactionAnimationId.KeepyUppy }, "propPrefabs", props);
			Anim(reaction, reactionController);
		}

		// Challenge intro and answers
		GameObject intro = Ui("ChallengeIntro", prefabs, typeof(Animator));
		GameObject progress = Ui("ProgressPanel", intro);
		GameObject scroller = Ui("Scroller", progress);
		// Ten pills are laid 50 units apart: Pill1 at x 0, Pill10 at x 450.
		for (int i = 0; i < 10; i++)
			Ui("Pill" + (i + 1), scroller, typeof(Image)).transform.localPosition = new Vector3(50f * i, 0f, 0f);
		Add<ChallengeIntro>(intro, "m_QuestionText", Txt("QuestionText", intro), "m_NumberText", Txt("NumberText", intro),
			"m_ProgressPanel", Add<ProgressPanel>(progress, "Scroller", scroller), "m_ContinueButton", EBtn("ContinueButton", intro, "Continue", ButtonType.Forward));
		GameObject questions = Ui("ChallengeQuestions", prefabs);
		// The answer button is a template, switched off and handed to ChallengeQuestions.
		GameObject answer = EBtn("Answer", questions, "").gameObject;
		answer.SetActive(false);
		Add<ChallengeQuestions>(questions, "m_AnswerTemplate", answer);

		// Overlay prefabs: character choice, tutorial, goal carousel, reaction alert, end screen, stats and settings panels
		GameObject choose = Ui("ChooseCharacter", prefabs);
		GameObject assemble = Ui("Assemble", choose);
		// AssembleAnimationFinished arrives 1 s after this animator starts, with no parameter
		// needed.
		Anim(assemble, Ctrl(Clip("Assemble", null, Ev(1f, "AssembleAnimationFinished"))));
		GameObject characters = Ui("Characters", choose, typeof(Animator));
		// CharacterChoice is added to the same object within the argument list, so it exists
		// before ChooseCharacter is added.
		Add<ChooseCharacter>(choose, "m_CharacterChoice", Add<CharacterChoice>(choose, "assembleAnimator", assemble.GetComponent<Animator>(), "chooseAnimator", characters.GetComponent<Animator>()),
			"m_NextButton", Btn("NextButton", choose, "Next"), "m_ConfirmButton", EBtn("ConfirmButton", choose, "Choose", ButtonType.Forward));

		GameObject tutorial = Ui("Tutorial", prefabs);
		GameObject tutorialText = Ui("TutorialText", tutorial, typeof(Text), typeof(Animator));
		// The tutorial text is a template with its own Text and Animator, and it stays switched
		// off.
		tutorialText.SetActive(false);
		Add<Tutorial>(tutorial, "m_ContinueButton", EBtn("ContinueButton", tutorial, "Continue", ButtonType.Forward), "m_TextTemplate", tutorialText, "ChallengeIntroPrefab", intro);

		GameObject member = Ui("CarouselMember", prefabs);
		// Setting EndPos sends OnBuiltOut to the member 0.5 s later.
		Anim(member, Ctrl(Clip("EndPos", null, Ev(0.5f, "OnBuiltOut"))));
		Add<CarouselMember>(member, "m_TitleText", Txt("GoalTitle", member), "m_DescriptionText", Txt("GoalDescription", member), "m_TargetText", Txt("GoalTarget", member));
		GameObject carousel = Ui("ChooseGoal", prefabs);
		GameObject numbers = Ui("NumberContainer", carousel);
		GameObject number = Ui("GoalNumber", numbers, typeof(Text), typeof(Animator));
		number.SetActive(false);
		// Here the buttons are passed as GameObjects, not as Button components.
		Add<GoalCarousel>(carousel, "m_NumberContainer", numbers, "m_NumberText", number, "m_CarouselMember", member,
			"m_NextButton", Btn("NextButton", carousel, "Next").gameObject, "m_PrevButton", Btn("PrevButton", carousel, "Previous").gameObject,
			"m_ConfirmButton", EBtn("ConfirmButton", carousel, "Confirm", ButtonType.Forward).gameObject);

		GameObject alert = Ui("Reaction", prefabs);
		Add<ReactiveAlert>(alert, "m_TextField", Txt("ReactionText", alert), "m_DismissButton", EBtn("DismissButton", alert, "OK", ButtonType.Dismiss));
		GameObject end = Ui("EndScreen", prefabs);
		Add<EndScreen>(end, "m_ResultText", Txt("ResultText", end), "m_RestartButton", EBtn("RestartButton", end, "Restart"));

		GameObject stats = Ui("StatsPanel", prefabs);
		GameObject statsPanel = Ui("Panel", stats, typeof(Image), typeof(Animator));
		// NeedleRange runs from 90 at 0 to -90 at 1; with the stub's Evaluate, 0.5 gives 0 and
		// 0.25 gives 61.875.
		Add<SummaryPanel>(stats, "m_Panel", statsPanel.GetComponent<Image>(), "m_CloseButton", Btn("CloseButton", statsPanel, "Close"),
			"IncomeVal", Txt("Income", statsPanel), "ExpensesVal", Txt("Expenses", statsPanel), "InterestPVal", Txt("InterestEarned", statsPanel),
			"InterestNVal", Txt("InterestPaid", statsPanel), "BankVal", Txt("Bank", statsPanel), "DebtVal", Txt("Debt", statsPanel),
			"OverallVal", Txt("Overall", statsPanel), "DialNeedle", Ui("DialNeedle", statsPanel), "NeedleRange", AnimationCurve.EaseInOut(0f, 90f, 1f, -90f));
		GameObject settings = Ui("SettingsPanel", prefabs);
		GameObject settingsPanel = Ui("Panel", settings, typeof(Animator));
		Button reset = Btn("ResetButton", settingsPanel, "Reset");
		GameObject confirm = Ui("ResetConfirm", settingsPanel);
		Txt("ConfirmText", confirm, "Start a new game?");
		Add<SettingsPanel>(settings, "m_ResetButton", reset, "m_ResetConfirmPanel", confirm, "m_ResetYesButton", Btn("YesButton", confirm, "Yes"),
			"m_ResetNoButton", Btn("NoButton", confirm, "No"), "m_CloseButton", Btn("CloseButton", settingsPanel, "Close"), "m_ModeDebugText", Txt("ModeText", settingsPanel));
		// The confirm panel is switched off only after SettingsPanel holds it, so the reset prompt
		// starts hidden.
		confirm.SetActive(false);

		// Camera rig with post-processing and gyro
		GameObject cameraParent = Go("CameraParent", null);
		// CameraEase maps 0 to 0 and 1 to 1 along an ease curve.
		Add<CameraParent>(cameraParent, "CameraEase", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), "DefaultEase", Ease.SmootherStep, "CurveTriggerTime", 0.9f);
		GameObject camera = Go("MainCamera", cameraParent, typeof(Camera), typeof(GyroBehaviour));
		// MainCamera is the tag Unity's Camera.main looks up.
		camera.tag = "MainCamera";
		// The reflection camera is a sibling of the main camera under CameraParent, not a child of
		// it.
		Add<PostProcessing>(camera, "ppMaterial", material, "reflectionCamera", Go("ReflectionCamera", cameraParent, typeof(Camera)).GetComponent<Camera>());
		Add<AdaptiveQuality>(Go("AdaptiveQuality", null), "lowerFpsLimit", 20f);
		Go("Notifications", null, typeof(Notifications));

		// Characters' stage, interaction canvas, overlay with debug text, timer and navigation
		GameObject stage = Go("StatusUpdate", null);
		// StatusUpdate gets the template arrays and two empty spawn points under its own object.
		StatusUpdate statusUpdate = Add<StatusUpdate>(stage, "mainCharacterAnimationPrefabs", mains, "reactionCharacterAnimationPrefabs", reactions,
			"MainCharacterSpawnParent", Go("MainCharacterSpawn", stage).transform, "ReactionCharacterSpawnParent", Go("ReactionCharacterSpawn", stage).transform);
		GameObject interaction = Go("Interaction", null);
		Add<Interaction>(interaction, "m_CanvasParent", Ui("InteractionCanvas", interaction), "m_ChallengeIntroPrefab", intro, "m_ChallengeChoicesPrefab", questions);
		GameObject overlay = Ui("OverlayCanvas", null);
		Text debug = Txt("DebugText", overlay);
		GameObject timer = Ui("TimerPanel", overlay, typeof(Animator));
		GameObject caption = Txt("CaptionText", timer, "Warm-up done! Next challenge in").gameObject;
		caption.SetActive(false);
		TimerPanel timerPanel = Add<TimerPanel>(timer, "TimeText", Txt("TimeText", timer), "CaptionText", caption);

		// Game controller and state runner
		GameObject game = Go("GameController", null);
		// The one StateRunner is shared by GameController and ElroroMoods, and it writes to the
		// overlay's debug text.
		StateRunner runner = Add<StateRunner>(game, "m_DebugText", debug);
		GameController controller = Add<GameController>(game, "overlayParent", overlay, "statusUpdate", statusUpdate, "interaction", interaction.GetComponent<Interaction>(),
			"runner", runner, "ChooseCharacterPrefab", choose, "ChooseGoalPrefab", carousel, "ReactionPrefab", alert, "TutorialPrefab", tutorial,
			"EndScreenPrefab", end, "TimerPanel", timerPanel);
		Add<ElroroMoods>(Go("ElroroMoods", null), "m_Runner", runner, "m_Material", material);

		GameObject nav = Ui("PersistentNav", overlay, typeof(AudioSource));
		// The Stats and Settings triggers call their callbacks 0.25 s after being set.
		Anim(nav, Ctrl(Clip("Stats", null, Ev(0.25f, "ShowStatsCallback")), Clip("Settings", null, Ev(0.25f, "ShowSettingsCallback"))));
		// These buttons are not handed to PersistentNav here; it gets only the controller, the two
		// panel templates and the utility panel.
		Btn("StatsButton", nav, "Stats");
		Btn("SettingsButton", nav, "Settings");
		// Sounds runs on the PersistentNav that Add returns, filling its AudioClip fields with the
		// shared clip.
		Sounds(Add<PersistentNav>(nav, "m_GameController", controller, "m_StatsPanelPrefab", stats, "m_SettingsPanelPrefab", settings, "m_UtilityPanel", Ui("UtilityPanel", nav)), sound);
		Add<ThoughtBubble>(Go("ThoughtBubble", null, typeof(Animator), typeof(ParticleSystem)), "m_GameController", controller);

		// Effects: decorations, marionette, physics/animation blending rig, test notification
		GameObject decorations = Go("Decorations", null);
		Add<Hover>(Go("Cloud", decorations), "AnimationScale", 0.1f);
		Go("Coin", decorations, typeof(RandomRotator));
		GameObject puppet = Go("Puppet", null);
		var limbs = new List<object>();
		string[] names = { "head", "body", "leftHand", "rightHand", "leftFoot", "rightFoot" };
		for (int i = 0; i < names.Length; i++)
		{
			GameObject limb = Go(names[i], puppet, typeof(Rigidbody));
			// Positions follow the index: x is -0.5 for even and 0.5 for odd, and y drops one per
			// pair by integer division, so head is at (-0.5, -1), rightHand at (0.5, -2) and
			// rightFoot at (0.5, -3).
			limb.transform.localPosition = new Vector3(i % 2 - 0.5f, -1f - i / 2, 0f);
			// limbs holds name and Rigidbody pairs for Add, so Marionette needs a field named
			// after each limb.
			limbs.Add(names[i]);
			limbs.Add(limb.GetComponent<Rigidbody>());
		}
		Add<Marionette>(puppet, limbs.ToArray());
		GameObject rig = Go("Rig", null, typeof(Animator));
		GameObject arm = Go("Arm", rig, typeof(Renderer));
		Go("Hand", arm, typeof(Renderer)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
		// The blender is added before BlendingTester, which receives it; the arm is its only
		// substitution.
		Add<BlendingTester>(rig, "blender", Add<PhysicsAnimationBlender>(rig, "substitutions", new[] { arm.transform }, "animator", rig.GetComponent<Animator>()));
		Go("NotificationTesting", null, typeof(NotifcationTesting));
	}
}
