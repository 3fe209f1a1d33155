using Elroro.Data;
using UnityEngine;
using UnityEngine.UI;

public class ProgressPanel : MonoBehaviour {
	[SerializeField]
	private GameObject Scroller;
	private Image[] Pills;
	bool NeedsUpdate;
	int CurrentIdx = -1;
	/// <summary>
	/// A negative index hides the strip. The change is applied on the next Update, not here.
	/// </summary>
	public void SetProgress( int i )
	{
		CurrentIdx = i;
		NeedsUpdate = true;
	}
	// Use this for initialization
	void Start ()
	{
		Pills = Scroller.GetComponentsInChildren<Image>();
	}

	// Update is called once per frame
	void Update ()
	{
		if( NeedsUpdate )
		{
			if( CurrentIdx < 0 )
			{
				Scroller.SetActive(false);
			}
			else
			{
				Debug.LogFormat( "updating pos to {0}", CurrentIdx );
				Scroller.SetActive(true);
				RectTransform rt = (RectTransform) Scroller.transform;
				Vector2 lp = rt.anchoredPosition;
				// Index 6 sits at x = 0, and each step moves the strip 50 units left. For example,
				// index 8 gives x = -100.
				lp.x = (CurrentIdx - 6) * -50.0f;
				rt.anchoredPosition = lp;
				foreach( Image im in Pills )
				{
					float x = im.rectTransform.localPosition.x;
					float dist = Mathf.Abs( x + lp.x);
					Color c = im.color;
					// Alpha fades with a pill's distance from centre. A pill 100 units away gets
					// 0.6^1.1 ≈ 0.57; one 250 or more away gets 0.
					c.a = Mathf.Pow( Mathf.Max( 0.0f, 1.0f - dist / 250.0f ), 1.1f );
					im.color = c;
				}
			}
			NeedsUpdate = false;
		}
	}
}
