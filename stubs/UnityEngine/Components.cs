// Engine stand-in: replaces UnityEngine's built-in components and assets (Camera, renderers, meshes, materials, textures, audio, colliders, rigidbody, particles) for running the game's scripts outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    /// <summary>An orthographic camera filling the screen; maps screen points to world points through its transform.</summary>
    public sealed class Camera : Behaviour
    {
        public int cullingMask = -1;
        public float depth;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float HalfWidth => orthographicSize * pixelWidth / pixelHeight;

        /// <summary>Screen point (pixels, y up; z = distance along the view) to world point, through the camera's
        /// world position and rotation. The view is orthographic (the game's cameras all are).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x / pixelWidth * 2f - 1f) * HalfWidth, (p.y / pixelHeight * 2f - 1f) * orthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Whether a world point lies inside the view rectangle.</summary>
        internal bool Sees(Vector3 w)
        {
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return Math.Abs(local.x) <= HalfWidth && Math.Abs(local.y) <= orthographicSize;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows = true, receiveShadows = true;
        public Material material;

        /// <summary>True while the object's layer is drawn by an enabled camera whose view holds the object's position.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || destroyed) return false;
                int bit = 1 << go.layer;
                foreach (var cam in Runtime.LiveObjects(typeof(Camera)))
                {
                    var c = (Camera)cam;
                    if (c.enabled && (c.cullingMask & bit) != 0 && c.Sees(transform.position)) return true;
                }
                return false;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh meshValue;
        /// <summary>The filter's mesh, created empty on first read.</summary>
        public Mesh mesh { get => meshValue ?? (meshValue = new Mesh()); set => meshValue = value; }
    }

    /// <summary>Holds the mesh arrays and bounds it is given.</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public void Optimize() { }
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out var t) ? t : null;
        public void SetTexture(string propertyName, Texture t) => textures[propertyName] = t;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the image's size from a PNG's IHDR chunk; false (and the size unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!TryReadPngSize(data, out int w, out int h)) return false;
            width = w; height = h;
            return true;
        }

        internal static bool TryReadPngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (d == null || d.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (d[i] != sig[i]) return false;
            if (d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R') return false;
            w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
            h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
            return true;
        }
    }

    public sealed class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public byte[] bytes => (byte[])data.Clone();
    }

    public sealed class AudioClip : Object
    {
        int samples, frequency;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>A clip of the given sample count (silent: the stand-in plays nothing).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public enum AudioVelocityUpdateMode { Dynamic }

    public sealed class AudioListener : Behaviour
    {
        public AudioVelocityUpdateMode velocityUpdateMode;
    }

    /// <summary>Plays nothing audible: tracks whether its clip would be playing from Play, Pause, Stop and the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, dopplerLevel = 1f, panLevel = 1f, spread;
        public bool loop;
        public int priority = 128;
        [NonSerialized] bool playing;
        [NonSerialized] float position;     // seconds into the clip when paused
        [NonSerialized] double startedAt;   // game time of the last Play

        float Elapsed => position + (float)(Time.time - startedAt) * Math.Abs(pitch);
        public bool isPlaying => playing && clip != null && (loop || Elapsed < clip.length);
        public void Play() { playing = true; position = 0; startedAt = Time.time; }
        public void Stop() { playing = false; position = 0; }
        public void Pause() { if (playing) { position = Elapsed; playing = false; } }
        /// <summary>A fire-and-forget sound: it does not change the source's clip or its playing state.</summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
    }

    public class Collider : Component { }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    /// <summary>No physics runs in the stand-in: a body only marks its object.</summary>
    public sealed class Rigidbody : Component { }

    /// <summary>No particles are simulated in the stand-in, so there are never any to clear.</summary>
    public sealed class ParticleEmitter : Component
    {
        public void ClearParticles() { }
    }
}
