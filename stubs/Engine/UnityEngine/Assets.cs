// Stands in for the engine's rendering-side components and assets (they hold their values; nothing is drawn,
// animated or simulated), the inspector attributes, and Ping.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Camera.main in this stub takes the first enabled camera on an active object whatever its
    /// tag, unlike Unity, which takes only a camera tagged MainCamera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main => EngineLoop.Components.OfType<Camera>().FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy);
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1;

        public void SetBool(string name, bool value)
        {
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        float simulationSpeed = 1, startLifetime = 1, velocityX = 1, velocityY = 1;

        /// <summary>Module structs are handles: setting a copy's property changes the system.</summary>
        public MainModule main => new(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new(this);

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) => this.ps = ps;
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public float startLifetimeMultiplier { get => ps.startLifetime; set => ps.startLifetime = value; }
        }

        public struct ShapeModule
        {
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) => this.ps = ps;
            public float xMultiplier { get => ps.velocityX; set => ps.velocityX = value; }
            public float yMultiplier { get => ps.velocityY; set => ps.velocityY = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void Clear()
        {
        }
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> properties = new();

        internal Material()
        {
        }

        public Material(Material source)
        {
            properties = new(source.properties);
            mainTextureOffset = source.mainTextureOffset;
            name = source.name;
        }

        public Vector2 mainTextureOffset { get; set; }
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
    }

    public sealed class Sprite : Object
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Keeps its pixels, row by row from the bottom.</summary>
    public sealed class Texture2D : Texture
    {
        readonly Color32[] pixels;

        Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Nothing is uploaded: the pixels are kept as set.</summary>
        public void Apply()
        {
        }
    }

    /// <summary>An ICMP echo, sent at once; time is the round trip in ms, -1 when it failed.</summary>
    public sealed class Ping
    {
        volatile bool done;
        int ms = -1;

        public Ping(string address) => Task.Run(async () =>
        {
            try
            {
                using var ping = new System.Net.NetworkInformation.Ping();
                var reply = await ping.SendPingAsync(address);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) ms = (int)reply.RoundtripTime;
            }
            catch (Exception)
            {
                // a failure leaves -1, as the engine reports it
            }
            finally
            {
                done = true;
            }
        });

        public bool isDone => done;
        public int time => done ? ms : -1;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped in this stub, unlike Unity, which keeps it in the attribute's
        /// header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped in this stub, unlike Unity, which keeps them in the attribute's
        /// min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
        /// <summary>
        /// The height is dropped in this stub, unlike Unity, which keeps it in the attribute's
        /// height field.
        /// </summary>
        public SpaceAttribute(float height)
        {
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    /// <summary>AddComponent adds the required (non-abstract) components first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) => type = requiredComponent;
    }
}
