using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

/// <summary>
/// One goal in the goal carousel. Its animator reports the end of the build out through
/// AnimationTrigger.
/// </summary>
public class CarouselMember : MonoBehaviour {

	[SerializeField]
	Text m_TitleText;
	[SerializeField]
	Text m_DescriptionText;
	[SerializeField]
	Text m_TargetText;

	public bool shouldDestroy;

	public System.EventHandler AnimationTrigger = (a,b) => {};

	public void Initialize(GoalData goal) {
		m_TitleText.text = goal.title;
		m_DescriptionText.text = goal.description;
		m_TargetText.text = GameState.FormatCurrency(goal.target);
	}

	// Animator will call this
	void OnBuiltOut() {
		AnimationTrigger(this, null);
	}
}
