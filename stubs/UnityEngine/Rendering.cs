// A stand-in for Unity's engine: renderers, textures, animation, the camera's projection and the
// immediate-mode GUI. Nothing is drawn; the state is kept for the host to print.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        internal List<Vector3> positions = new List<Vector3>();

        public void SetPosition(int index, Vector3 position)
        {
            while (positions.Count <= index)
            {
                positions.Add(Vector3.zero);
            }
            positions[index] = position;
        }
    }

    public class ParticleSystem : Component { }

    public class AnimationClip : Object { }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        internal Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        /// <summary>The clip last played.</summary>
        public AnimationClip playing;

        public void AddClip(AnimationClip clip, string name) { clips[name] = clip; }

        public void Play(string name) { playing = clips[name]; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Drawn at the object's position in viewport units (0 to 1), its size the scale.</summary>
    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
        public GUIStyle label = new GUIStyle();
    }

    public enum EventType { Repaint }

    /// <summary>The stand-in runs OnGUI once a frame, as its repaint pass.</summary>
    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
    }

    /// <summary>Records what each OnGUI draws, in Engine.Drawn.</summary>
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color backgroundColor = Color.white;

        public static void Box(Rect position, string text) { Engine.Drawn.Add("box " + position + " " + text); }
        public static void Label(Rect position, string text) { Engine.Drawn.Add("label " + position + " " + text); }
        public static void Label(Rect position, Texture image) { Engine.Drawn.Add("label " + position + " [" + (image ? image.name : "none") + "]"); }
    }

    /// <summary>A perspective camera; screen points are in pixels from the bottom-left.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int cullingMask = -1;
        public Color backgroundColor;

        /// <summary>The enabled camera on the active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        Vector3 Local(Vector3 screen)
        {
            return new Vector3((2 * screen.x / Screen.width - 1) * TanHalf * Aspect, (2 * screen.y / Screen.height - 1) * TanHalf, 1);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            return new Ray(transform.position, transform.rotation * Local(screen));
        }

        /// <summary>z of the point is the distance ahead of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            return transform.position + transform.rotation * (Local(screen) * screen.z);
        }

        /// <summary>z of the result is the depth ahead of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3((v.x / (v.z * TanHalf * Aspect) + 1) * Screen.width / 2, (v.y / (v.z * TanHalf) + 1) * Screen.height / 2, v.z);
        }
    }
}
