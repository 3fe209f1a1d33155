/*
 * Forwards a title's Animator events as TitleStateChange with the build stage. AnimateOut starts
 * the exit, and the last event destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;


public class TitleBuildArgs : System.EventArgs {
	public readonly TitleBuildState State;
	public TitleBuildArgs(TitleBuildState s) {
		this.State = s;
	}
}
public class Titles : MonoBehaviour {
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void AnimateOut() {
		this.GetComponent<Animator>().SetBool("Out", true);
	}

	//animator event
	void OnBuildIn() {
		TitleStateChange(this, new TitleBuildArgs(TitleBuildState.BuildIn));
	}

	//animator event
	void OnStartBuildOut() {
		TitleStateChange(this, new TitleBuildArgs(TitleBuildState.StartBuildOut));
	}
	
	//animator event
	void OnEndBuildOut() {

		TitleStateChange(this, new TitleBuildArgs(TitleBuildState.EndBuildOut));
		// Destroyed only after the final event, so listeners still see a live object.
		GameObject.Destroy(this.gameObject);
	}
	
	public System.EventHandler<TitleBuildArgs> TitleStateChange = (a,b) => {};

}
