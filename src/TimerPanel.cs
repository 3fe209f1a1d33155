/*
 * Displays a millisecond time as hh:mm:ss inside an animated panel. Time updates are ignored while
 * it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TimerPanel : MonoBehaviour {

	[SerializeField]
	private Text TimeText;
	[SerializeField]
	private GameObject CaptionText;

	Animator m_Animator;
	bool Visible = false;


	void Start () {
		m_Animator = this.GetComponent<Animator>();

	}
	
	public void SetTime(long t) {
		if(Visible) {
			TimeSpan time = TimeSpan.FromMilliseconds(t);
			// Whole days are dropped: 90,061,000 ms (1 day 1 h 1 min 1 s) shows 01:01:01.
			TimeText.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
		}
	}
	
	public void SetVisible(bool v, bool set_up_message=false) {
		// A repeat call with the same visibility changes nothing, caption included.
		if(Visible == v)
			 return;
		Visible = v;
		if(set_up_message) {
			CaptionText.SetActive(true);
		} else {
			CaptionText.SetActive(false);
		}
		m_Animator.SetBool("Visible", v);
	}
	
	public bool GetVisible() {
		return Visible;
	}
	
	void Update () {
		
	}
}
