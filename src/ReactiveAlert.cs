/*
 * Shows an alert text with a Dismiss button. A click raises Dismissed, and the alert leaves hiding
 * itself to listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReactiveAlert : MonoBehaviour {

	public Text m_TextField;
	public ElroroButton m_DismissButton;
	
	public System.EventHandler Dismissed = (a,b) => {};
	
	// Use this for initialization
	void Start () {
		m_DismissButton.Clicked +=OnClick;
		// The button becomes active on its own next Update.
		m_DismissButton.Activate();
	}
	
	public void Initialize(string alertText) {
		m_TextField.text = alertText;
		this.gameObject.SetActive(true);
	}
	
	void OnClick(object sender, System.EventArgs e) {
		Dismissed(this, null);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
