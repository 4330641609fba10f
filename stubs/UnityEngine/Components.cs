// Stands in for Unity's scene components that draw, animate or play sound (Camera, Renderer, SpriteRenderer,
// ParticleSystem, Animator, Animation, AudioSource...): plain components that keep what is set. Nothing is
// drawn or played. The Animator keeps its parameters and a current state whose normalizedTime runs with
// Time at its speed (no clips exist here, so a state lasts one second). The prefab data may give it the clips
// whose animation events a job waits for (m_Clips: a state's or trigger's name, its length, its events): a
// state played or a trigger set raises its clip's events at the clip's end, in order, on the animated object's
// components, as Unity's SendMessage of an AnimationEvent does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.FindObjects(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.go.CompareTag("MainCamera"));
        public static Camera current => main;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        /// <summary>
        /// The setter ignores its value, so aspect always follows pixelRect in this stub. In Unity,
        /// setting aspect fixes the ratio until ResetAspect is called.
        /// </summary>
        public float aspect { get => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set { } }
        Matrix4x4? projection;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projection.HasValue) return projection.Value;
                var m = Matrix4x4.zero;
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    m.m00 = 1 / (orthographicSize * aspect); m.m11 = 1 / orthographicSize; m.m22 = -2 / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1;
                }
                else
                {
                    float c = 1 / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = c / aspect; m.m11 = c; m.m22 = -(f + n) / (f - n); m.m23 = -2 * f * n / (f - n); m.m32 = -1;
                }
                return m;
            }
            set => projection = value;
        }
        public void ResetProjectionMatrix() => projection = null;
        /// <summary>
        /// This is an empty body, so nothing is rendered. Unity's Camera.Render renders the
        /// camera's view.
        /// </summary>
        public void Render() { }

        float HalfHeight(float dist) => orthographic ? orthographicSize : dist * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeight(v.z), hw = hh * aspect;
            return transform.TransformPoint(new Vector3((v.x * 2 - 1) * hw, (v.y * 2 - 1) * hh, v.z));
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var l = transform.InverseTransformPoint(w);
            float hh = HalfHeight(l.z), hw = hh * aspect;
            return new Vector3(hw == 0 ? 0.5f : (l.x / hw + 1) / 2, hh == 0 ? 0.5f : (l.y / hh + 1) / 2, l.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
        public Ray ScreenPointToRay(Vector3 s)
        {
            var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }



    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This is true whenever the renderer is enabled on an active object. In Unity, isVisible
        /// is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        public Material material
        {
            get { if (mats.Length == 0) return null; if (!ownMats) OwnMaterials(); return mats[0]; }
            set { mats = new[] { value }; ownMats = true; }
        }
        public Material[] materials
        {
            get { if (!ownMats) OwnMaterials(); return (Material[])mats.Clone(); }
            set { mats = (Material[])value.Clone(); ownMats = true; }
        }
        bool ownMats;
        void OwnMaterials() { mats = mats.Select(m => m == null ? null : Instantiate(m)).ToArray(); ownMats = true; }
        public int sortingOrder { get; set; }
        /// <summary>
        /// This is a box of zero size at the transform's position. In Unity, bounds enclose the
        /// rendered mesh or sprite in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
    public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }

    // ---- animation ----
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }
    public class RuntimeAnimatorController : Object { internal RuntimeAnimatorController() { } public AnimationClip[] animationClips { get; } = new AnimationClip[0]; }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float norm, len;
        internal bool looping;
        public int shortNameHash => hash;
        public float normalizedTime => norm;
        public float length => len;
        public float speed => 1f;
        public bool loop => looping;
        public bool IsName(string name) => Animator.StringToHash(name) == hash || Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == hash;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        int stateHash;
        float stateStart;
        // An animator holds its controller, as a prefab's does (a blank one: no clips).
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        public float speed { get; set; } = 1f;
        public bool isInitialized => runtimeAnimatorController != null;
        /// <summary>
        /// This is always empty in this stub, while Unity lists the controller's parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];

        static readonly uint[] crc = Enumerable.Range(0, 256).Select(n => { uint c = (uint)n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; return c; }).ToArray();
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? "")) c = crc[(c ^ b) & 0xFF] ^ (c >> 8);
            return (int)(c ^ 0xFFFFFFFFu);
        }
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { values[id] = true; Enter(id, 0f); }
        public void SetBool(string name, bool v) => values[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => values[id] = v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => values.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int v) => values[StringToHash(name)] = v;
        public void SetInteger(int id, int v) => values[id] = v;
        public void SetFloat(string name, float v) => values[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => values[id] = v;
        /// <summary>
        /// The value is set at once, and dampTime and deltaTime are ignored. Unity moves the
        /// parameter toward the value over the damp time.
        /// </summary>
        public void SetFloat(string name, float v, float dampTime, float deltaTime) => SetFloat(name, v);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void Play(string stateName) => Play(StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1)), -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1)), layer, normalizedTime);
        /// <summary>
        /// The layer argument is ignored, and one current state serves every layer. Unity plays the
        /// state on the given layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { stateHash = stateNameHash; stateStart = Time.time - normalizedTime; Enter(stateNameHash, normalizedTime); }
        /// <summary>
        /// layerIndex is ignored, length is fixed at one second, speed is always 1 and loop is
        /// always false. Unity reports the given layer's state with its clip's real length and
        /// looping.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { hash = stateHash, len = 1f, norm = (Time.time - stateStart) * speed };
        /// <summary>
        /// This is always false because no transitions run in this stub. Unity returns true while
        /// the layer blends between states.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        public void Update(float deltaTime) { stateStart -= deltaTime; due -= deltaTime; }

        // A clip of the prefab data: the state that plays it or the trigger that leads to it, its length, its events.
        [Serializable] public class Clip { public string name = ""; public float length = 1f; public ClipEvent[] events = new ClipEvent[0]; }
        [Serializable] public class ClipEvent { public string functionName = ""; public int intParameter; public string stringParameter; }
        public Clip[] m_Clips = new Clip[0];
        Clip playing;
        float due;
        static readonly List<Animator> running = new List<Animator>();
        void Enter(int hash, float normalizedTime)
        {
            playing = m_Clips.FirstOrDefault(c => StringToHash(c.name) == hash);
            if (playing == null) return;
            due = Time.time + playing.length * (1f - normalizedTime) / (speed > 0f ? speed : 1f);
            if (!running.Contains(this)) running.Add(this);
        }
        // Each frame: the clips that reached their end while their animator plays raise their events.
        internal static void RaiseEvents()
        {
            foreach (var a in running.ToArray())
            {
                if (Object.IsNull(a) || a.playing == null) { running.Remove(a); continue; }
                if (!a.isActiveAndEnabled || Time.time < a.due) continue;
                var clip = a.playing;
                a.playing = null;
                running.Remove(a);
                foreach (var e in clip.events)
                {
                    var receivers = a.gameObject.GetComponents<MonoBehaviour>().Where(b => Engine.HasMethod(b, e.functionName)).ToArray();
                    if (receivers.Length == 0) Debug.LogError("'" + a.gameObject.name + "' AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver!");
                    foreach (var b in receivers) Engine.CallNamed(b, e.functionName, e.stringParameter ?? (object)e.intParameter);
                }
            }
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimationClip : Object
    {
        public AnimationClip() { objName = ""; }
        public float length { get; set; } = 1f;
    }
    public sealed class AnimationState
    {
        internal float start;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 1f;
        public float time { get => (Time.time - start) * speed; set => start = Time.time - value / (speed == 0 ? 1 : speed); }
        public float normalizedTime { get => time / length; set => time = value * length; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
    }
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => playing != null && playing.time < playing.length;
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;
        public void AddClip(AnimationClip c, string newName) => states[newName] = new AnimationState { clip = c, name = newName };
        public bool IsPlaying(string name) => isPlaying && playing.name == name;
        public bool Play() => clip != null ? Play(clip.name) : false;
        public bool Play(string animation)
        {
            if (!states.TryGetValue(animation, out var s))
            {
                if (clip == null || clip.name != animation) return false;
                states[animation] = s = new AnimationState { clip = clip, name = animation };
            }
            playing = s; s.enabled = true; s.time = 0;
            return true;
        }
        public void Stop() { if (playing != null) playing.enabled = false; playing = null; }
        public void Stop(string name) { if (playing?.name == name) Stop(); }
        public IEnumerator GetEnumerator() => states.Values.ToList().GetEnumerator();
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (keys.Length == 1) return keys[0].value;
            var first = keys[0]; var last = keys[keys.Length - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            var a = keys[i]; var b = keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    // ---- sound ----
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal, UnscaledTime }
    public class AudioMixer : Object
    {
        public AudioMixerUpdateMode updateMode { get; set; }
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        internal AudioMixer() { }
        /// <summary>
        /// The value is always stored and true is returned. Unity returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        /// <summary>
        /// A name that was never set gives false in this stub. Unity gives the exposed parameter's
        /// current value.
        /// </summary>
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        /// <summary>
        /// This is always null, while Unity returns the mixer's snapshot of that name.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name) => null;
    }
    public class AudioMixerGroup : Object { internal AudioMixerGroup() { } public AudioMixer audioMixer { get; internal set; } }
    /// <summary>
    /// TransitionTo has an empty body, so no mixer setting changes. In Unity it blends the mixer to
    /// the snapshot over timeToReach.
    /// </summary>
    public class AudioMixerSnapshot : Object { internal AudioMixerSnapshot() { } public void TransitionTo(float timeToReach) { } }
}
