/*
 * Provides the builders that the test classes use to assemble scenes in code. The assembly
 * attribute turns off parallel runs, because every test works on the same static host world and
 * static flags that the constructor resets.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.PlayerLoop;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Every test starts on an empty scene at time zero; the game's shared flags start cleared. The
// builders set objects up as a scene file would.
public abstract class SceneTest
{
    /// <summary>
    /// Set by Player; tests rotate it to steer camera-relative movement.
    /// </summary>
    protected Transform playerCamera;

    protected SceneTest()
    {
        Host.Reset();
        // xUnit creates a new instance for each test, so these statics are cleared before every
        // test and do not carry over from the last one.
        SafeZone.playerIsSafe = false;
        GrassZone.isInGrassCrawling = false;
    }

    protected static T Make<T>(string name, float x = 0f, float y = 0f, float z = 0f) where T : Component
    {
        var g = new GameObject(name);
        g.transform.position = new Vector3(x, y, z);
        return g.AddComponent<T>();
    }

    /// <summary>
    /// The trigger flag and tag set how the game's trigger handlers and tag checks treat this box.
    /// </summary>
    protected static GameObject Box(string name, Vector3 at, Vector3 size, bool trigger = false, string tag = "Untagged")
    {
        var g = new GameObject(name, typeof(BoxCollider)) { tag = tag };
        g.transform.position = at;
        g.GetComponent<BoxCollider>().size = size;
        g.GetComponent<BoxCollider>().isTrigger = trigger;
        return g;
    }

    // A player standing on a "Ground"-layer floor whose top is y = 0.
    protected PhysicsBasedMovement Player(float x = 0f, float z = 0f)
    {
        // The floor is 1 thick and centred at y −0.5, so its top is at 0; its width of 200 leaves
        // room for the tests that move the player to x ±10 or 20.
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f)).layer = LayerMask.NameToLayer("Ground");
        GameObject p = Box("Player", new Vector3(x, 0f, z), new Vector3(1f, 2f, 1f), tag: "Player");
        // Moving the centre up one unit makes the 2-tall box span y 0 to 2, with its feet at the
        // transform origin.
        p.GetComponent<BoxCollider>().center = Vector3.up;
        p.AddComponent<PlayerInput>();
        var check = new GameObject("GroundCheck").transform;
        check.parent = p.transform;
        // The ground check sits 0.3 above the feet; the step-zone test measures against this
        // height.
        check.localPosition = new Vector3(0f, 0.3f, 0f);
        playerCamera = new GameObject("Camera").transform;
        var move = p.AddComponent<PhysicsBasedMovement>();
        // Private serialized fields are set by their names, in the way the inspector would set
        // them.
        Host.Set(move, "groundCheck", check);
        Host.Set(move, "cameraTransform", playerCamera);
        Host.Set(move, "animator", p.AddComponent<Animator>());
        // A 0.1 s run lets the player's start-up frames finish before the test acts.
        Host.Run(0.1f);
        return move;
    }

    /// <summary>
    /// The tree is 6 tall and centred at y 3, so it stands on the floor from 0 to 6. The default z
    /// of 2 puts it 2 ahead of a player at the origin.
    /// </summary>
    protected static FallingTree Tree(float x = 0f, float z = 2f) =>
        Box("Tree", new Vector3(x, 3f, z), new Vector3(1f, 6f, 1f), tag: "Pushable").AddComponent<FallingTree>();

    // An enemy whose eyes look along its transform.right, as its model is built.
    protected static EnemyAIWithSight Enemy(float x, float z, GameObject player = null, params Transform[] patrolPoints)
    {
        var e = new GameObject("Enemy", typeof(NavMeshAgent), typeof(Animator)) { tag = "Enemy" };
        e.transform.position = new Vector3(x, 0f, z);
        var eyes = new GameObject("Eyes").transform;
        eyes.parent = e.transform;
        eyes.localPosition = new Vector3(0f, 1.5f, 0f);
        eyes.localRotation = Quaternion.Euler(0f, 90f, 0f);
        var ai = e.AddComponent<EnemyAIWithSight>();
        Host.Set(ai, "eyes", eyes);
        Host.Set(ai, "animator", e.GetComponent<Animator>());
        // May be null; the world tests build enemies with no player.
        Host.Set(ai, "player", player);
        Host.Set(ai, "patrolPoints", patrolPoints);
        return ai;
    }
}
