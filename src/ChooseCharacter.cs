using UnityEngine;
using UnityEngine.UI;
using Elroro.Data;

/// <summary>
/// Character overlay: Next shows the next character, confirm raises CharacterChosen with the one
/// shown and removes the overlay.
/// </summary>
public class ChooseCharacter : MonoBehaviour {

	[SerializeField]
	CharacterChoice m_CharacterChoice;
	[SerializeField]
	Button m_NextButton;
	[SerializeField]
	ElroroButton m_ConfirmButton;

	int CurrentCharacter;

	public System.EventHandler<CharacterChoiceArgs> CharacterChosen = (a,b) => {};

	void Start () {
		m_NextButton.onClick.AddListener(m_CharacterChoice.Next);
		m_CharacterChoice.CharacterChoiceReady += OnCharacterReady;
		m_ConfirmButton.Clicked += OnConfirm;
	}

	void OnCharacterReady(object sender, CharacterChoiceArgs e) {
		CurrentCharacter = e.CharacterId;
		m_ConfirmButton.Activate();
	}

	void OnConfirm(object sender, System.EventArgs e) {
		CharacterChosen(this, new CharacterChoiceArgs(CurrentCharacter));
		GameObject.Destroy(this.gameObject, 0.5f);
	}
}
