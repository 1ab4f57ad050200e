/*
 * Checks the menu scripts by building each one on a bare object and stepping simulated time, then
 * reading the components it drives. GoToScene runs a fade of about one second before the named
 * scene loads, QuitApp raises Application.quitting, hovering toggles sprites and Animator flags,
 * and the preference resetter deletes stored keys only when resetOnStart is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void M1_GoToSceneFadesThenLoadsAndQuitAppQuits()
    {
        var menu = Make<MainMeny>("Menu");
        // A bare object has no fade targets, so the test supplies both and checks that the two
        // move in step.
        menu.fadeCanvasGroup = menu.gameObject.AddComponent<CanvasGroup>();
        menu.fade = Make<Image>("Fade");
        menu.GoToScene("3KattUggla");
        Host.Run(0.5f);
        // Readings between 0.45 and 0.55 at 0.5 s mean a fade from 0 to 1 lasting about one
        // second.
        Assert.InRange(menu.fadeCanvasGroup.alpha, 0.45f, 0.55f);
        Assert.InRange(menu.fade.color.a, 0.45f, 0.55f);
        Host.Run(0.5f);
        Assert.Equal((0f, 1f), (menu.fadeCanvasGroup.alpha, menu.fade.color.a));
        // The scene loads only after the fade ends. At 0.06 s past the one-second mark the named
        // scene is active and the menu object is destroyed, which Unity's overloaded == reports as
        // null.
        Host.Run(0.06f);
        Assert.Equal("3KattUggla", SceneManager.GetActiveScene().name);
        Assert.True(menu == null);

        bool quit = false;
        // The handler has to be subscribed before QuitApp runs, or the event is missed.
        Application.quitting += () => quit = true;
        Make<MainMeny>("Menu").QuitApp();
        Assert.True(quit);
    }

    [Fact]
    public void M2_HoverShowsTheSpritesAndHidesThoseWithoutAnimator()
    {
        var hover = Make<HoverSpriteController>("Button");
        // One sprite has an Animator and one has none, and both start inactive, so both kinds of
        // sprite are covered.
        GameObject animated = new GameObject("Glow", typeof(Animator)), plain = new GameObject("Arrow");
        animated.SetActive(false);
        plain.SetActive(false);
        hover.spritesToShow = new[] { animated, plain };
        ((IPointerEnterHandler)hover).OnPointerEnter(new PointerEventData());
        Assert.True(animated.activeSelf && plain.activeSelf && animated.GetComponent<Animator>().GetBool("HoverIn"));
        ((IPointerExitHandler)hover).OnPointerExit(new PointerEventData());
        Assert.True(animated.activeSelf && animated.GetComponent<Animator>().GetBool("HoverOut"));
        // On exit only the sprite without an Animator is hidden; the animated one stays active
        // with HoverOut set.
        Assert.False(plain.activeSelf);
    }

    [Fact]
    public void M3_CursorIsLockedAtStart()
    {
        Make<LockedCursor>("Cursor");
        Host.Frame();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void M4_PreferencesAreWipedOnlyWithResetOnStart()
    {
        PlayerPrefs.SetInt("level", 2);
        // A resetter left at its default keeps the key through its start frame; the second one,
        // with resetOnStart set, deletes it.
        Make<PlayerPrefsResetter>("Keep");
        Host.Frame();
        Assert.True(PlayerPrefs.HasKey("level"));
        Make<PlayerPrefsResetter>("Wipe").resetOnStart = true;
        Host.Frame();
        Assert.False(PlayerPrefs.HasKey("level"));
    }
}
