using UnityEngine;
using UnityEngine.PlayerLoop;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Every test starts on an empty scene at time zero; the game's shared flags start cleared.
public abstract class SceneTest
{
    protected SceneTest()
    {
        Host.Reset();
        SafeZone.playerIsSafe = false;
        GrassZone.isInGrassCrawling = false;
    }

    protected static T Make<T>(string name, float x = 0f, float y = 0f, float z = 0f) where T : Component
    {
        var g = new GameObject(name);
        g.transform.position = new Vector3(x, y, z);
        return g.AddComponent<T>();
    }
}
