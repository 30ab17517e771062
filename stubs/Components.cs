// A stand-in for the Unity engine, not the engine: plain 2D physics, renderers, particles and UI.
// Nothing is drawn, and contacts are reported by the host, not computed.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        public bool freezeRotation;
        public bool isKinematic;
        Vector2 force;

        // The mass is 1; a kinematic body takes no force. An impulse acts at once, a force over the
        // next physics step.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic)
                return;
            if (mode == ForceMode2D.Impulse)
                velocity += force;
            else
                this.force += force;
        }

        internal void Move()
        {
            // No gravity acts in this stub, unlike Unity, where a dynamic Rigidbody2D also falls
            // under Physics2D.gravity times its gravityScale.
            velocity = (velocity + force * Time.deltaTime) * (1f / (1f + drag * Time.deltaTime));
            force = Vector2.zero;
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
    }

    public class CircleCollider2D : Collider2D { }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public class Sprite : Object { }

    public class Material
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
    }

    public class Renderer : Behaviour
    {
        Material ownMaterial;
        public Material material => ownMaterial ??= new Material();
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public SpriteDrawMode drawMode;
    }

    public class ParticleSystem : Component
    {
        public MainModule main;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true in this stub until Stop is called; in Unity a non-looping system
        /// stops playing by itself once its duration ends and its particles die.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            public float duration;
            public MinMaxCurve startLifetime;
        }

        public struct MinMaxCurve
        {
            public float constantMax;
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
