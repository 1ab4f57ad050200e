/*
 * xUnit tests that run the enemy's sight, patrol, kill, search and tree-investigation behaviour,
 * the music manager and the death camera through simulated frames, then check states, animator
 * flags, agent speeds, positions and recorded gizmos. Each test builds its objects with helpers
 * such as Enemy, Player, Tree, Make and Box, and advances time with Host.Frame and Host.Run. The
 * static flags SafeZone.playerIsSafe and GrassZone.isInGrassCrawling are set directly to put the
 * player in hiding. The sight cases assume an unrotated enemy looks along +x from eyes 1.5 above
 * its position, as the gizmo test asserts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = EnemyAIWithSight.State;

public class EnemyTests : SceneTest
{
    /// <summary>
    /// Builds a Player-tagged object on the ground plane at (x, 0, z); the tests use it both as the
    /// target and, through Point, as patrol waypoints.
    /// </summary>
    static GameObject Target(float x, float z)
    {
        var target = new GameObject("Player") { tag = "Player" };
        target.transform.position = new Vector3(x, 0f, z);
        return target;
    }

    static Transform Point(float x, float z) => Target(x, z).transform;

    [Fact]
    public void E1_PatrolWalksThePointsInOrderAndWraps()
    {
        Transform[] points = { Point(5f, 0f), Point(5f, 5f), Point(0f, 5f) };
        EnemyAIWithSight enemy = Enemy(0f, 0f, Target(-50f, 0f), points);
        var agent = enemy.GetComponent<NavMeshAgent>();
        var visited = new List<Vector3>();
        for (int i = 0; i < 500; i++)
        {
            Host.Frame();
            // Consecutive duplicates are dropped, so each entry marks a switch to a new waypoint.
            // At speed 2 the three 5-unit legs take about 7.5 s, and the walk back covers 7.07
            // units more, so the 500 frames must end after the third arrival but before the enemy
            // is back at the first point, which would add a fifth entry.
            if (visited.Count == 0 || visited[^1] != agent.destination) visited.Add(agent.destination);
        }
        Assert.Equal(2f, agent.speed);
        Assert.Equal(new[] { 0, 1, 2, 0 }.Select(i => points[i].position), visited);
    }

    /// <summary>
    /// Each call starts from Host.Reset, so the E2 cases share no objects. The obstacle mask covers
    /// only the Wall layer, and the optional wall, given (7, 1, 0) and size (1, 4, 4), stands
    /// between the enemy and a player at (15, 0, 0). Both hiding flags take the same value.
    /// </summary>
    static State Sees(Vector3 at, float scale = 1f, bool wall = false, bool hidden = false)
    {
        Host.Reset();
        EnemyAIWithSight enemy = Enemy(0f, 0f, Target(at.x, at.z));
        enemy.transform.localScale = new Vector3(scale, 1f, 1f);
        Host.Set(enemy, "obstacleMask", (LayerMask)LayerMask.GetMask("Wall"));
        if (wall) Box("Wall", new Vector3(7f, 1f, 0f), new Vector3(1f, 4f, 4f)).layer = LayerMask.NameToLayer("Wall");
        SafeZone.playerIsSafe = GrassZone.isInGrassCrawling = hidden;
        Host.Run(0.04f);
        return enemy.state;
    }

    [Fact]
    public void E2_SightNeedsRadiusAngleAClearLineAndNoHidingInGrass()
    {
        // Worked cases against a radius of 20 and a 45° half-angle around +x: (15, 0, 5) is 15.8
        // away at 18.4° and is seen, (25, 0, 0) is too far, and (10, 0, 12) is 15.6 away but 50.2°
        // off the axis. Doubling the x scale lets (30, 0, 0) be seen, so the radius is expected to
        // grow with that scale.
        Assert.Equal(State.Chasing, Sees(new Vector3(15f, 0f, 5f)));
        Assert.Equal(State.Chasing, Sees(new Vector3(30f, 0f, 0f), scale: 2f));
        Assert.Equal(State.Patrolling, Sees(new Vector3(25f, 0f, 0f)));
        Assert.Equal(State.Patrolling, Sees(new Vector3(10f, 0f, 12f)));
        Assert.Equal(State.Patrolling, Sees(new Vector3(15f, 0f, 0f), wall: true));
        Assert.Equal(State.Patrolling, Sees(new Vector3(15f, 0f, 0f), hidden: true));
    }

    [Fact]
    public void E3_KillsAVisiblePlayerWithin9UnitsThenResetsTreesAfterTheTimeline()
    {
        PhysicsBasedMovement player = Player();
        FallingTree tree = Tree(20f, 20f);
        EnemyAIWithSight enemy = Enemy(-8f, 0f, player.gameObject);
        var timeline = Make<PlayableDirector>("Timeline");
        timeline.duration = 2;
        var cam = Make<DeathCam>("DeathCam");
        cam.cutsceneCamera3 = new GameObject("Camera3");
        cam.fadePanel = Make<Image>("Panel").gameObject;
        Host.Set(enemy, "timeline", timeline);
        Host.Set(enemy, "deathCam", cam);
        // The enemy starts 8 units along -x; after only 0.04 s the assertions expect the kill to
        // have happened, with the agent off, the player frozen and the enemy snapped to (-4.5, 0,
        // 0) facing +x.
        Host.Run(0.04f);
        tree.hasFallen = true;

        Assert.False(enemy.GetComponent<NavMeshAgent>().enabled);
        Assert.True(enemy.GetComponent<Animator>().GetBool("attack"));
        Assert.True(player.GetComponent<Animator>().GetBool("die"));
        Assert.Equal(RigidbodyConstraints.FreezeAll, player.GetComponent<Rigidbody>().constraints);
        Assert.Equal(new Vector3(-4.5f, 0f, 0f), enemy.transform.position);
        Assert.Equal(Vector3.right, enemy.transform.right);
        Assert.True(cam.CutsceneActive);
        Assert.Equal(PlayState.Playing, timeline.state);
        // Two seconds reach the timeline's duration of 2, where the stub director pauses it; the
        // tree and the player's rotation-only constraints are expected to be restored by then.
        Host.Run(2f);
        Assert.False(tree.hasFallen);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, player.GetComponent<Rigidbody>().constraints);
        // Moved 50 units away the player stays out of sight, so one frame after the return the
        // agent walks at patrol speed 2; the agent's velocity is that frame's step over dt,
        // compared to 3 decimals.
        player.transform.position = new Vector3(0f, 0f, 50f);
        enemy.ReturnToPatrolAfterCutscene();
        Host.Frame();
        Assert.Equal(2f, enemy.GetComponent<NavMeshAgent>().velocity.magnitude, 3);
    }

    [Fact]
    public void E4_LostSightLooksAroundThenPatrolsAndASecondSightingRestartsTheWait()
    {
        GameObject player = Target(15f, 0f);
        EnemyAIWithSight enemy = Enemy(0f, 0f, player);
        var animator = enemy.GetComponent<Animator>();
        Host.Run(0.04f);
        player.transform.position = new Vector3(100f, 0f, 0f);
        Host.Run(1f);
        Assert.Equal((State.LostSight, 1f), (enemy.state, animator.speed));
        enemy.transform.position = Vector3.zero;
        player.transform.position = new Vector3(15f, 0f, 0f);
        Host.Frame();
        player.transform.position = new Vector3(100f, 0f, 0f);
        Host.Run(4.5f);
        Assert.False(animator.GetBool("lookAround"));
        Host.Run(2f);
        Assert.True(animator.GetBool("lookAround") && enemy.GetComponent<NavMeshAgent>().isStopped);
        player.transform.position = new Vector3(25f, 0f, 0f);
        Host.Frame();
        player.transform.position = new Vector3(100f, 0f, 0f);
        // After this sighting the flag is again off at 4.5 s and on by 5.1 s, so the wait before
        // looking around falls between those times; within 5 s more the enemy gives up and
        // patrols.
        Host.Run(4.5f);
        Assert.Equal((State.LostSight, false), (enemy.state, animator.GetBool("lookAround")));
        Host.Run(0.6f);
        Assert.True(animator.GetBool("lookAround"));
        Host.Run(5f);
        Assert.Equal(State.Patrolling, enemy.state);
        Assert.False(animator.GetBool("lookAround"));
    }

    [Fact]
    public void E5_AFallenTreeIsPokedThenAbandonedForPatrolOrWhenThePlayerIsSafe()
    {
        EnemyAIWithSight enemy = Enemy(0f, 0f, Target(-15f, 0f));
        var agent = enemy.GetComponent<NavMeshAgent>();
        var animator = enemy.GetComponent<Animator>();
        Host.Frame();
        // A fall 10 units away raises the agent speed to 4, so the walk takes about 2.5 s before
        // the poke starts; 10 s later the poke is over and patrol speed 2 is back.
        enemy.HandleTreeFall(new Vector3(10f, 0f, 0f));
        Assert.Equal(4f, agent.speed);
        Host.Run(2.5f);
        Assert.True(animator.GetBool("poke"));
        Host.Run(10f);
        Assert.False(animator.GetBool("poke"));
        Assert.Equal((State.Patrolling, 2f), (enemy.state, agent.speed));

        enemy.HandleTreeFall(Vector3.zero);
        // With the player safe, the new fall is dropped within one frame and the patrol speed
        // stays at 2.
        SafeZone.playerIsSafe = true;
        Host.Frame();
        Assert.Equal((State.Patrolling, 2f), (enemy.state, agent.speed));
    }

    [Fact]
    public void E6_ReturnAfterCutsceneStopsLookingAndPatrols()
    {
        EnemyAIWithSight enemy = Enemy(0f, 0f, Target(-15f, 0f));
        Host.Frame();
        enemy.state = State.LostSight;
        enemy.GetComponent<Animator>().SetBool("lookAround", true);
        // No frame runs in between, so the state and the lookAround flag are expected to change
        // inside the call itself.
        enemy.ReturnToPatrolAfterCutscene();
        Assert.Equal(State.Patrolling, enemy.state);
        Assert.False(enemy.GetComponent<Animator>().GetBool("lookAround"));
    }

    [Fact]
    public void E7_GizmoDrawsRadiusConeArcAndASightLine()
    {
        GameObject player = Target(15f, 0f);
        EnemyAIWithSight enemy = Enemy(0f, 0f, player);
        Host.Frame();
        enemy.SendMessage("OnDrawGizmosSelected");
        Vector3 eyes = enemy.transform.position + Vector3.up * 1.5f;
        Assert.Equal((eyes, 20f, Color.yellow), Gizmos.wireSpheres.Single());
        Assert.Equal(23, Gizmos.lines.Count);
        // Euler(0, -45, 0) turns +x toward +z, so the first cone edge ends at eyes + (14.14, 0,
        // 14.14), 20 units out at 45°.
        Assert.Equal((eyes, eyes + Quaternion.Euler(0f, -45f, 0f) * enemy.transform.right * 20f, Color.cyan), Gizmos.lines[0]);
        Assert.Equal((eyes, player.transform.position, Color.green), Gizmos.lines[^1]);
        player.transform.position = new Vector3(-15f, 0f, 0f);
        enemy.SendMessage("OnDrawGizmosSelected");
        // With the player at (-15, 0, 0), behind the enemy, the sight line turns red; only the
        // last line is checked, so this holds whether or not the recorded lines are cleared
        // between calls.
        Assert.Equal(Color.red, Gizmos.lines[^1].color);
    }

    [Fact]
    public void E8_MusicFollowsTheEnemyByPriorityAndStaysSingle()
    {
        var music = Make<MusicManager>("Music");
        music.patrolClip = new AudioClip("patrol");
        music.chaseClip = new AudioClip("chase");
        music.safeZoneClip = new AudioClip("safe");
        Assert.True(Make<MusicManager>("Music") == null);
        var source = music.GetComponent<AudioSource>();
        GameObject player = Target(100f, 0f);
        Enemy(0f, 0f, player);
        Host.Frame();
        Assert.Equal((music.patrolClip, true), (source.clip, source.isPlaying));
        // At 19 units, inside the radius of 20 and straight ahead, the music state switches in the
        // same frame, while the chase clip and full volume follow within 2.1 s.
        player.transform.position = new Vector3(19f, 0f, 0f);
        Host.Frame();
        Assert.Equal(MusicManager.MusicState.Chase, music.currentState);
        Host.Run(2.1f);
        Assert.Equal((music.chaseClip, true, 1f), (source.clip, source.isPlaying, source.volume));
        player.transform.position = new Vector3(100f, 0f, 0f);
        // Half a second after sight is lost the state is already Patrol with the volume near 0.5,
        // and the patrol clip is in by 1.1 s, so the old clip fades before the swap.
        Host.Run(0.5f);
        Assert.Equal(MusicManager.MusicState.Patrol, music.currentState);
        Assert.InRange(source.volume, 0.4f, 0.6f);
        Host.Run(0.6f);
        Assert.Equal(music.patrolClip, source.clip);

        // Chase outranks Spejar: with both added Chase is current, and removing it falls back to
        // Spejar.
        music.AddState(MusicManager.MusicState.Spejar);
        music.AddState(MusicManager.MusicState.Chase);
        Assert.Equal(MusicManager.MusicState.Chase, music.currentState);
        music.RemoveState(MusicManager.MusicState.Chase);
        Assert.Equal(MusicManager.MusicState.Spejar, music.currentState);
        music.RemoveState(MusicManager.MusicState.Spejar);
        SafeZone.playerIsSafe = true;
        Host.Run(2.1f);
        Assert.Equal((MusicManager.MusicState.SafeZone, music.safeZoneClip, 1f), (music.currentState, source.clip, source.volume));
        SafeZone.playerIsSafe = false;
        Host.Run(2.1f);
        Assert.Equal((MusicManager.MusicState.Patrol, music.patrolClip), (music.currentState, source.clip));

        SceneManager.LoadScene("Level");
        Host.Frame();
        Assert.Same(music, MusicManager.Instance);
        Assert.True(music != null);
    }

    [Fact]
    public void E9_DeathCameraTakesBothAnglesAndFadesToBlack()
    {
        var cam = Make<DeathCam>("DeathCam");
        cam.cutsceneCamera3 = new GameObject("Camera3");
        cam.fadePanel = Make<Image>("Panel").gameObject;
        cam.fadePanel.SetActive(false);
        cam.tiltAngle = 10f;
        cam.yawAngle = 20f;
        Transform enemy = new GameObject("Enemy").transform, player = Point(0f, 4f);
        player.rotation = Quaternion.Euler(0f, 180f, 0f);
        Transform view = cam.cutsceneCamera3.transform;

        cam.PlayDeathCutscene(player, enemy, null, 3f, 6f);
        Assert.True(cam.cutsceneCamera3.activeSelf);
        Assert.Equal(new Vector3(0f, 2f, -1f), view.position);
        Host.Run(1f);
        // A second call one second into the first cutscene; the fade below ends after about 6.2 s,
        // matching the 6 given to the first call rather than the 1 given here, so a running
        // cutscene is expected not to restart.
        cam.PlayDeathCutscene(player, enemy, null, 0.5f, 1f);
        Host.Run(2.1f);
        Assert.Equal(new Vector3(0f, 2f, 5f), view.position);
        // Yaw is applied on the left, about world up, and tilt on the right, about the view's own
        // x axis, around a view looking along (0, -1, -3); the check allows 0.1°.
        Quaternion expected = Quaternion.AngleAxis(20f, Vector3.up) * Quaternion.LookRotation(new Vector3(0f, -1f, -3f)) * Quaternion.AngleAxis(10f, Vector3.right);
        Assert.True(Quaternion.Angle(expected, view.rotation) < 0.1f);
        Host.Run(2f);
        Assert.InRange(cam.fadePanel.GetComponent<Image>().color.a, 0.4f, 0.6f);
        Host.Run(1.1f);
        Assert.Equal(1f, cam.fadePanel.GetComponent<Image>().color.a);
        Assert.False(cam.cutsceneCamera3.activeSelf || cam.CutsceneActive);
    }
}
