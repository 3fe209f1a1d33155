using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

/// <summary>
/// One answer button per choice, made from a template. A click disables every answer and raises OnAnswerChosen.
/// </summary>
public class ChallengeQuestions : MonoBehaviour {

	[SerializeField]
	GameObject m_AnswerTemplate;

	public System.EventHandler<ResolveChoiceArgs> OnAnswerChosen = (a,b) => {};

	public void Initialize(ChoiceData[] choices) {
		foreach(ChoiceData choice in choices) {
			GameObject answer = GameObject.Instantiate(m_AnswerTemplate, m_AnswerTemplate.transform.parent, false);
			answer.GetComponent<Text>().text = choice.answer;
			answer.SetActive(true);
			ElroroButton button = answer.GetComponent<ElroroButton>();
			button.Clicked += (a,b) => {
				// One answer per question: the others stop answering once one is chosen.
				foreach(ElroroButton other in m_AnswerTemplate.transform.parent.GetComponentsInChildren<ElroroButton>()) {
					other.SetEnabled(false);
				}
				OnAnswerChosen(this, new ResolveChoiceArgs(choice.id, choice));
			};
			button.Activate();
		}
	}
}
