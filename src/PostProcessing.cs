/*
 * Renders the main camera into a temporary screen-sized texture each frame, then draws it to the
 * screen through a post-processing material that also receives a planar reflection. OnPreRender
 * makes the reflection camera a copy of the main camera mirrored across the plane at PlaneHeight,
 * rendering into reduced-size targets bound to the material; OnPostRender blits and releases the
 * frame, so the two must pair. When AdaptiveQuality raises OnFpsTooLow, reflections are switched
 * off for good.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcessing : MonoBehaviour
{
    /// <summary>
    /// Height of the mirror plane; twice it is written into the reflection matrix's y translation
    /// every frame before rendering, so y maps to 2 * PlaneHeight - y.
    /// </summary>
    [SerializeField][Range(-2f, 2f)] private float PlaneHeight;

    [Range(0f, 1f)]
    [SerializeField]
    private float RenderTargetSizeMultiplier = 0.5f;

    [SerializeField]
    private Material ppMaterial;

    [SerializeField]
    private Camera reflectionCamera;

    private RenderTexture frameBuffer;
    private RenderTexture colorTarget;
    private RenderTexture depthTarget;

    private bool bReflectionsDisabled;

    /// <summary>
    /// Starts as a mirror across y = 0 (y scale -1); only the m13 translation is changed later.
    /// </summary>
    private Matrix4x4 reflectionTransformation = new Matrix4x4(
        new Vector4(1,0,0,0),
        new Vector4(0,-1,0,0),
        new Vector4(0,0,1,0),
        new Vector4(0,0,0,1)
    );

    void Awake()
    {
        Camera.main.forceIntoRenderTexture = false;

        AdaptiveQuality.OnFpsTooLow += DisableReflections;
        // Reflections start enabled in the shader; DisableReflections is the only place that turns
        // NO_REFLECTIONS on.
        ppMaterial.DisableKeyword("NO_REFLECTIONS");
    }

    void Start()
    {
        if(reflectionCamera == null)
        {
            bReflectionsDisabled = true;
        }

        AllocateRenderTarget();
    }

    void DisableReflections(object sender, System.EventArgs e)
    {
        // Unsubscribing first means a repeated low-fps signal runs this only once.
        AdaptiveQuality.OnFpsTooLow -= DisableReflections;
        ppMaterial.EnableKeyword("NO_REFLECTIONS");

        bReflectionsDisabled = true;

        if(reflectionCamera != null)
            reflectionCamera.targetTexture = null;
        colorTarget.Release();
        depthTarget.Release();
        if(reflectionCamera != null)
            reflectionCamera.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // The event is static and the targets are GPU memory, so both go with this object.
        AdaptiveQuality.OnFpsTooLow -= DisableReflections;
        if(colorTarget != null)
        {
            colorTarget.Release();
            depthTarget.Release();
        }
    }

    void AllocateRenderTarget()
    {
        // Both targets use the scaled screen size, truncated to int: at 1920x1080 and 0.5 they are
        // 960x540.
        colorTarget = new RenderTexture(
            (int)(Screen.width * RenderTargetSizeMultiplier),
            (int)(Screen.height * RenderTargetSizeMultiplier),
            24,
            RenderTextureFormat.ARGB32
        );

        depthTarget = new RenderTexture(
            (int)(Screen.width * RenderTargetSizeMultiplier),
            (int)(Screen.height * RenderTargetSizeMultiplier),
            16,
            RenderTextureFormat.Depth
        );

        if(reflectionCamera != null && !bReflectionsDisabled)
        {
            reflectionCamera.SetTargetBuffers(colorTarget.colorBuffer, depthTarget.depthBuffer);
        }

        ppMaterial.SetTexture("_ReflectionTex", colorTarget);
        ppMaterial.SetTexture("_ReflectionDepthTexture", depthTarget);
    }

    void OnPreRender()
    {
        frameBuffer = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
        Camera.main.targetTexture = frameBuffer;

        // The frame is still redirected when reflections are off, so the blit in OnPostRender
        // keeps working.
        if(reflectionCamera == null || bReflectionsDisabled)
            return;

        if(colorTarget == null)
        {
            AllocateRenderTarget();
        }

        reflectionTransformation.m13 = 2 * PlaneHeight;

        Camera.main.depthTextureMode = DepthTextureMode.Depth;

        reflectionCamera.CopyFrom(Camera.main);
        // Clears bit 12, so objects on layer 12 never appear in the reflection.
        reflectionCamera.cullingMask &= ~(1 << 12);

        reflectionCamera.depth = -2;
        reflectionCamera.clearFlags = CameraClearFlags.SolidColor;
        reflectionCamera.backgroundColor = Color.black;

        reflectionCamera.depthTextureMode = DepthTextureMode.Depth;
        reflectionCamera.SetTargetBuffers(colorTarget.colorBuffer, depthTarget.depthBuffer);

        reflectionCamera.worldToCameraMatrix *= reflectionTransformation;

        Matrix4x4 queerProjection = reflectionCamera.projectionMatrix;
        // Zeroing these and setting [3,3] to 1 makes the last row (0,0,0,1), so the matrix is
        // affine with no perspective divide.
        queerProjection[2,3] = queerProjection[3,2] = 0.0f;
        queerProjection[3,3] = 1.0f;

        // The mirror is its own inverse (h = 0.5: y 0.2 → 0.8 → 0.2), so multiplying by it again
        // cancels the one added above, leaving the main camera's unmirrored view inside the
        // inverse.
        Matrix4x4 clipToWorld = Matrix4x4.Inverse(
            queerProjection * reflectionCamera.worldToCameraMatrix * reflectionTransformation
        ) * Matrix4x4.TRS(
            new Vector3(0,0,-queerProjection[2,2]),
            Quaternion.identity,
            Vector3.one
        );

        ppMaterial.SetMatrix("_ClipToWorld", clipToWorld);
    }

    void OnPostRender()
    {
        Camera.main.targetTexture = null;

        Graphics.Blit(frameBuffer, null, ppMaterial);

        RenderTexture.ReleaseTemporary(frameBuffer);
    }
}
