// Part of the stand-in for the Unity engine: Animator with parameters, clips that only send animation events (HOST), curves.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
    }

    // HOST: a clip is started by a parameter (see Animator.Set) and only sends its events.
    public class AnimationClip : Object
    {
        public string parameter;
        public object value;
        public string whileParameter;
        public object whileValue;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
        public string stringParameter;
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Always false in this stub, unlike Unity, where it checks the current state's tag.
        /// </summary>
        public bool IsTag(string tag) => false;
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        bool ran;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                if (onEnabled)
                    Enabled();
            }
        }

        // FNV-1a: the same value in every run.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Set(id, true, true);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => parameters[id] = false;
        public bool GetBool(string name) => Get(StringToHash(name)) is true;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value, false);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value, false);
        public void SetFloat(int id, float value) => Set(id, value, false);
        /// <summary>
        /// Both give a default state in this stub, whereas Unity reports the animator's actual
        /// state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        /// <summary>
        /// Does nothing in this stub; Unity's Animator.Update advances the animator by the given
        /// time.
        /// </summary>
        public void Update(float deltaTime) { }

        object Get(int id) => parameters.TryGetValue(id, out object v) ? v : null;
        object Get(int id, object like) => Get(id) ?? (like == null ? null : System.Activator.CreateInstance(like.GetType()));

        void Set(int id, object value, bool trigger)
        {
            object old = Get(id, value);
            parameters[id] = value;
            if (m_Controller == null)
                return;
            foreach (AnimationClip clip in m_Controller.clips)
                if (clip.parameter != null && StringToHash(clip.parameter) == id
                    && (trigger || !Equals(old, value) && (clip.value == null || Equals(clip.value, value))))
                    Play(clip);
        }

        void Play(AnimationClip clip)
        {
            if (clip.whileParameter != null && !Equals(Get(StringToHash(clip.whileParameter), clip.whileValue), clip.whileValue))
                return;
            foreach (AnimationEvent e in clip.events)
                Engine.events.Add((this, e, Time.t + e.time));
        }

        internal override void Enabled()
        {
            if (ran || m_Controller == null)
                return;
            ran = true;
            foreach (AnimationClip clip in m_Controller.clips)
                if (clip.parameter == null)
                    Play(clip);
        }

        // Sends an animation event to every component of this GameObject that has the method.
        internal void Fire(AnimationEvent e)
        {
            bool received = false;
            foreach (Component c in gameObject.components.ToArray())
            {
                MethodInfo m = Engine.Find(c.GetType(), e.functionName);
                if (m == null)
                    continue;
                ParameterInfo[] p = m.GetParameters();
                received = true;
                if (p.Length == 0)
                    Engine.Invoke(m, c, new object[0]);
                else if (p.Length == 1)
                    Engine.Invoke(m, c, new[] { p[0].ParameterType == typeof(string) ? e.stringParameter : (object)e.intParameter });
            }
            if (!received)
                Debug.LogError("AnimationEvent '" + e.functionName + "' on object '" + name + "' has no receiver!");
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        [SerializeField] float t0, v0, t1, v1;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };

        public float Evaluate(float time)
        {
            float u = t1 > t0 ? Mathf.Clamp01((time - t0) / (t1 - t0)) : 1f;
            u = u * u * (3f - 2f * u);
            return v0 + (v1 - v0) * u;
        }
    }
}
