using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Xunit;

public class StoryTests : SceneTest
{
    StonePuzzleController puzzle;
    GameObject barrier;
    Animator playerModel;

    StoneClick Stone(StoneClick.StoneType type, string name)
    {
        var stone = Make<StoneClick>(name);
        stone.gameObject.AddComponent<AudioSource>();
        foreach (string dust in new[] { "DustBurstFast", "DustCloudSlow" })
            new GameObject(dust, typeof(ParticleSystem)).transform.SetParent(stone.transform);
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
        Host.Set(puzzle, "animationCooldown", 1f);
        var stones = new[] { Stone(StoneClick.StoneType.Large, "Large"), Stone(StoneClick.StoneType.Middle, "Middle"), Stone(StoneClick.StoneType.Small, "Small") };
        puzzle.largeStoneAnimator = stones[0].gameObject.AddComponent<Animator>();
        puzzle.middleStoneAnimator = stones[1].gameObject.AddComponent<Animator>();
        puzzle.smallStoneAnimator = stones[2].gameObject.AddComponent<Animator>();
        puzzle.largeStoneTransform = stones[0].transform;
        puzzle.middleStoneTransform = stones[1].transform;
        puzzle.smallStoneTransform = stones[2].transform;
        Host.Frame();
        return stones;
    }

    [Fact]
    public void S1_MatchingClicksOpenTheBarrierAndACooldownClickIsIgnored()
    {
        StoneClick[] stones = Puzzle();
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
        Host.Run(0.4f);
        Assert.False(sound.isPlaying);
        Host.Run(0.2f);
        Assert.True(sound.isPlaying);

        stones[1].SendMessage("OnMouseDown"); // still turning: not counted
        stones[0].SendMessage("OnMouseDown");
        stones[2].SendMessage("OnMouseDown");
        Host.Run(1.5f);
        Assert.True(sound.volume < 1f);
        Assert.False(puzzle.puzzleSolved);
        Assert.True(barrier.activeSelf);

        stones[1].SendMessage("OnMouseDown");
        Host.Run(1f);
        Assert.True(puzzle.puzzleSolved);
        Assert.False(barrier.activeSelf);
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
        Host.Run(1.4f);
        Assert.False(dialog.dialogUI.activeSelf);
        Host.Run(0.1f);
        Assert.True(dialog.dialogUI.activeSelf);
        Assert.Equal("first", dialog.dialogText.text);

        dialog.OnClickNext();
        Assert.Equal("second", dialog.dialogText.text);
        dialog.OnClickNext();
        Assert.Equal("second", dialog.dialogText.text);
    }
}
