/*
 * Settings panel with a confirmed reset and a close button. Initialize must supply the StateRunner
 * before the reset can run.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour {

	public Button m_ResetButton;
	public Button m_CloseButton;
	public GameObject m_ResetConfirmPanel;
	public Button m_ResetYesButton;
	public Button m_ResetNoButton;

	int NoCount = 0;

	public Text m_ModeDebugText;

	StateRunner Runner;
	
	public System.EventHandler OnClose = (a,b) => {};

	public void Initialize(StateRunner _runner) {
		Runner = _runner;
	}
	void Start () {
		Elroro.Tracking.SendEvent("navigation","settings",null);
		m_ResetButton.onClick.AddListener(ShowResetConfirm);
		m_ResetYesButton.onClick.AddListener(OnReset);
		m_ResetNoButton.onClick.AddListener(HideResetConfirm);
		m_CloseButton.onClick.AddListener(Close);
	}
	
	void Update () {
		
	}
	
	void ShowResetConfirm() {
		m_ResetConfirmPanel.SetActive(true);
	}
	
	void HideResetConfirm() {
		m_ResetConfirmPanel.SetActive(false);
		NoCount++;
		// The fourth "No" press (NoCount reaches 4) cycles the game type and starts the count
		// again.
		if(NoCount > 3) {
			NoCount = 0;
			SwitchToNextMode();
		}
		
	}

	void SwitchToNextMode() {
		GameType mode = GameParamsLoader.SwitchToNextGameType();
		m_ModeDebugText.text = "Game type: " + mode.ToString();
		Debug.Log(m_ModeDebugText.text);
	}
	
	void OnReset() {
		Elroro.Tracking.SendEvent("module","reset",null);
		Runner.Reset();
	}
	
	void OnSave() {
		Runner.SaveNow();
	}
	
	public void Close() {
		Elroro.Tracking.SendEvent("module","close",null);
		// Listeners hear OnClose before the exit animation. The object is destroyed 0.25 s later.
		this.OnClose(this,null);
		// The exit Animator sits on the first child.
		Transform t = this.gameObject.transform.GetChild(0);
		var animator = t.GetComponent<Animator>();
		animator.SetTrigger("Out");
		GameObject.Destroy(this.gameObject, 0.25f);
	}
	
}
