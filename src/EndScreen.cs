/*
 * Shows a game result and asks for a restart. Initialize puts the outcome's Result in the text.
 * Start activates the restart button and subscribes to its click, which raises RestartRequested
 * with a ResetEventArgs made from false.
 */
using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

/// <summary>
/// Shows the outcome of the game. Restart raises RestartRequested.
/// </summary>
public class EndScreen : MonoBehaviour {

	[SerializeField]
	Text m_ResultText;
	[SerializeField]
	ElroroButton m_RestartButton;

	public System.EventHandler<ResetEventArgs> RestartRequested = (a,b) => {};

	public void Initialize(OutcomeArgs outcome) {
		m_ResultText.text = outcome.Result;
	}

	void Start () {
		m_RestartButton.Clicked += OnRestart;
		m_RestartButton.Activate();
	}

	void OnRestart(object sender, System.EventArgs e) {
		RestartRequested(this, new ResetEventArgs(false));
	}
}
