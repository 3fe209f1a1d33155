/*
 * Runs a nav bar whose Stats and Settings buttons toggle the Animator bools "Stats" and
 * "Settings". Opening one clears the other. The toggles do not create panels themselves. Animator
 * callbacks create a panel or close it, depending on the bool at that moment. When a panel closes
 * itself, its close event resets the bool and the stored reference, so the Animator and the open
 * panel stay in step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PersistentNav : MonoBehaviour {

		public GameController m_GameController;
		public GameObject m_StatsPanelPrefab;
		GameObject m_CurrentStatsPanel;
		public GameObject m_SettingsPanelPrefab;
		GameObject m_CurrentSettingsPanel;
		
		[SerializeField]
		private AudioClip OpenSound;
		[SerializeField]
		private AudioClip CloseSound;

		Button m_SummaryButton;
		Button m_SettingsButton;

		public GameObject m_UtilityPanel;
		Animator m_Animator;
		
		/// <summary>
		/// Searches Button components in the children by GameObject name. The first match gets the
		/// listener. With no match it returns null and nothing is bound.
		/// </summary>
		Button BindButton(string name, UnityAction method) {
			Button[] children = this.GetComponentsInChildren<Button>();
			for(int i=0; i < children.Length; i++) {
				var c = children[i];
				if(c.name == name) {
					c.onClick.AddListener(method);
					return c;
				}
			}
			return null;
		}

		// Use this for initialization
		void Start () {
			m_Animator = this.GetComponent<Animator>();
			m_SummaryButton = BindButton("StatsButton", ToggleStats);
			m_SettingsButton = BindButton("SettingsButton", ToggleSettings);
		}
		
		// Update is called once per frame
		void Update () {
			
		}
		
		void ToggleStats() {
			var source = this.GetComponent<AudioSource>();
			// No close sound plays here. Closing the panel later raises its close event, and
			// OnSummaryClose plays CloseSound.
			if(m_Animator.GetBool("Stats")) {
				m_Animator.SetBool("Stats", false);
			} else {
				source.PlayOneShot(OpenSound);
				m_Animator.SetBool("Stats", true);
				// Stats and Settings never stay open together.
				m_Animator.SetBool("Settings", false);
			}
		}

		/// <summary>
		/// Reads the bool when the callback runs: true builds and binds a new SummaryPanel, false
		/// closes the tracked one.
		/// </summary>
		void ShowStatsCallback() {
			if(m_Animator.GetBool("Stats")) {
				GameObject tmp = GameObject.Instantiate(m_StatsPanelPrefab, m_UtilityPanel.transform, false);
				SummaryPanel sp = tmp.GetComponent<SummaryPanel>();
				sp.CloseEvent += OnSummaryClose;
				sp.Initialize(m_GameController.GetComponent<StateRunner>());
				m_CurrentStatsPanel = tmp;
			} else {
				if(m_CurrentStatsPanel != null) {
					// SummaryPanel.Close raises CloseEvent first, so OnSummaryClose has already
					// cleared the field and the bool before the next line.
					m_CurrentStatsPanel
						.GetComponent<SummaryPanel>()
						.Close();
					m_CurrentStatsPanel = null;
				} else {
					Debug.LogWarning("uh oh, no stats panel found to destroy");
				}
			}
		}
		
		//this event is handled to provide a source of truth (the close button bypass the animator toggle)
		void OnSummaryClose(object sender, System.EventArgs e) {
			// Clearing the reference keeps a later callback from closing the same panel a second
			// time.
			m_CurrentStatsPanel = null;
			m_Animator.SetBool("Stats", false);
			var source = this.GetComponent<AudioSource>();
			source.PlayOneShot(CloseSound);
		}
		
		void ToggleSettings() {
			var source = this.GetComponent<AudioSource>();
			if(m_Animator.GetBool("Settings")) {
				m_Animator.SetBool("Settings", false);
			} else {
				source.PlayOneShot(OpenSound);
				m_Animator.SetBool("Settings", true);
				m_Animator.SetBool("Stats", false);
			}
			
		}
		
		//called by animator
		void ShowSettingsCallback() {
			if(m_Animator.GetBool("Settings")) {
				GameObject tmp = GameObject.Instantiate(m_SettingsPanelPrefab, m_UtilityPanel.transform, false);
				SettingsPanel sp = tmp.GetComponent<SettingsPanel>();
				sp.OnClose += OnSettingsClose;
				sp.Initialize(m_GameController.GetComponent<StateRunner>());
				m_CurrentSettingsPanel = tmp;
			} else if(m_CurrentSettingsPanel != null) {
				// SettingsPanel.Close raises OnClose first, which runs OnSettingsClose.
				m_CurrentSettingsPanel.GetComponent<SettingsPanel>().Close();
				m_CurrentSettingsPanel = null;
			} else {
				Debug.LogWarning("uh oh, no settings panel found to destroy");
			}
		}
		
		//this event is handled to provide a source of truth (the close button bypasses the animator toggle)
		void OnSettingsClose(object sender, System.EventArgs e) {
			m_Animator.SetBool("Settings", false);
			m_CurrentSettingsPanel = null;
			var source = this.GetComponent<AudioSource>();
			source.PlayOneShot(CloseSound);
			
		}
		
}
