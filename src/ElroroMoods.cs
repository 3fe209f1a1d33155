using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ElroroMoods : MonoBehaviour {
    public static Color PinkColor = new Color(0.99f, 0.37f, 0.92f);
    public static Color TanColor = new Color(0.99f, 0.61f, 0.6f);
    public static Color OrangeColor = new Color(0.98f, 0.75f, 0.222f);
    public static Color RedColor = new Color(0.967f, 0.2278f, 0.203f);
    public static Color PurpleColor = new Color(0.675f, 0.0f, 0.96f);

    private static Color InitialColor1 = new Color(0.07450981f, 0.8f, 0.90588236f);
    private static Color InitialColor2 = new Color(0.05882353f, 0.5372549f, 0.59607846f);

    public static Dictionary<string, Color> ColorsByName = new Dictionary<string, Color>() {
        {"pink", PinkColor },
        {"orange", OrangeColor },
        {"red", RedColor },
        {"purple", PurpleColor },
        {"tan", TanColor },
        {"default", InitialColor1 }
    };
    
    [SerializeField]
    StateRunner m_Runner;

    [SerializeField]
    Material m_Material;
    int LerpId;
    static ElroroMoods instance;

    void Awake() {
        instance = this;
    }

    public static ElroroMoods GetInstance() {
        return instance;
    }
    
    // Use this for initialization
    void Start() {
        
    }

    void OnApplicationQuit() {
        if(isActiveAndEnabled) {
            // Puts back the shader colors on quit, since material changes made in the Editor
            // persist in the asset.
            m_Material.SetColor("_ColorOne", InitialColor1);
            m_Material.SetColor("_ColorTwo", InitialColor2);
        }
    }

    // Update is called once per frame
    void Update() {

    }

    public void SetColor(Color c, float duration = 1.0f) {
        StartCoroutine(LerpToColor(c, duration));
    }

    /// <summary>
    /// Each call raises LerpId; older coroutines see the mismatch and stop, so the newest call
    /// always wins.
    /// </summary>
    IEnumerator LerpToColor(Color c, float duration=1.0f) {
        // Stops earlier coroutines when SetColor is called in succession.
        // This enforces a timeline when there are multiple SetColor calls.
        LerpId++;
        var ident = LerpId;
        
        // The second color is on an HSV model, since I can't toggle intensity in a shader.
        var target1 = c;
        float h, s, v;
        Color.RGBToHSV(c, out h, out s, out v);
        // The second color is the target at 67% brightness.
        var target2 = Color.HSVToRGB(h, s, v - (v * 0.33f));
        var alpha = 0.0f;
        
        var original1 = m_Material.GetColor("_ColorOne");
        var original2 = m_Material.GetColor("_ColorTwo");
        // Represents the minimum difference required to animate the change between the two colors.
        var epsilon = 0.005f;

        // If the difference between original and target are so small that you don't notice it, skip the lerp.
        if(Mathf.Abs(original1.r - target1.r) < epsilon && Mathf.Abs(original1.g - target1.g) < epsilon && Mathf.Abs(original1.b - target1.b) < epsilon) {
            yield break;
        }

        
        while(alpha < 1.0f) {
            if(ident != LerpId) {
                yield break;
            }
            
            // A zero duration would divide by zero, so it jumps straight to the target.
            if(duration == 0f) {
                alpha = 1f;
            } else {
                alpha += Time.deltaTime / duration;
            }
            m_Material.SetColor("_ColorOne", Color.Lerp(original1, target1, alpha));
            // The second color eases in more slowly with alpha to the 1.5. Color.Lerp clamps
            // alpha, so an overshoot on the last frame ends exactly on the target.
            m_Material.SetColor("_ColorTwo", Color.Lerp(original2, target2, Mathf.Pow(alpha, 1.5f)));

            yield return null;
        }
    }


    public void Reset(float duration = 0.0f) {
        SetColor(InitialColor1, duration);
    }
}
