// Stand-in for Unity's engine: Camera (orthographic mapping), colliders, Rigidbody, ParticleSystem,
// audio, textures and TextAsset. Nothing is drawn or played; the components keep their values.
using System;
using System.IO;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        // Half the view height in world units (NGUI's cameras use 1).
        public float orthographicSize = 1f;
        public float nearClipPlane = 0.3f;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Always orthographic, whatever orthographic says, unlike Unity, which projects
            // through the perspective frustum when it is false.
            float h = orthographicSize, w = h * Screen.width / Screen.height;
            var local = new Vector3((p.x / Screen.width * 2f - 1f) * w, (p.y / Screen.height * 2f - 1f) * h, p.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * new Vector3(0f, 0f, 1f));
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            // Rotation is ignored, unlike Unity, whose bounds enclose the rotated box in world
            // space.
            get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public float startSize = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        public bool isPlaying { get { return playing; } }
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it clears once a non-looping clip
        /// ends; PlayOneShot does nothing here.
        /// </summary>
        public void Play() { playing = clip != null; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { playing = false; }
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture : Object
    {
        public int width, height;
    }

    // Pixels are kept as RGB bytes.
    public class Texture2D : Texture
    {
        byte[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }
        // The headless screen is black, as a new texture is.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        // An uncompressed image (24-bit BMP) of the pixels stands in for the JPEG encoding.
        public byte[] EncodeToJPG()
        {
            int row = (width * 3 + 3) & ~3;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + row * height); w.Write(0); w.Write(54);
            w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
            w.Write(0); w.Write(row * height); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    w.Write(pixels[i + 2]); w.Write(pixels[i + 1]); w.Write(pixels[i]);
                }
                for (int p = width * 3; p < row; p++) w.Write((byte)0);
            }
            return ms.ToArray();
        }
    }

    // A file under Resources/ (any extension), read as text or bytes.
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(string name, byte[] data) { _name = name; this.data = data; }
        public byte[] bytes { get { return data; } }
        public string text { get { return new System.IO.StreamReader(new MemoryStream(data), true).ReadToEnd(); } }
    }
}
