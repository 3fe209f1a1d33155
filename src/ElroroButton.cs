/*
 * Wraps a UI Button and its Animator. Start sends the serialized ButtonType to the Animator's
 * "Type" integer and hooks the click. A click fires the "Triggered" animation, raises Clicked,
 * disables the button and plays any attached AudioSource. Activation takes two steps: Activate
 * only sets a flag, and Update applies it through _Activate on the next frame. Reset re-arms the
 * button for another round.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElroroButton : MonoBehaviour {

	private Button m_Button;
	private Animator m_BaseAnimator;

	[SerializeField]
	private ButtonType Type;

	bool NeedsActivation = false;
	bool IsActive = false;

	public System.EventHandler Clicked = (a,b) => {};
	
	public void SetButtonType(ButtonType t) {
		this.Type = t;
	}

	// Use this for initialization
	void Start () {
		m_Button = GetComponent<Button>();
		m_BaseAnimator = GetComponent<Animator>();
		m_BaseAnimator.SetInteger("Type", (int)this.Type);

		m_Button.onClick.AddListener(OnClick);
		
	}
	
	// Animator will call this
	void OnBuiltIn() {
	}
	
	void OnClick() {
		m_BaseAnimator.SetTrigger("Triggered");
		Clicked(this, null);
		// Disabling here blocks repeat clicks until _Activate or Reset turns the button back on.
		SetEnabled(false);
		AudioSource source = this.GetComponent<AudioSource>();
		if(source != null) {
			source.Play();
		}
	}
	
	void OnBuiltOut() {
		
	}
	
	public void Activate() {
		// Callable before Start has fetched the Animator, because the real work waits for Update.
		NeedsActivation = true;
	}
	
	public void _Activate() { 
		// IsActive stops the "Active" trigger from firing twice until Reset clears it.
		if(IsActive) {
			return;
		}
		SetEnabled(true);
		m_BaseAnimator.ResetTrigger("Deactivated");
		m_BaseAnimator.SetTrigger("Active");
		IsActive = true;
	}
	
	public void Reset() {
		IsActive = false;
		SetEnabled(true);
		// The "Deactivated" trigger is set unless both the current and the next state are tagged
		// "out".
		if(!(m_BaseAnimator.GetCurrentAnimatorStateInfo(0).IsTag("out") && m_BaseAnimator.GetNextAnimatorStateInfo(0).IsTag("out")))
			m_BaseAnimator.SetTrigger("Deactivated");
		m_BaseAnimator.SetInteger("Type", (int)this.Type);
	}
	
	public void SetEnabled(bool yn) {
		m_Button.interactable = yn;
		m_Button.enabled = yn;
	}
	
	// Update is called once per frame
	void Update () {
		if(NeedsActivation) {
			_Activate();
			NeedsActivation = false;
		}
	}
}

public enum ButtonType {
	Primary,
	Forward,
	Backward,
	Dismiss
}
