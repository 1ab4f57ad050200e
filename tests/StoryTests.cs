/*
 * Builds the stone puzzle, the dialog, the deadly stone's cutscenes and the glitch effect in code,
 * then checks their timed behaviour by stepping simulated time. Puzzle wires three StoneClick
 * objects to one controller and one shared player Animator. It stores them in fields, so a test
 * can set target turn counts, send OnMouseDown messages and then read the barrier and the sounds.
 */
using TMPro;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Xunit;

public class StoryTests : SceneTest
{
    /// <summary>
    /// Filled by Puzzle and read by Stone, so Puzzle has to create playerModel and puzzle before it
    /// creates any stone.
    /// </summary>
    StonePuzzleController puzzle;
    GameObject barrier;
    Animator playerModel;

    StoneClick Stone(StoneClick.StoneType type, string name)
    {
        var stone = Make<StoneClick>(name);
        stone.gameObject.AddComponent<AudioSource>();
        // Each stone gets two child particle systems, which the tests find through
        // GetComponentsInChildren.
        foreach (string dust in new[] { "DustBurstFast", "DustCloudSlow" })
            new GameObject(dust, typeof(ParticleSystem)).transform.parent = stone.transform;
        stone.type = type;
        stone.Spak = Make<Animator>("Lever");
        stone.player = playerModel;
        stone.controller = puzzle;
        return stone;
    }

    StoneClick[] Puzzle()
    {
        playerModel = Make<Animator>("Player");
        puzzle = Make<StonePuzzleController>("Puzzle");
        puzzle.playerAnimator = playerModel;
        puzzle.barrierController = Make<BarrierController>("Gate");
        puzzle.barrierController.barrier = barrier = new GameObject("Barrier");
        // A one-second cooldown; the click timings in the tests are built around it.
        Host.Set(puzzle, "animationCooldown", 1f);
        var stones = new[] { Stone(StoneClick.StoneType.Large, "Large"), Stone(StoneClick.StoneType.Middle, "Middle"), Stone(StoneClick.StoneType.Small, "Small") };
        puzzle.largeStoneAnimator = stones[0].gameObject.AddComponent<Animator>();
        puzzle.middleStoneAnimator = stones[1].gameObject.AddComponent<Animator>();
        puzzle.smallStoneAnimator = stones[2].gameObject.AddComponent<Animator>();
        puzzle.largeStoneTransform = stones[0].transform;
        puzzle.middleStoneTransform = stones[1].transform;
        puzzle.smallStoneTransform = stones[2].transform;
        // One frame lets the new components start before any click.
        Host.Frame();
        return stones;
    }

    [Fact]
    public void S1_MatchingClicksOpenTheBarrierAndACooldownClickIsIgnored()
    {
        StoneClick[] stones = Puzzle();
        // Target turn counts: Large once, Middle twice, Small once.
        puzzle.correctLargeStoneState = 1;
        puzzle.correctMiddleStoneState = 2;
        puzzle.correctSmallStoneState = 1;

        stones[1].SendMessage("OnMouseDown");
        Assert.True(puzzle.middleStoneAnimator.GetBool("RotateMiddleStone"));
        Assert.True(playerModel.GetBool("moveHands"));
        Assert.True(playerModel.GetBool("pushMiddleHandle"));
        Assert.True(stones[1].Spak.GetBool("push"));
        Assert.All(stones[1].GetComponentsInChildren<ParticleSystem>(), ps => Assert.True(ps.isPlaying));
        AudioSource sound = stones[1].GetComponent<AudioSource>();
        // The click's sound starts between 0.4 and 0.6 s after the click.
        Host.Run(0.4f);
        Assert.False(sound.isPlaying);
        Host.Run(0.2f);
        Assert.True(sound.isPlaying);

        stones[1].SendMessage("OnMouseDown"); // still turning: not counted
        // Large and Small each reach their targets, but Middle has only one counted turn, so the
        // puzzle stays unsolved.
        stones[0].SendMessage("OnMouseDown");
        stones[2].SendMessage("OnMouseDown");
        Host.Run(1.5f);
        // About 2 s after starting, the sound is still playing with its volume below 1, so it is
        // fading out rather than cut off.
        Assert.True(sound.isPlaying && sound.volume < 1f);
        Assert.False(puzzle.puzzleSolved);
        Assert.True(barrier.activeSelf);

        // The second counted Middle turn meets the last target, and the barrier opens within one
        // second.
        stones[1].SendMessage("OnMouseDown");
        Host.Run(1f);
        Assert.True(puzzle.puzzleSolved);
        Assert.False(barrier.activeSelf);
        // Once the fade ends, the sound stops and its volume is back at 1 for the next click.
        Host.Run(1.2f);
        Assert.False(sound.isPlaying);
        Assert.Equal(1f, sound.volume);
    }

