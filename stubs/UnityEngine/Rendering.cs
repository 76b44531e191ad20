// Stand-in for Unity's camera, renderers, meshes, textures, animation and audio. The renderer
// draws each visible mesh's projected bounds as an opaque rectangle; textures encode to real PNGs.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum TextureFormat { ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    /// <summary>
    /// Projects as Unity does (fieldOfView is vertical; orthographicSize is half the height) into
    /// the pixels of targetTexture, else of the screen. Render draws into targetTexture only.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f);
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in World.sceneObjects)
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (Component c in go.components)
                            if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }

        /// <summary>Pixels from the bottom left; z is the distance along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width;
            float h = targetTexture != null ? targetTexture.height : Screen.height;
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((p.x / (half * w / h) + 1f) * 0.5f * w, (p.y / half + 1f) * 0.5f * h, p.z);
        }

        /// <summary>
        /// Clears targetTexture as clearFlags say (Depth and Nothing keep its colour), then draws
        /// each visible renderer's projected mesh bounds as an opaque white rectangle.
        /// </summary>
        public void Render()
        {
            RenderTexture target = targetTexture;
            if (target == null) return;
            // Skybox fills with backgroundColor just as SolidColor does, where Unity would draw
            // the skybox.
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)
                target.Fill(new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 1f));
            foreach (GameObject go in World.sceneObjects.ToArray())
            {
                if (go.isAsset || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (!(c is Renderer r) || !r.enabled || c.destroyed) continue;
                    Mesh mesh = r is SkinnedMeshRenderer s ? s.sharedMesh : go.GetComponent<MeshFilter>()?.sharedMesh;
                    if (mesh == null || mesh.vertices.Length == 0) continue;
                    Vector3 min = Vector3.one * float.MaxValue, max = -min;
                    foreach (Vector3 v in mesh.vertices)
                    {
                        Vector3 p = WorldToScreenPoint(go.transform.TransformPoint(v));
                        min = Vector3.Min(min, p);
                        max = Vector3.Max(max, p);
                    }
                    if (min.z <= 0f) continue;
                    for (int y = Math.Max(0, (int)Math.Ceiling(min.y - 0.5f)); y <= Math.Min(target.height - 1, (int)Math.Floor(max.y - 0.5f)); y++)
                        for (int x = Math.Max(0, (int)Math.Ceiling(min.x - 0.5f)); x <= Math.Min(target.width - 1, (int)Math.Floor(max.x - 0.5f)); x++)
                            target.pixels[y * target.width + x] = Color.white;
                }
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] Mesh instance;

        /// <summary>As in Unity, the first read copies the shared mesh and puts the copy in its place.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh != instance)
                    sharedMesh = instance = new Mesh { vertices = (Vector3[])sharedMesh.vertices.Clone() };
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
    }

    /// <summary>Holds width x height RGBA pixels, row 0 at the bottom.</summary>
    public class Texture : Object
    {
        public FilterMode filterMode;
        public int anisoLevel;
        public TextureWrapMode wrapMode;
        public int width { get; }
        public int height { get; }
        internal readonly Color32[] pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        internal void Fill(Color color) => Array.Fill(pixels, (Color32)color);

        /// <summary>A PNG file: 8-bit RGBA, unfiltered rows from the top, zlib-compressed.</summary>
        internal byte[] ToPNG()
        {
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a });
                    }
                }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ ((crc & 1) != 0 ? 0xEDB88320 : 0u);
            }
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public bool useMipMap;
        public int antiAliasing = 1;
        /// <summary>
        /// The depth and format arguments are ignored; the texture has no depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// textureFormat and mipChain are ignored; pixels are always stored as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        /// <summary>Copies the source pixels of RenderTexture.active to destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            // With no active RenderTexture nothing is copied, whereas Unity reads from the screen.
            if (from == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height && sx >= 0 && sy >= 0)
                        pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
                }
        }
        /// <summary>
        /// Empty; Unity's Apply uploads changed pixels to the GPU, which has no counterpart here.
        /// </summary>
        public void Apply() { }
        public byte[] EncodeToPNG() => ToPNG();
    }

    public static class GL
    {
        /// <summary>Fills RenderTexture.active with backgroundColor when clearColor.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            // clearDepth is ignored, and with no active RenderTexture nothing is cleared, whereas
            // Unity clears the screen.
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes the main camera's picture at the screen's size as a PNG file.</summary>
        public static void CaptureScreenshot(string filename)
        {
            var screen = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
            Camera cam = Camera.main;
            if (cam != null)
            {
                RenderTexture old = cam.targetTexture;
                cam.targetTexture = screen;
                cam.Render();
                cam.targetTexture = old;
            }
            // The file is written at once; Unity writes it after the frame has been rendered.
            File.WriteAllBytes(filename, screen.ToPNG());
        }
    }

    public class Sprite : Object { }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5,
        RightFoot = 6, Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12,
        LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17,
        RightHand = 18, UpperChest = 54,
    }

    /// <summary>Keeps the parameters and states it is given; nothing animates.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] string stateAsked;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            int hash = 0;
            // These hashes differ from the values Unity's StringToHash returns.
            foreach (char c in name) hash = hash * 31 + c;
            names[hash] = name;
            return hash;
        }

        /// <summary>The descendant named as the bone, inactive ones too, else null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // Bones are found by transform name, not through an avatar's bone mapping as in Unity.
            string bone = humanBoneId.ToString();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name == bone) return t;
            return null;
        }

        public void SetFloat(string name, float value) => parameters[name] = value;
        /// <summary>
        /// An id that never went through StringToHash throws KeyNotFoundException here; Unity does
        /// not throw.
        /// </summary>
        public void SetFloat(int id, float value) => parameters[names[id]] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => stateAsked = stateName;
    }

    public class AudioClip : Object { }

    /// <summary>There is no sound device: Play does nothing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() { }
    }
}
