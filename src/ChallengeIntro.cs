using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

/// <summary>
/// Shows a challenge question with its number and progress. Continue raises BuildOut.
/// </summary>
public class ChallengeIntro : MonoBehaviour {

	[SerializeField]
	Text m_QuestionText;
	[SerializeField]
	Text m_NumberText;
	[SerializeField]
	ProgressPanel m_ProgressPanel;
	[SerializeField]
	ElroroButton m_ContinueButton;

	public System.EventHandler BuildOut = (a,b) => {};

	// A null choice point (the tutorial) shows no number and hides the progress strip.
	public void Initialize(ChallengeData challenge, ChoicePoint choicePoint) {
		m_QuestionText.text = challenge.question;
		if(choicePoint == null) {
			m_NumberText.text = string.Empty;
			m_ProgressPanel.SetProgress(-1);
		} else {
			m_NumberText.text = string.Format("{0}/{1}", choicePoint.ChallengeNumber, choicePoint.ChallengeCount);
			m_ProgressPanel.SetProgress(choicePoint.ChallengeNumber - 1);
		}
	}

	void Start () {
		m_ContinueButton.Clicked += OnContinue;
		m_ContinueButton.Activate();
	}

	void OnContinue(object sender, System.EventArgs e) {
		BuildOut(this, e);
	}
}
