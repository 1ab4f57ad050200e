// The start: plays the engine's part for the menu and the level "3KattUggla". Scenes are built from
// the game's own components when SceneManager loads them, as Unity would from its scene files; typed
// commands drive the frame loop of the stand-in in stubs/.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const string Usage = "commands: play | quit | move X Z SECONDS [run] | key E|Space|C | click large|middle|small | wait SECONDS";

    static GameObject Box(string name, float x, float y, float z, float sx, float sy, float sz, bool trigger = false)
    {
        var g = new GameObject(name, typeof(BoxCollider));
        g.transform.position = new Vector3(x, y, z);
        var box = g.GetComponent<BoxCollider>();
        box.size = new Vector3(sx, sy, sz);
        box.isTrigger = trigger;
        return g;
    }

    static Transform Child(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f)
    {
        var child = new GameObject(name).transform;
        child.parent = parent.transform;
        child.localPosition = new Vector3(x, y, z);
        return child;
    }

    static T Child<T>(GameObject parent, string name) where T : Component => Child(parent, name).gameObject.AddComponent<T>();

    static void BuildMenu()
    {
        var menu = new GameObject("Menu", typeof(CanvasGroup)).AddComponent<MainMeny>();
        menu.fadeCanvasGroup = menu.GetComponent<CanvasGroup>();
        menu.fade = Child<Image>(menu.gameObject, "Fade");
        var hover = Child<HoverSpriteController>(menu.gameObject, "PlayButton");
        hover.spritesToShow = new[] { new GameObject("Glow", typeof(Animator)) };
        new GameObject("Prefs").AddComponent<PlayerPrefsResetter>();
    }

    static void BuildLevel()
    {
        Box("Ground", 0f, -0.5f, 0f, 80f, 1f, 80f).layer = LayerMask.NameToLayer("Ground");
        new GameObject("Cursor").AddComponent<LockedCursor>();
        var music = new GameObject("Music").AddComponent<MusicManager>();
        music.patrolClip = new AudioClip("patrol");
        music.chaseClip = new AudioClip("chase");
        music.safeZoneClip = new AudioClip("safe");
        music.SpejarMusicClip = new AudioClip("spejar");

        GameObject player = Box("Player", 0f, 0f, 0f, 1f, 2f, 1f);
        player.tag = "Player";
        player.GetComponent<BoxCollider>().center = Vector3.up;
        player.AddComponent<PlayerInput>();
        var camera = new GameObject("Camera").transform;
        camera.position = new Vector3(0f, 8f, -10f);
        camera.rotation = Quaternion.Euler(30f, 0f, 0f);
        var movement = player.AddComponent<PhysicsBasedMovement>();
        Host.Set(movement, "groundCheck", Child(player, "GroundCheck", 0f, 0.3f, 0f));
        Host.Set(movement, "cameraTransform", camera);
        Host.Set(movement, "animator", player.AddComponent<Animator>());
        var sounds = player.AddComponent<PlayerSounds>();
        sounds.stepClips = new[] { new AudioClip("step") };
        var prompt = player.AddComponent<PromptUI>();
        prompt.image = Child<Image>(player, "PushPrompt");
        prompt.image.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
        prompt.text = Child<TextMeshProUGUI>(player, "UsePrompt");

        GameObject tree = Box("Tree", 0f, 3f, 2f, 1f, 6f, 1f);
        tree.tag = "Pushable";
        tree.AddComponent<FallingTree>().dustEffect = new GameObject("Dust", typeof(ParticleSystem));

        GameObject enemy = new GameObject("Enemy", typeof(NavMeshAgent), typeof(Animator)) { tag = "Enemy" };
        enemy.transform.position = new Vector3(20f, 0f, 25f);
        var eyes = Child(enemy, "Eyes", 0f, 1.5f, 0f);
        eyes.localRotation = Quaternion.Euler(0f, 90f, 0f);
        var timeline = new GameObject("KillTimeline").AddComponent<PlayableDirector>();
        timeline.duration = 3;
        var deathCam = new GameObject("DeathCam").AddComponent<DeathCam>();
        deathCam.cutsceneCamera3 = new GameObject("CutsceneCamera");
        deathCam.fadePanel = new GameObject("FadePanel", typeof(Image));
        var ai = enemy.AddComponent<EnemyAIWithSight>();
        Host.Set(ai, "player", player);
        Host.Set(ai, "eyes", eyes);
        Host.Set(ai, "animator", enemy.GetComponent<Animator>());
        Host.Set(ai, "timeline", timeline);
        Host.Set(ai, "deathCam", deathCam);
        Host.Set(ai, "patrolPoints", new[] { Box("PatrolA", 20f, 0f, 35f, 0f, 0f, 0f).transform, Box("PatrolB", 20f, 0f, 25f, 0f, 0f, 0f).transform });

        Box("SafeZone", -10f, 1f, 0f, 4f, 4f, 4f, true).AddComponent<SafeZone>();
        Box("Grass", -10f, 1f, 10f, 4f, 4f, 4f, true).AddComponent<GrassZone>();
        Box("Pit", 0f, 1f, -20f, 10f, 4f, 2f, true).AddComponent<DeathZone>().sceneName = "3KattUggla";

        var puzzle = new GameObject("StonePuzzle").AddComponent<StonePuzzleController>();
        Host.Set(puzzle, "animationCooldown", 1f);
        puzzle.correctLargeStoneState = 1;
        puzzle.correctMiddleStoneState = 2;
        puzzle.correctSmallStoneState = 1;
        puzzle.playerAnimator = player.GetComponent<Animator>();
        puzzle.barrierController = new GameObject("Gate").AddComponent<BarrierController>();
        puzzle.barrierController.barrier = Box("Barrier", 10f, 1f, -5f, 4f, 2f, 1f);
        var lever = new GameObject("Lever").AddComponent<Animator>();
        foreach (StoneClick.StoneType type in Enum.GetValues(typeof(StoneClick.StoneType)))
        {
            GameObject g = Box(type + "Stone", 10f + (int)type * 2f, 0.5f, 0f, 1f, 1f, 1f);
            g.AddComponent<AudioSource>().clip = new AudioClip("grind");
            Child<ParticleSystem>(g, "DustBurstFast");
            Child<ParticleSystem>(g, "DustCloudSlow");
            var stone = g.AddComponent<StoneClick>();
            stone.type = type;
            stone.Spak = lever;
            stone.player = puzzle.playerAnimator;
            stone.controller = puzzle;
            var animator = g.AddComponent<Animator>();
            if (type == StoneClick.StoneType.Large) { puzzle.largeStoneAnimator = animator; puzzle.largeStoneTransform = g.transform; }
            if (type == StoneClick.StoneType.Middle) { puzzle.middleStoneAnimator = animator; puzzle.middleStoneTransform = g.transform; }
            if (type == StoneClick.StoneType.Small) { puzzle.smallStoneAnimator = animator; puzzle.smallStoneTransform = g.transform; }
        }
    }

    static string Status()
    {
        var player = UnityEngine.Object.FindFirstObjectByType<PhysicsBasedMovement>();
        var enemy = UnityEngine.Object.FindFirstObjectByType<EnemyAIWithSight>();
        var tree = UnityEngine.Object.FindFirstObjectByType<FallingTree>();
        var puzzle = UnityEngine.Object.FindFirstObjectByType<StonePuzzleController>();
        string level = player == null ? "-" : $"player={player.currentState} pos={player.transform.position} safe={SafeZone.playerIsSafe}"
            + $" enemy={enemy.state} music={MusicManager.Instance?.currentState} tree={(tree.hasFallen ? "fallen" : "standing")}"
            + $" puzzle={(puzzle.puzzleSolved ? "solved" : "unsolved")}";
        return $"t={Time.time:F2} scene={SceneManager.GetActiveScene().name} {level}";
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Main()
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Menu") BuildMenu(); else BuildLevel(); };
        bool quitting = false;
        Application.quitting += () => quitting = true;
        SceneManager.LoadScene("Menu");
        Host.Frame();
        Console.WriteLine(Status());
        string line;
        while (!quitting && (line = Console.ReadLine()) != null)
        {
            string[] word = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = word.Length > 0 ? word[0] : "";
            try
            {
                if (command == "play" && word.Length == 1)
                {
                    UnityEngine.Object.FindFirstObjectByType<MainMeny>().GoToScene("3KattUggla");
                    Host.Run(1.2f);
                }
                else if (command == "quit" && word.Length == 1)
                {
                    // The menu's quit button; in the level, the window closing.
                    var menu = UnityEngine.Object.FindFirstObjectByType<MainMeny>();
                    if (menu) menu.QuitApp();
                    else Application.Quit();
                }
                else if (command == "move" && (word.Length == 4 || word.Length == 5 && word[4] == "run"))
                {
                    Host.SetAxis("Horizontal", Number(word[1]));
                    Host.SetAxis("Vertical", Number(word[2]));
                    Host.HoldButton("Run", word.Length == 5);
                    Host.Run(Number(word[3]));
                    Host.SetAxis("Horizontal", 0f);
                    Host.SetAxis("Vertical", 0f);
                    Host.HoldButton("Run", false);
                    Host.Frame();
                }
                else if (command == "key" && word.Length == 2)
                {
                    Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), word[1]));
                    Host.Run(0.1f);
                }
                else if (command == "click" && word.Length == 2)
                {
                    var type = (StoneClick.StoneType)Enum.Parse(typeof(StoneClick.StoneType), word[1], true);
                    Array.Find(UnityEngine.Object.FindObjectsOfType<StoneClick>(), s => s.type == type).SendMessage("OnMouseDown");
                    Host.Run(0.1f);
                }
                else if (command == "wait" && word.Length == 2)
                    Host.Run(Number(word[1]));
                else
                {
                    Console.WriteLine(Usage);
                    continue;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException)
            {
                Console.WriteLine(Usage);
                continue;
            }
            Console.WriteLine(Status());
        }
    }
}
