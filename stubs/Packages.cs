// Stand-in for Unity's packages and modules (not the engine): navigation without a mesh, timelines,
// scene loading, uGUI, TextMeshPro, event interfaces, Input System and Post Processing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.PlayerLoop;

namespace UnityEngine.AI
{
    // No mesh: the agent walks a straight line to its destination.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, acceleration = 8f, angularSpeed = 120f, stoppingDistance;
        public bool updateRotation = true, isStopped;
        public bool hasPath { get; private set; }
        public Vector3 destination { get; private set; }
        public Vector3 velocity { get; private set; }
        public bool pathPending => false;
        public bool isOnNavMesh => enabled;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;

        // The flat floor's nearest point: the agent keeps its height.
        public bool SetDestination(Vector3 target)
        {
            destination = new Vector3(target.x, transform.position.y, target.z);
            hasPath = true;
            return true;
        }

        public void ResetPath() => hasPath = false;

        internal void Step(float dt)
        {
            velocity = Vector3.zero;
            Vector3 to = destination - transform.position;
            if (!enabled || isStopped || !hasPath || to.magnitude <= stoppingDistance || dt <= 0f) return;
            Vector3 step = to.magnitude <= speed * dt ? to : to.normalized * speed * dt;
            transform.position += step;
            velocity = step / dt;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    // The frames advance a playing timeline to its duration, where it stops.
    public class PlayableDirector : Behaviour
    {
        public double duration, time;
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;

        internal void Step(float dt)
        {
            if (state != PlayState.Playing) return;
            time += dt;
            if (time < duration) return;
            time = 0;
            state = PlayState.Paused;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public enum LoadSceneMode { Single, Additive }

    // A load takes effect at the end of the frame: every object not kept by DontDestroyOnLoad is
    // destroyed and sceneLoaded lets the host build the scene.
    public static class SceneManager
    {
        static string active = "";
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Host.RequestLoad(sceneName);

        internal static void Loaded(string sceneName)
        {
            active = sceneName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            active = "";
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : Behaviour { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : Behaviour
    {
        public PostProcessProfile profile;
    }

    public class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessEffectSettings : Object { }
    public class FloatParameter { public float value; }

    public class ChromaticAberration : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }
    public class LensDistortion : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }
    public class ColorGrading : PostProcessEffectSettings { public FloatParameter tint = new FloatParameter(); }
}

// Imported by the scripts, nothing used from them: a namespace of another assembly needs a type
// to be seen.
namespace UnityEngine.UIElements { internal class Unused { } }
