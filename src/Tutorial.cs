/*
 * Steps through intro text pages with a Continue button and raises TutorialProgress for each new
 * page. The last text becomes a ChallengeIntro rather than a text page. Its BuildOut event, not
 * the button, advances past it, raises TutorialComplete and cleans up. Button activation waits for
 * Update after each page appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialProgressArgs : System.EventArgs {
	public int Progress;
	public TutorialProgressArgs(int i) {
		this.Progress = i;
	}
}

public class Tutorial : MonoBehaviour {

	[SerializeField]
	ElroroButton m_ContinueButton;
	/// <summary>
	/// Set when a text page appears, and turned into Activate on the next Update.
	/// </summary>
	bool ButtonNeedsActivating = false;

	[SerializeField]
	GameObject m_TextTemplate;
	Animator CurrentText;
	
	string[] IntroTexts;
	int TutorialPage = 0;

	[SerializeField]
	GameObject ChallengeIntroPrefab;
	GameObject ChallengeIntro;
	
	public System.EventHandler TutorialComplete = (a,b) => {};
	public System.EventHandler<TutorialProgressArgs> TutorialProgress = (a,b) => {};
	
	public void Initialize(string[] introTexts) {
		IntroTexts = introTexts;
		// Initialize and Start may run in either order. Whichever runs with the texts present
		// shows the first page, and the CurrentText and ChallengeIntro checks stop a second copy.
		if(CurrentText == null) {
			TransitionToNextPage();
		}
	}

	// Use this for initialization
	void Start () {
		// A challenge intro already shown takes no Continue and no second page.
		if(ChallengeIntro != null)
			return;
		m_ContinueButton.Clicked += Next;
		if(CurrentText == null && IntroTexts != null)
			TransitionToNextPage();
		
	}
	
	// Update is called once per frame
	void Update () {
		if(ButtonNeedsActivating) {
			m_ContinueButton.Activate();
			ButtonNeedsActivating = false;
		}
	}
	
	
	void Next(object sender, System.EventArgs e) {
		// Re-arms the button, which disabled itself on click.
		m_ContinueButton.Reset();
		TutorialPage++;
		// With 3 texts, pages 0 and 1 are text, page 2 is the challenge intro, and the Next from
		// IntroFinished makes 3, which completes.
		if(TutorialPage >= IntroTexts.Length) {
			TutorialComplete(this, null);
			Cleanup();
		} else {
			TransitionToNextPage();
			TutorialProgress(this, new TutorialProgressArgs(TutorialPage));
		}
	}

	void TransitionToNextPage() {
		if(CurrentText != null) {
			CurrentText.SetInteger("State",2);
			GameObject.Destroy(CurrentText.gameObject, 0.5f);
			CurrentText = null;
		}
		if(TutorialPage >= IntroTexts.Length) {
			return;
		}
		// The last text goes to the challenge intro. Continue is unhooked and disabled because
		// BuildOut now drives the advance.
		if(TutorialPage+1 == IntroTexts.Length) {
			this.ChallengeIntro = GameObject.Instantiate(ChallengeIntroPrefab, this.transform.parent, false);
			ChallengeIntro c = this.ChallengeIntro.GetComponent<ChallengeIntro>();
			c.BuildOut += IntroFinished;
			c.Initialize(new Elroro.Data.ChallengeData(){question = IntroTexts[TutorialPage], id = 0}, null);
			Animator a = ChallengeIntro.GetComponent<Animator>();
			
			StartCoroutine(StartIntro(a));
			
			ButtonNeedsActivating = false;
			m_ContinueButton.Clicked -= Next;
			m_ContinueButton.SetEnabled(false);
			
		} else {
			
			GameObject next = GameObject.Instantiate(m_TextTemplate, this.transform, false);
			next.SetActive(true); //not sure why this wouldn't be true already
			Text tf = next.GetComponent<Text>();
			tf.text = IntroTexts[TutorialPage];

			CurrentText = next.GetComponent<Animator>();
			CurrentText.SetInteger("State", 1);
			// Applies State 1 at once so the page does not draw one frame in its default state.
			CurrentText.Update(0);
			ButtonNeedsActivating = true;
		}
	}
	
	
	IEnumerator StartIntro(Animator animator) {
		//wait for tutorial buildout
		yield return new WaitForSeconds(0.4f);
		animator.SetInteger("State", 1);
		
		yield return null;
	}
	
	void IntroFinished(object sender, System.EventArgs e) {
		Elroro.Tracking.SendEvent("challenge", "see_goal", null);
		Animator a = ChallengeIntro.GetComponent<Animator>();
		a.SetInteger("State", 2);
		Next(this, null);
	}
	
	void Cleanup() {
		if(CurrentText != null) {
			CurrentText.SetInteger("State",2);
		}
		GameObject.Destroy(this.gameObject,0.25f);
		// ChallengeIntro is set here, because reaching the end always passes through the last
		// page.
		GameObject.Destroy(this.ChallengeIntro.gameObject, 0.25f);
	}
}
