// Stand-in for the parts of Unity that are not rebuilt: rendering, physics and sound keep only
// their state (Camera, Renderer, Material, Animator, ParticleSystem, AudioSource, CharacterController,
// Rigidbody, Collider, Canvas, textures). Texture2D.EncodeToPNG writes a real (blank) PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int pixelWidth = 1920, pixelHeight = 1080;
        public RenderTexture targetTexture { get; set; }

        public static Camera main => Engine.ActiveObjects().Where(g => g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>A plain perspective projection: pixels from the bottom left, z the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = pixelHeight / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float z = local.z == 0 ? 1e-5f : local.z;
            return new Vector3(pixelWidth / 2f + local.x / z * f, pixelHeight / 2f + local.y / z * f, local.z);
        }
    }

    public class Canvas : Behaviour { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        readonly Dictionary<string, float> floats = new();
        readonly Dictionary<string, Vector2> offsets = new();
        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        [SerializeField] bool m_Enabled = true;
        bool instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = false; } }

        public Material material
        {
            get
            {
                if (!instanced)
                {
                    // The copy keeps the source's name, whereas Unity appends " (Instance)" to the
                    // name of a renderer's instanced material.
                    m_Material = m_Material != null ? new Material(m_Material) : new Material();
                    instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; instanced = true; }
        }

        /// <summary>
        /// This is always a one-element array holding the instanced material, where Unity returns
        /// one material per slot of the renderer.
        /// </summary>
        public Material[] materials => new[] { material };
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new();
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && (bool)v;
        public int GetInteger(string name) => values.TryGetValue(name, out var v) ? (int)v : 0;
    }

    public class ParticleSystem : Component
    {
        internal float startSize = 1, startLifetime = 5;
        public int playCount { get; private set; }
        public void Play() => playCount++;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float startSize { get => system.startSize; set => system.startSize = value; }
            public float startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
        }
    }

    public class AudioClip : Object { internal AudioClip() { } }
    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even for a clip that would have ended, whereas in Unity
        /// it turns false when a non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public class Collider : Component { }

    public class CharacterController : Collider
    {
        /// <summary>Moves by speed x deltaTime on the ground plane; no collision is simulated.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            // Unity's SimpleMove also applies gravity and returns whether the controller is
            // grounded, whereas here y is dropped and the result is always true.
            transform.position += new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        Vector3 torque;
        public void AddTorque(Vector3 t) => torque += t;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; } = 1;
        public virtual int height { get; protected set; } = 1;
    }

    public class Sprite : Object { internal Sprite() { } }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Texture
    {
        byte[] pixels;
        internal Texture2D() { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>Nothing is rendered here, so the pixels read are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => Array.Clear(pixels);
        public void Apply() { }

        /// <summary>A real PNG of the pixels, encoded by StbImageWriteSharp.</summary>
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) the rect's position is in screen pixels.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera argument is ignored and the rect's pivot, rotation and scale play no
            // part, unlike Unity, which maps the point into the rect's plane.
            var p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }
    }
}
