/*
 * Checks the world objects by building scenes with the SceneTest helpers, stepping time and
 * asserting on rotations, positions, states and static flags. The falling tree counts pushes into
 * a sway and then a fall, spawns dust, alerts the nearest free enemy and later stands back up.
 * Other tests cover the safe and grass zones' shared flags, the death zone's scene load, the
 * prompt fades, dust on sharp turns and the shrub's sway about its starting yaw.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldTests : SceneTest
{
    [Fact]
    public void W1_QuickPressesSwayFallDustAlertTheNearestEnemyAndRespawn()
    {
        Player();
        FallingTree tree = Tree();
        tree.creakSound = new AudioClip("creak");
        var dust = new GameObject("Dust", typeof(ParticleSystem));
        // A one-second dust effect, so the removal of the spawned clone can be timed.
        dust.GetComponent<ParticleSystem>().main.duration = 1f;
        dust.GetComponent<ParticleSystem>().main.startLifetime.constantMax = 1f;
        tree.dustEffect = dust;
        // The tree at (0, 3, 2) is about 8 from near, 28 from far and 3 from busy. busy is sent a
        // tree fall first, so near, the closest free enemy, is the one expected to respond.
        EnemyAIWithSight near = Enemy(0f, 10f), far = Enemy(0f, 30f), busy = Enemy(0f, 5f);
        Host.Frame();
        busy.HandleTreeFall(Vector3.zero);
        // Five E presses 0.2 s apart count as quick presses.
        for (int i = 0; i < 5; i++)
        {
            Host.PressKey(KeyCode.E);
            Host.Run(0.2f);
        }
        // The tree creaks more than once while it sways but has not fallen yet.
        Host.Run(1.2f);
        Assert.True(tree.audioSource.oneShots.Count > 1);
        Assert.False(tree.hasFallen);
        Host.Run(2.8f);
        // The fallen tree tips 70 degrees and leans within 21 degrees of +z, away from the player
        // at the origin.
        Assert.Equal(70f, Quaternion.Angle(Quaternion.identity, tree.transform.rotation), 1);
        Assert.True(Vector3.Angle(tree.transform.up, Vector3.forward) < 21f);
        ParticleSystem spawned = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "Dust(Clone)");
        Assert.True(spawned.isPlaying);
        // The dust spawns under the tree's x and z, at y 0.5.
        Assert.Equal(new Vector3(0f, 0.5f, 2f), spawned.transform.position);
        Assert.Equal(EnemyAIWithSight.State.GoToTree, near.state);
        Assert.Equal(EnemyAIWithSight.State.Patrolling, far.state);
        Host.Run(2.1f);
        Assert.True(spawned == null);
        // After three more seconds the tree is standing again with hasFallen cleared, ready for
        // another push.
        Host.Run(3f);
        Assert.False(tree.hasFallen);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, tree.transform.rotation), 1);
    }

    [Fact]
    public void W1_SlowPressesDoNotToppleAndResetCancelsASway()
    {
        FallingTree tree = Tree();
        Host.Frame();
        for (int i = 0; i < 5; i++)
        {
            // Presses 0.6 s apart are too slow to add up to a fall, and the tree ends upright.
            tree.RegisterPress(Vector3.forward);
            Host.Run(0.6f);
        }
        Host.Run(2f);
        Assert.False(tree.hasFallen);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, tree.transform.rotation), 1);

        // Five presses at once start a sway. ResetTreeState in mid-sway cancels it, and the tree
        // ends upright and not fallen.
        for (int i = 0; i < 5; i++) tree.RegisterPress(Vector3.forward);
        Host.Run(1f);
        Assert.NotEqual(0f, Quaternion.Angle(Quaternion.identity, tree.transform.rotation), 1);
        tree.ResetTreeState();
        Host.Run(3f);
        Assert.False(tree.hasFallen);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, tree.transform.rotation), 1);
    }

    [Fact]
    public void W2_SafeZoneMarksThePlayerWhileInsideAndEnabled()
    {
        PhysicsBasedMovement player = Player();
        GameObject zone = Box("Safe", new Vector3(10f, 1f, 0f), new Vector3(4f, 4f, 4f), true);
        zone.AddComponent<SafeZone>();
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        Assert.True(SafeZone.playerIsSafe);
        player.transform.position = Vector3.zero;
        Host.Frame();
        Assert.False(SafeZone.playerIsSafe);
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        // Disabling the zone with the player inside clears the flag at once, with no frame in
        // between.
        zone.SetActive(false);
        Assert.False(SafeZone.playerIsSafe);
        // A second zone elsewhere sets the flag again, so it is not stuck off.
        Box("Safe", new Vector3(-10f, 1f, 0f), new Vector3(4f, 4f, 4f), true).AddComponent<SafeZone>();
        player.transform.position = new Vector3(-10f, 0f, 0f);
        Host.Frame();
        Assert.True(SafeZone.playerIsSafe);
    }

    [Fact]
    public void W3_GrassHidesOnlyACrouchingPlayer()
    {
        PhysicsBasedMovement player = Player();
        Box("Grass", new Vector3(0f, 1f, 0f), new Vector3(4f, 4f, 4f), true).AddComponent<GrassZone>();
        // Crouching inside the grass sets both flags and standing up clears both. Crouching and
        // then leaving the grass clears them too.
        Host.PressKey(KeyCode.C);
        Host.Run(0.04f);
        Assert.True(SafeZone.playerIsSafe && GrassZone.isInGrassCrawling);
        Host.PressKey(KeyCode.C);
        Host.Run(0.04f);
        Assert.False(SafeZone.playerIsSafe || GrassZone.isInGrassCrawling);
        Host.PressKey(KeyCode.C);
        Host.Run(0.04f);
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        Assert.False(SafeZone.playerIsSafe || GrassZone.isInGrassCrawling);
    }

    [Fact]
    public void W4_DeathZoneLoadsItsSceneForThePlayerOnly()
    {
        Box("Pit", Vector3.zero, new Vector3(4f, 4f, 4f), true).AddComponent<DeathZone>().sceneName = "Level";
        // An enemy in the pit loads nothing; an empty active-scene name means no scene has loaded.
        Box("Enemy", Vector3.zero, Vector3.one, tag: "Enemy").AddComponent<Rigidbody>().isKinematic = true;
        Host.Frame();
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Box("Player", Vector3.zero, Vector3.one, tag: "Player").AddComponent<Rigidbody>().isKinematic = true;
        Host.Frame();
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void W5_PromptsFadeTheImageAndShowTheText()
    {
        PhysicsBasedMovement player = Player();
        var prompt = player.gameObject.AddComponent<PromptUI>();
        prompt.image = Make<Image>("PushPrompt");
        var group = prompt.image.gameObject.AddComponent<CanvasGroup>();
        group.alpha = 0f;
        prompt.text = Make<TextMeshProUGUI>("UsePrompt");
        // The push zone is at x 10 and the use zone at x 20; the player moves between them.
        Box("PushZone", new Vector3(10f, 1f, 0f), new Vector3(4f, 4f, 4f), true, "Pushable");
        Box("UseZone", new Vector3(20f, 1f, 0f), new Vector3(4f, 4f, 4f), true, "Interactable");
        Host.Frame();
        Assert.False(prompt.text.gameObject.activeSelf);

        player.transform.position = new Vector3(10f, 0f, 0f);
        // The image fades in over about 0.6 s, reaching about half at 0.3.
        Host.Run(0.3f);
        Assert.InRange(group.alpha, 0.4f, 0.6f);
        Host.Run(0.3f);
        Assert.Equal(1f, group.alpha);
        player.transform.position = new Vector3(20f, 0f, 0f);
        // Going straight from the push zone to the use zone leaves the image mid-fade at 0.76 s
        // and shows the text.
        Host.Run(0.76f);
        Assert.InRange(group.alpha, 0.4f, 0.6f);
        Assert.True(prompt.text.gameObject.activeSelf);
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.8f);
        Assert.Equal(1f, group.alpha);
        // Outside every zone, 1.6 s brings the alpha to 0 and hides the text.
        player.transform.position = Vector3.zero;
        Host.Run(1.6f);
        Assert.Equal(0f, group.alpha);
        Assert.False(prompt.text.gameObject.activeSelf);

        // With no image assigned, entering the push zone leaves the group at 0.
        prompt.image = null;
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.6f);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void W6_ASharpTurnReplaysTheDust()
    {
        var turner = Make<DustFromRotation>("Cart");
        var dust = turner.GetComponent<ParticleSystem>();
        Host.Frame();
        // A 3 degree turn does not start the dust; the next turn of 7 more degrees does.
        turner.transform.rotation = Quaternion.Euler(0f, 3f, 0f);
        Host.Run(0.12f);
        Assert.False(dust.isPlaying);
        turner.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
        Host.Run(0.12f);
        Assert.True(dust.isPlaying);
    }

    [Fact]
    public void W7_ShrubSwaysAboutItsYAxisFromItsStart()
    {
        var shrub = Make<ShrubSway>("Shrub");
        Quaternion start = Quaternion.Euler(0f, 40f, 0f);
        shrub.transform.rotation = start;
        Host.Run(0.5f);
        // The sway is recomputed from the shrub's own speed, offset and amount at the current time
        // and added to the starting 40 degree yaw. This shows that it turns about y, relative to
        // where the shrub started.
        float sway = Mathf.Sin(Time.time * shrub.swaySpeed + shrub.randomOffset) * shrub.swayAmount;
        Assert.Equal(Quaternion.Euler(0f, 40f + sway, 0f) * Vector3.forward, shrub.transform.forward);
    }
}