    [Fact]
    public void S5_DialogShowsTheFirstLineLaterAndStopsOnTheLast()
    {
        var dialog = Make<DialogManager>("Dialog");
        dialog.dialogUI = new GameObject("DialogUI");
        dialog.dialogUI.SetActive(false);
        dialog.dialogText = Make<TextMeshProUGUI>("Text");
        dialog.dialogLines = new[] { "first", "second" };

        dialog.StartCutscene();
        // The first line appears between 1.4 and 1.5 s after StartCutscene.
        Host.Run(1.4f);
        Assert.False(dialog.dialogUI.activeSelf);
        Host.Run(0.1f);
        Assert.True(dialog.dialogUI.activeSelf);
        Assert.Equal("first", dialog.dialogText.text);

        dialog.OnClickNext();
        Assert.Equal("second", dialog.dialogText.text);
        // Calling next on the last line leaves it showing.
        dialog.OnClickNext();
        Assert.Equal("second", dialog.dialogText.text);
    }

    [Fact]
    public void S2_ResetGlidesTheStonesBackAndZeroesTheCounts()
    {
        StoneClick[] stones = Puzzle();
        // Only Small needs a turn; the single Large click is the turn that the reset must cancel.
        puzzle.correctSmallStoneState = 1;
        stones[0].SendMessage("OnMouseDown");
        Host.Run(1.1f);
        // Middle is set to 80 degrees by hand. After the reset it has 30 to 50 degrees left at one
        // second and is home after about two, so it glides back rather than snapping.
        stones[1].transform.localRotation = Quaternion.Euler(0f, 80f, 0f);
        puzzle.ResetStoneRotations();
        Host.Run(1f);
        Assert.InRange(Quaternion.Angle(Quaternion.identity, stones[1].transform.localRotation), 30f, 50f);
        Host.Run(1.1f);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, stones[1].transform.localRotation), 1);
        // One Small click now solves the puzzle, which shows that the reset zeroed Large's earlier
        // count.
        stones[2].SendMessage("OnMouseDown");
        Host.Run(1.1f);
        Assert.True(puzzle.puzzleSolved);
    }

    [Fact]
    public void S3_DustPlaysAgainAfterTheDelay()
    {
        StoneClick stone = Puzzle()[0];
        ParticleSystem[] dust = stone.GetComponentsInChildren<ParticleSystem>();
        stone.PlayDustWithDelay();
        // The dust replays between 0.2 and 0.32 s after the call.
        Host.Run(0.2f);
        Assert.All(dust, ps => Assert.False(ps.isPlaying));
        Host.Run(0.12f);
        Assert.All(dust, ps => Assert.True(ps.isPlaying));
    }

    [Fact]
    public void S4_DeadlyStonePlaysCutscenesForTheEnemyHitAndThePlayersPress()
    {
        var stone = Box("Stone", Vector3.zero, new Vector3(4f, 4f, 4f), true).AddComponent<DeadlyStone>();
        stone.playerDirector = Make<PlayableDirector>("PlayerTimeline");
        stone.cutsceneTrigger = Make<CutsceneTrigger>("Cutscenes");
        PlayableDirector first = stone.cutsceneTrigger.firstCutscene = Make<PlayableDirector>("FirstCutscene");
        first.duration = stone.playerDirector.duration = 10;
        // With no one in the trigger, endOfFall is sent once here.
        stone.SendMessage("endOfFall");
        Box("Enemy", Vector3.zero, Vector3.one, tag: "Enemy").AddComponent<Rigidbody>().isKinematic = true;
        Host.PressKey(KeyCode.E);
        // An enemy inside the trigger plus an E press leave both directors paused. The next
        // endOfFall then starts the first cutscene.
        Host.Frame();
        Assert.Equal(PlayState.Paused, first.state);
        Assert.Equal(PlayState.Paused, stone.playerDirector.state);
        stone.SendMessage("endOfFall");
        Assert.Equal(PlayState.Playing, first.state);

        Box("Player", Vector3.zero, Vector3.one, tag: "Player").AddComponent<Rigidbody>().isKinematic = true;
        // The 0.04 s run lets the player's trigger entry register before E is pressed.
        Host.Run(0.04f);
        Host.PressKey(KeyCode.E);
        Host.Frame(0.01f);
        Assert.Equal(PlayState.Playing, stone.playerDirector.state);
    }

    [Fact]
    public void S6_GlitchDrivesTheEffectsThenClearsThem()
    {
        var profile = new PostProcessProfile();
        var chroma = new ChromaticAberration();
        var lens = new LensDistortion();
        var grading = new ColorGrading();
        profile.settings.AddRange(new PostProcessEffectSettings[] { chroma, lens, grading });
        var glitch = Make<GlitchEffect>("Glitch");
        glitch.glitchVolume = Make<PostProcessVolume>("Volume");
        glitch.glitchVolume.profile = profile;
        Host.Run(0.1f);
        glitch.TriggerGlitch();
        Host.Run(0.2f);
        // Expected values use the same PingPong of Time.time·2. It maps to 0..1 for chromatic
        // aberration and to −20..20 for lens distortion and tint. For example, at Time.time 0.3, t
        // = 0.6 and the other two give −20 + 24 = 4.
        float t = Mathf.PingPong(Time.time * 2f, 1f);
        Assert.Equal((t, -20f + 40f * t, -20f + 40f * t), (chroma.intensity.value, lens.intensity.value, grading.tint.value));
        // By 0.6 s after the trigger the glitch is over and all three values are 0 again.
        Host.Run(0.4f);
        Assert.Equal((0f, 0f, 0f), (chroma.intensity.value, lens.intensity.value, grading.tint.value));
    }
}
