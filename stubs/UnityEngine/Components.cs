// Stand-in for the Unity engine's built-in components. A renderer and a sound device are not rebuilt: Camera maps
// screen and world orthographically, Canvas keeps its settings, Animator and Animation keep their parameters and
// the state asked for, AudioSource plays its clip for its length in game time without sound, Microphone records
// a silent clip whose position advances in game time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        internal static Camera mainCamera;
        private Rect rectField = new Rect(0, 0, 1, 1);

        public static Camera main
        {
            get
            {
                // Any Camera found is taken and kept, with no check of tag or enabled state,
                // unlike Unity, which gives the first enabled camera tagged MainCamera.
                if (!mainCamera) mainCamera = (Camera)Array.Find(FindObjectsOfType(typeof(Camera)), c => true);
                return mainCamera;
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public Rect rect
        {
            get { return rectField; }
            set { rectField = value; }
        }

        private float UnitsPerPixel => orthographicSize * 2f / (Screen.height * rectField.height);

        private Vector2 ScreenCenter => new Vector2(Screen.width * (rectField.x + rectField.width / 2), Screen.height * (rectField.y + rectField.height / 2));

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 c = ScreenCenter;
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - c.x) * UnitsPerPixel, p.y + (position.y - c.y) * UnitsPerPixel, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector2 c = ScreenCenter;
            Vector3 p = transform.position;
            return new Vector3(c.x + (position.x - p.x) / UnitsPerPixel, c.y + (position.y - p.y) / UnitsPerPixel, position.z - p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3((s.x / Screen.width - rectField.x) / rectField.width, (s.y / Screen.height - rectField.y) / rectField.height, s.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.gameObject.GetComponent<Canvas>();
                    if (c) root = c;
                }
                return root;
            }
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// True whenever the object is active in the hierarchy, unlike Unity, where it is true only
        /// while some camera renders this renderer.
        /// </summary>
        public bool isVisible => gameObject.activeInHierarchy;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        internal bool playing;

        public void Play() => playing = true;
    }

    public struct AnimatorStateInfo
    {
        internal float lengthField;

        public float length => lengthField;
    }

    /// <summary>Keeps the parameters set on it; no clips are played.</summary>
    public sealed class Animator : Behaviour
    {
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal readonly List<string> triggers = new List<string>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public void SetTrigger(string name) => triggers.Add(name);

        /// <summary>
        /// Always a default value with length 0 in this stub, unlike Unity, which describes the
        /// state being moved into during a transition.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Legacy animation: a clip plays for one second of game time.</summary>
    public sealed class Animation : Behaviour
    {
        internal string clip;
        private float endTime;

        public bool isPlaying => Time.time < endTime;

        public bool Play() => Play("default");

        /// <summary>
        /// Any name plays and returns true here, unlike Unity, which returns false when no clip can
        /// be played.
        /// </summary>
        public bool Play(string animation)
        {
            clip = animation;
            endTime = Time.time + 1f;
            return true;
        }

        public void CrossFade(string animation) => Play(animation);

        public void Stop() => endTime = 0f;
    }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
    }

    /// <summary>Plays its clip without sound: time advances in game time up to the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float timeField;
        private float startAt;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying => playing && !paused && Time.time >= startAt;

        public float time
        {
            get { return timeField; }
            set { timeField = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(timeField * clip.frequency); }
            set { time = clip == null || clip.frequency == 0 ? 0f : (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (!paused) timeField = 0f;
            playing = clip != null;
            paused = false;
            startAt = 0f;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            startAt = Time.time + delay;
        }

        public void Pause() => paused = playing;

        public void Stop()
        {
            playing = paused = false;
            timeField = 0f;
        }

        private void Update()
        {
            if (!isPlaying || clip == null) return;
            timeField += Time.deltaTime;
            if (timeField < clip.length) return;
            if (loop)
            {
                timeField = clip.length > 0 ? timeField % clip.length : 0f;
            }
            else
            {
                playing = false;
                timeField = 0f;
            }
        }
    }

    /// <summary>A device: records a silent clip of the asked length; its position advances in game time.</summary>
    public static class Microphone
    {
        private static readonly Dictionary<string, float> recordings = new Dictionary<string, float>();

        /// <summary>
        /// One fixed device name, unlike Unity, which lists the machine's recording devices.
        /// </summary>
        public static string[] devices => new[] { "Microphone" };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recordings[deviceName ?? ""] = Time.time;
            // The loop argument is ignored and the clip stays silent, unlike Unity, which fills
            // the clip from the device.
            return AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        public static void End(string deviceName) => recordings.Remove(deviceName ?? "");
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Always returns true and uses only position and lossy scale, with no rotation or
            // pivot, unlike Unity, which returns false when the point cannot reach the rectangle's
            // plane.
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            Vector3 p = rect.position, s = rect.lossyScale;
            localPoint = new Vector2(s.x == 0 ? 0 : (world.x - p.x) / s.x, s.y == 0 ? 0 : (world.y - p.y) / s.y);
            return true;
        }
    }

    public sealed class Event
    {
        public static Event current { get; set; }
        public Vector2 mousePosition { get; set; }
    }
}
