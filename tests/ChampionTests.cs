/*
 * Checks the champion scene through the host: loading a champion by name from the app, the four
 * buttons and when they show, stepping and random choice of animations, skins and speed reaching
 * child renderers and animators, and taps on a champion. Most tests load the knight with
 * LoadKnight and drive it with the same text commands the app sends, so the asserted state and
 * texture names come from the knight's own data.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ChampionTests : EngineTest {
    /// <summary>
    /// Reads the renderer's own material, not its sharedMaterial, since the skin test below shows
    /// skins are written to the former.
    /// </summary>
    private static string Texture(Component c) { return c.GetComponent<Renderer>().material.GetTexture("_MainTex").name; }

    [Fact]
    public void LoadingAChampionPlacesItUnderTheSpawnerAndLiftsTheMask() {
        LoadKnight();
        Run("NativeListener LoadSceneAsync knight");

        var hero = Object.FindObjectsOfType<ChampionController>().Single();
        Assert.Equal(GameObject.FindGameObjectWithTag("Spawner").transform, hero.transform.parent);
        Assert.False(SceneController.instance.blackMask.activeSelf);
    }

    [Fact]
    public void AnUnknownChampionLogsAnErrorAndKeepsTheMask() {
        Host.Start(false, null);
        // An unknown name comes out as a logged ArgumentNullException, not a thrown one, and the
        // Spawner lookup converts to false, so none was created.
        Assert.Contains("ArgumentNullException", Logged(() => Run("NativeListener LoadSceneAsync dragon")));
        Assert.True(SceneController.instance.blackMask.activeSelf);
        Assert.False(GameObject.FindGameObjectWithTag("Spawner"));
    }

    [Fact]
    public void TheChampionStartsOnSkinZeroAndTheButtonsDriveIt() {
        var knight = LoadKnight();
        // Skin zero carries the red texture, and a knight with several states and skins shows all
        // four buttons.
        Assert.Equal("knight_red", Texture(knight));
        Assert.All(Object.FindObjectsOfType<ButtonHandler>(), b => Assert.True(b.gameObject.activeSelf));

        Run("Next OnClick");
        Assert.Equal("Attack", knight.animator.state);
        Run("Previous OnClick");
        Assert.Equal("Dance", knight.animator.state);
        // Repeat replays the last animation picked by the buttons, Dance, not the state now shown,
        // so the state is forced to Idle first to tell the two apart.
        knight.animator.CrossFade("Idle", 0);
        Run("Repeat OnClick");
        Assert.Equal("Dance", knight.animator.state);
        Run("ChangeSkin OnClick");
        Assert.Equal("knight_blue", Texture(knight));
    }

    [Fact]
    public void OneSkinHidesChangeSkinAndOneStateHidesTheAnimationButtons() {
        Host.Start(false, null);
        Application.LoadLevelAsync("ChampionPlatform");
        var buttons = Object.FindObjectsOfType<ButtonHandler>();
        // Each call adds a new champion with the given numbers of states and skins and runs one
        // frame, after which the buttons are checked.
        ChampionController Champion(int states, int skins) {
            var champion = new GameObject("champion").AddComponent<ChampionController>();
            champion.gameObject.AddComponent<Animator>();
            champion.allStates = Enumerable.Repeat("Idle", states).ToArray();
            champion.skins = Enumerable.Range(0, skins).Select(i => new Skins(new Texture2D())).ToArray();
            Engine.Frame(Host.FrameTime);
            return champion;
        }

        Champion(1, 2);
        // The expected arrays put the three animation buttons first and ChangeSkin last: one state
        // hides the first three, two skins keep ChangeSkin.
        Assert.Equal(new[] { false, false, false, true }, buttons.Select(b => b.gameObject.activeSelf));
        Champion(2, 1);
        Assert.Equal(new[] { true, true, true, false }, buttons.Select(b => b.gameObject.activeSelf));
    }

    [Fact]
    public void NextAndPreviousWrapWithinOneToLengthMinusOne() {
        var knight = LoadKnight();
        // Previous from a fresh knight wraps round to Taunt and Next from Taunt wraps to Dance, so
        // the steps run over Dance, Attack and Taunt and never reach Idle; the twenty random draws
        // check the same.
        knight.PlayPreviousAnimation();
        Assert.Equal("Taunt", knight.animator.state);
        knight.PlayNextAnimation();
        Assert.Equal("Dance", knight.animator.state);
        for (int i = 0; i < 20; i++) {
            knight.PlayRandomAnimation();
            Assert.NotEqual("Idle", knight.animator.state);
        }
    }

    [Fact]
    public void SkinsAndSpeedReachEveryRendererAndAnimator() {
        var knight = LoadKnight();
        var shared = knight.GetComponent<Renderer>().sharedMaterial;
        knight.SetPreviousSkin();
        knight.SetSkinByIndex(2);
        Engine.Frame(Host.FrameTime);

        var armour = knight.transform.Cast<Transform>().Single();
        Assert.Equal(armour.GetComponent<Animator>(), knight.animator);
        knight.SetAnimationSpeed(0.5f);
        Assert.All(knight.GetComponentsInChildren<Animator>(), a => Assert.Equal(0.5f, a.speed));
        knight.SetSkinByIndex(1);
        // Index 1 is the blue skin; both the knight and its child get it, while the shared
        // material's texture stays null.
        Assert.Equal("knight_blue", Texture(knight));
        Assert.Equal("knight_blue", Texture(armour));
        Assert.Null(shared.GetTexture("_MainTex"));
    }

    [Fact]
    public void TheAppStopsAndPlaysAnimationAndChangesSkin() {
        var knight = LoadKnight();
        Run("NativeListener StopAnimation");
        Assert.Equal(0, knight.animator.speed);
        Run("NativeListener PlayAnimation");
        Assert.Equal(1, knight.animator.speed);
        Run("NativeListener ChangeSkin knight");
        Assert.Equal("knight_blue", Texture(knight));
    }

    [Fact]
    public void TappingAChampionPlaysARandomAnimationOnItAlone() {
        var knight = LoadKnight();
        var other = (GameObject)Object.Instantiate(knight.gameObject, new Vector3(20, 0, 0), Quaternion.identity);
        // 540, 960 is the middle of the 1080 by 1920 screen; the copy at x = 20 is not under that
        // point, so only the knight's animator gets a state.
        Run("touch began 540 960", "touch ended 540 960");

        Assert.Contains(knight.animator.state, new[] { "Dance", "Attack", "Taunt" });
        Assert.Null(other.GetComponent<Animator>().state);
    }

    [Fact]
    public void ATouchThatMovesIsNoTap() {
        var knight = LoadKnight();
        // Movement between began and ended means no tap, so no animation starts.
        Run("touch began 540 960", "touch moved 550 960", "touch moved 550 960", "touch ended 550 960");
        Assert.Null(knight.animator.state);
    }
}
