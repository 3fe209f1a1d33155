/*
 * Shows one GoalData at a time as an animated card with a numbered label. Next and Prev wrap the
 * index, mark the old card to be destroyed, and build a new card that enters from the matching
 * side. The old card's animation event reaches OnAnimationOut, which destroys it. Confirm sends
 * the chosen id to tracking and GoalChosen, then removes the carousel. Initialize must run before
 * the arrow buttons do anything, since they return while currentMember is null.
 */
using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

public class GoalCarousel : MonoBehaviour {
	
	public GameObject m_NumberContainer;
	public GameObject m_NumberText;
	public GameObject m_CarouselMember;
	/// <summary>
	/// Zero-based index into Goals; the label shows it plus one.
	/// </summary>
	private int CurrentGoal = 0;
	
	public GameObject m_NextButton;
	public GameObject m_PrevButton;
	public GameObject m_ConfirmButton;
	
	private GoalData[] Goals;
	private GameObject currentMember;
	private GameObject currentNumber;
	
	
	public System.EventHandler<GoalChoiceArgs> GoalChosen = (a,b) => {};
	
	void Start () {
		m_NextButton.GetComponent<Button>().onClick.AddListener(NextGoal);
		m_PrevButton.GetComponent<Button>().onClick.AddListener(PrevGoal);
		m_ConfirmButton.GetComponent<Button>().onClick.AddListener(Confirm);
		// Activate only queues the request; ElroroButton applies it on its next Update.
		m_ConfirmButton.GetComponent<ElroroButton>().Activate();
		m_NumberText.SetActive(false);
	}

	public void Initialize(GoalData[] goals) {
		this.Goals = goals;
		// An empty goals array throws here.
		Debug.Log(goals[0].title);
		this.currentMember = CreateNewMember(CurrentGoal,0);
		this.currentNumber = GameObject.Instantiate(m_NumberText, m_NumberContainer.transform, false);
		this.currentNumber.SetActive(false);
		UpdateGoalNumber();
	}
	
	private GameObject CreateNewMember(int idx, int direction) {
		GameObject member = GameObject.Instantiate(m_CarouselMember, this.transform, false);
		CarouselMember csm = member.GetComponent<CarouselMember>();
		// The card is filled from Goals[CurrentGoal], so callers update CurrentGoal before
		// calling.
		csm.Initialize(Goals[CurrentGoal]);
		member.SetActive(true);
		Animator anim = member.GetComponent<Animator>();
		// Direction 0 builds the card in the centre. For ±1, StartPos sets the side it enters
		// from. NextGoal passes 1 and sends the old card to EndPos -1, and PrevGoal does the
		// reverse.
		if (direction == 0) {
			anim.SetBool("BuildCenter", true);
		} else {
			anim.SetInteger("StartPos", direction);
			anim.SetBool("BuildCenter", true);
		}
		// Evaluates the Animator at once, so the new parameters apply before the card is first
		// drawn.
		anim.Update(0);
		// Every card is subscribed, but OnAnimationOut destroys only cards flagged shouldDestroy.
		member.GetComponent<CarouselMember>().AnimationTrigger += OnAnimationOut;
		return member;
	}
	
	private void NextGoal() {
		if(currentMember == null) {
			return;
		}
		CurrentGoal++;
		// Wraps forward: with 3 goals the index goes 2 to 3, then to 0.
		if(CurrentGoal >= Goals.Length) {
			CurrentGoal = 0;
		}
		currentMember.GetComponent<Animator>().SetInteger("EndPos", -1);
		currentMember.GetComponent<CarouselMember>().shouldDestroy = true;
		currentMember = CreateNewMember(CurrentGoal,1);
		UpdateGoalNumber();
	}
	
	private void PrevGoal() {
		if(currentMember == null) {
			return;
		}
		CurrentGoal--;
		if(CurrentGoal < 0) {
			// Wraps backward: 0 goes to -1, then to Goals.Length - 1.
			CurrentGoal = Goals.Length -1;
		}
		currentMember.GetComponent<Animator>().SetInteger("EndPos", 1);
		currentMember.GetComponent<CarouselMember>().shouldDestroy = true;
		currentMember = CreateNewMember(CurrentGoal,-1);
		UpdateGoalNumber();
	}
	
	private void UpdateGoalNumber() {
		currentNumber.GetComponent<Animator>().SetBool("Out", true);
		// The template is never destroyed. Each old label gets 0.5 s to play its Out animation.
		if(currentNumber != m_NumberText) {
			Destroy(currentNumber, 0.5f);
		}
		currentNumber = GameObject.Instantiate(m_NumberText, m_NumberContainer.transform, false);
		// CurrentGoal 0 shows "1".
		currentNumber.GetComponent<Text>().text = string.Format("{0}", (CurrentGoal + 1));
		currentNumber.SetActive(true);
	}
	
	private void Confirm() {
		Elroro.Tracking.SendEvent("challenge","choose_goal",Goals[CurrentGoal].id.ToString());
		GoalChosen(this, new GoalChoiceArgs(Goals[CurrentGoal].id));
		// The 0.5 s delay lets exit animations play after GoalChosen listeners have run.
		GameObject.Destroy(this.gameObject,0.5f);
	}
	
	public void OnAnimationOut(object sender, System.EventArgs e) {
		var member = sender as CarouselMember;
		if(member != null && member.shouldDestroy) {
			Debug.LogFormat("destroying carousel member", member, member == currentMember ? "" : " not");
			GameObject.Destroy(member.gameObject);
		}
	}
	
	void Update () {
		
	}
}
