// Part of the stand-in for the Unity engine: cameras, materials, textures and renderers; nothing is drawn, values are kept.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }

    public struct RenderBuffer { }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public int width, height, depth;
        public RenderTextureFormat format;
        public RenderBuffer colorBuffer => default;
        public RenderBuffer depthBuffer => default;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public void Release() { }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing here, whereas Unity
        /// hands out and reuses textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer, RenderTextureFormat.ARGB32);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Camera : Behaviour
    {
        internal static readonly Matrix4x4 identity = new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        public bool forceIntoRenderTexture;
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public int cullingMask = -1;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public Matrix4x4 worldToCameraMatrix = identity;
        public Matrix4x4 projectionMatrix = identity;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public void CopyFrom(Camera other)
        {
            Serial.CopyFields(other, this, null);
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => matrices[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public static class Graphics
    {
        /// <summary>
        /// Blit draws nothing in this stub, while Unity renders the source into dest through the
        /// material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshFilter : Component { }
}
