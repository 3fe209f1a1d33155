/*
 * Displays income, spending, interest and balances from a StateRunner's current GameState, plus a
 * dial needle set against the goal. The runner's UpdateEvent and Initialize only store the state
 * and set NeedsUpdate. Update then redraws the fields once per flag and moves the needle every
 * frame. Close unsubscribes from the runner and destroys the panel after its exit animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class SummaryPanel : MonoBehaviour {

	private GameState m_GameState;
	private bool NeedsUpdate;
	public Image m_Panel;
	public Button m_CloseButton;

	StateRunner runner;

	[SerializeField]
	private Text IncomeVal;
	[SerializeField]
	private Text ExpensesVal;
	[SerializeField]
	private Text InterestPVal;
	[SerializeField]
	private Text InterestNVal;
	[SerializeField]
	private Text BankVal;
	[SerializeField]
	private Text DebtVal;
	[SerializeField]
	private Text OverallVal;

	[SerializeField]
	private GameObject DialNeedle;
	[SerializeField]
	private AnimationCurve NeedleRange;
	float NeedleTargetRotZ;

	public void Initialize(StateRunner _runner) {
		runner = _runner;
		if(runner != null) {
			m_GameState = runner.CurrentState();
		} else {
			Debug.LogError("Couldn't find a StateRunner");
			// A null runner closes the panel at once, and Close then skips the unsubscribe.
			Close();
			return;
		}
			
		if(runner != null) {
			Debug.Log("binding to runner");
			runner.UpdateEvent += OnUpdate;
			SetGameState(runner.CurrentState());
			
		}
	}
	
	public System.EventHandler CloseEvent = (a,b) => {};


	// Use this for initialization
	void Start () {
		Elroro.Tracking.SendEvent("navigation","balance",null);
		if(runner != null) {
			SetGameState(runner.CurrentState());
		}
		
		m_CloseButton.onClick.AddListener(Close);
	}
	
	void OnUpdate(object sender, SimpleUpdate e) {
		SetGameState(runner.CurrentState());
	}
	
	void SetGameState(GameState g) {
		// Several updates within one frame still cause only one redraw.
		NeedsUpdate = true;
		m_GameState = g;
	}
	
	static void SetCurrencyField(Text f, long cents) {
		f.text = GameState.FormatCurrency(cents);
	}
	
	static Color GreenColor = new Color(0.2f, 0.7f, 0.1f);
	static Color RedColor = new Color(0.7f, 0.2f, 0.1f);
	static Color FadeGreenColor = Color.Lerp(GreenColor, Color.white, 0.35f);
	static Color FadeRedColor = Color.Lerp(RedColor, Color.white, 0.35f);
	
	static void ColorByBalance(Text field, double val) {
		if(val > 0) {
			field.color = FadeGreenColor;
		} else if(val < 0) {
			field.color = FadeRedColor;
		} else {
			field.color = Color.gray;
		}
	}

	void Update () {
		if(NeedsUpdate) {
			NeedsUpdate = false;
			Elroro.Data.GoalData goal = runner.GetGoal();
			if(goal != null)
				SetNeedleTarget(m_GameState.FinalBalance(), runner.GetGoal().target);
			else {
				// With no goal, the ratio is 0 / 1 = 0.
				SetNeedleTarget(0, 1);
			}
			SetCurrencyField(IncomeVal, m_GameState.TotalIncome);
			SetCurrencyField(ExpensesVal, m_GameState.TotalSpending);
			SetCurrencyField(InterestPVal, m_GameState.InterestEarned);
			SetCurrencyField(InterestNVal, m_GameState.InterestPaid);
			SetCurrencyField(BankVal, m_GameState.BankBalance);
			SetCurrencyField(DebtVal, m_GameState.DebtBalance);
			SetCurrencyField(OverallVal, m_GameState.FinalBalance());
		}
		
		UpdateNeedleRotation();
	
	}
	
	void SetNeedleTarget(long currentBalance, long goalBalance) {
		// Balance 500 against goal 1000 gives 0.5, which NeedleRange maps to a target Z rotation.
		var percent = (double)currentBalance / goalBalance;
		NeedleTargetRotZ = NeedleRange.Evaluate((float)percent);
	}
	
	void UpdateNeedleRotation() {
		var xfm = ((RectTransform)DialNeedle.transform);
		if(xfm != null) {
			var angles = xfm.localEulerAngles;
			float curRotZ = angles.z;
			// localEulerAngles.z reads from 0 to 360, so 350 becomes -10, and the lerp moves
			// through zero instead of swinging round.
			if(curRotZ > 90f)
				curRotZ -= 360f;
			// Jitter of up to ±2.5 degrees each frame keeps the needle trembling around its
			// target.
			var rand = Random.Range(-2.5f, 2.5f);
			var desiredRotZ = NeedleTargetRotZ + rand;
			// Covers deltaTime × 3 of the gap each frame, about 5% at 60 fps.
			var lerped = curRotZ + (desiredRotZ - curRotZ) * Time.deltaTime * 3f; 
			angles.z = lerped;
			xfm.localEulerAngles = angles;
		}
	}
	
	public void Close() {
		// Raised first, so listeners clear their references before destruction.
		CloseEvent(this, null);
		Debug.Log("calling close");
		if(this.runner != null)
			this.runner.UpdateEvent -= OnUpdate;
		var animator = m_Panel.GetComponent<Animator>();
		animator.SetTrigger("Out");
		GameObject.Destroy(this.gameObject, 0.25f);
	}
}
