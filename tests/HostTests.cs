/*
 * Drives the host from outside through Host.Start, text commands to Host.Run and Engine's frame
 * and input calls, and checks the effects: the start-up call to the app, the camera orbit under
 * drags, pinches and flings, the mask and camera reset, the back key, cleanup, orientation names,
 * mute, the advert in a separate process, the golem, the gyro camera and the single listener.
 * Positions are pixels on the 1080 by 1920 screen.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

public class HostTests : EngineTest {
    private static Transform CameraTransform { get { return Camera.main.transform; } }

    [Fact]
    public void StartUpOpensMainAndTellsTheApp() {
        // Start-up logs the unityEngineIsLoaded call to the app, keeps Data and leaves no
        // MainSceneLoader.
        Assert.Contains("host: unityEngineIsLoaded", Logged(() => Host.Start(false, null)));
        Assert.True(GameObject.Find("Data"));
        Assert.False(UnityEngine.Object.FindObjectOfType<MainSceneLoader>());
    }

    [Fact]
    public void DragTurnsTheOrbitWithinItsLimits() {
        LoadKnight();
        // Taking the reset angles (10, 0, 0) as start, 100 px right and 200 px up give yaw 10 and
        // pitch 30, a tenth of a degree per pixel, at distance 5. The repeated move at the same
        // point comes before the release, so the angles can be checked exactly.
        Run("touch began 540 960", "touch moved 640 760", "touch moved 640 760", "touch ended 640 760");
        Assert.Equal(new Vector3(30, 10, 0), CameraTransform.eulerAngles);
        Assert.Equal(5, Vector3.Distance(CameraTransform.position, Vector3.zero), 4);

        Run("touch began 540 960", "touch moved 540 0", "touch moved 540 0", "touch ended 540 0");
        // A 960 px upward drag would add 96 degrees; pitch stops at 60.
        Assert.Equal(60, CameraTransform.eulerAngles.x, 3);
    }

    [Fact]
    public void MouseDragTurnsTheOrbitInTheEditor() {
        Host.Start(true, null);
        Run("NativeListener LoadSceneAsync knight", "mouse down 540 960", "mouse move 740 960", "mouse move 740 960", "mouse up 740 960");
        // In the editor the mouse turns the same way: 200 px right gives yaw 20, pitch stays 10.
        Assert.Equal(new Vector3(10, 20, 0), CameraTransform.eulerAngles);
    }

    [Fact]
    public void PinchMovesTheCameraWithinMinAndMaxDistance() {
        LoadKnight();
        // The fingers spread from 400 to 600 px apart and the camera comes from 5 to 4.4, so 0.003
        // per pixel.
        Run("touch began 340 960 began 740 960", "touch moved 240 960 moved 840 960");
        Assert.Equal(4.4f, Vector3.Distance(CameraTransform.position, Vector3.zero), 4);
        // Corners are about 2203 px apart, which would pull the camera in by about 4.8; it stops
        // at 3. Closing to 1 px would push it out by about 6.6; it stops at 8, also after swinging
        // back and forth.
        Run("touch moved 0 0 moved 1080 1920");
        Assert.Equal(3, Vector3.Distance(CameraTransform.position, Vector3.zero), 4);
        Run("touch moved 540 960 moved 541 960", "touch moved 0 0 moved 1080 1920", "touch moved 540 960 moved 541 960");
        Assert.Equal(8, Vector3.Distance(CameraTransform.position, Vector3.zero), 4);
    }

    [Fact]
    public void AFlingSpinsOnAndSlows() {
        LoadKnight();
        Run("touch began 540 960", "touch moved 640 960", "touch ended 640 960");
        float[] yaw = new float[3];
        for (int i = 0; i < 3; i++) {
            yaw[i] = CameraTransform.eulerAngles.y;
            Engine.Frame(Host.FrameTime);
        }
        // A release right after a move keeps the yaw growing on later frames, by less each time.
        Assert.True(yaw[1] - yaw[0] > yaw[2] - yaw[1] && yaw[2] > yaw[1]);

        // A purely vertical fling spins on too.
        Run("wait 4", "touch began 540 960", "touch moved 540 860", "touch ended 540 860");
        float pitch = CameraTransform.eulerAngles.x;
        Engine.Frame(Host.FrameTime);
        Assert.True(CameraTransform.eulerAngles.x > pitch);

        // Quick leftward flings add up past the cap and still spin leftward.
        Run("wait 4");
        for (int i = 0; i < 5; i++) Run("touch began 1000 960", "touch moved 600 960", "touch ended 600 960");
        yaw[0] = CameraTransform.eulerAngles.y;
        Engine.Frame(Host.FrameTime);
        // Adding 540, taking the rest of 360 and subtracting 180 maps the yaw change into -180 to
        // 180, so a step across 0 reads right: from 2 to 358 gives 896 % 360 - 180 = -4, leftward.
        Assert.True((CameraTransform.eulerAngles.y - yaw[0] + 540) % 360 - 180 < 0);
    }

    [Fact]
    public void MaskAndResetCamera() {
        LoadKnight();
        SceneController.instance.ShowMask();
        Assert.True(SceneController.instance.blackMask.activeSelf);
        Run("NativeListener HideMask");
        Assert.False(SceneController.instance.blackMask.activeSelf);

        Run("touch began 540 960", "touch moved 640 760", "touch moved 640 760", "touch ended 640 760");
        var target = new GameObject("target").transform;
        target.position = new Vector3(10, 0, 0);
        SceneController.instance.ResetCamera(target);
        Assert.Equal(new Vector3(10, 0, 0), CameraTransform.eulerAngles);
        // Euler(10, 0, 0) turns (0, 0, -5) to about (0, 0.87, -4.92), so the camera sits 5 behind
        // the target, raised, at about (10, 0.87, -4.92).
        Assert.Equal(target.position + Quaternion.Euler(10, 0, 0) * new Vector3(0, 0, -5), CameraTransform.position);
    }

    [Fact]
    public void BackShowsTheMaskAndTellsTheApp() {
        LoadKnight();
        Engine.KeyUp(KeyCode.Escape);
        Assert.Contains("host: onUnityBackPressed", Logged(() => Engine.Frame(Host.FrameTime)));
        Assert.True(SceneController.instance.blackMask.activeSelf);

        // Started in a scene without a mask, such as the golem's, it still tells the app.
        Engine.Reset();
        // The static instance is cleared by hand so no scene controller from the knight load is
        // reached.
        SceneController.instance = null;
        Host.Start(false, "Golem");
        Assert.Contains("host: onUnityBackPressed", Logged(() => Run("key Escape")));
    }

    [Fact]
    public void CleanUpReloadsMainAndTellsTheApp() {
        LoadKnight();
        // The wait lets 0.2 s of frames run after CleanUp before the app call, mask, Data and
        // Spawner are checked.
        string log = Logged(() => Run("NativeListener CleanUp", "wait 0.2"));
        Assert.Contains("host: onCleanUpFinish", log);
        Assert.True(SceneController.instance.blackMask.activeSelf);
        Assert.True(GameObject.Find("Data"));
        Assert.False(GameObject.FindGameObjectWithTag("Spawner"));
    }

    [Fact]
    public void OrientationFollowsTheAppsNames() {
        Host.Start(false, null);
        var names = new[] { "Portrait-Up", "Portrait-Down", "Landscape-Left", "Landscape-Right" };
        // The app's left and right are swapped against the engine's: Landscape-Left gives
        // LandscapeRight.
        var expected = new[] { ScreenOrientation.Portrait, ScreenOrientation.PortraitUpsideDown, ScreenOrientation.LandscapeRight, ScreenOrientation.LandscapeLeft };
        for (int i = 0; i < names.Length; i++) {
            Run("NativeListener SetScreenOrientation " + names[i]);
            Assert.Equal(expected[i], Screen.orientation);
        }
    }

    [Fact]
    public void MuteSilencesTheGolemOnThePhoneOnly() {
        Host.Start(false, null);
        Run("NativeListener SetMute true");
        Assert.True(NativeListener.instance.IsMuted());
        Application.LoadLevelAsync("Golem");
        Run("Golem Shoot");
        var golem = GolemController.instance;
        Assert.False(golem.aSourceSceneMusic.isPlaying || golem.aSource.isPlaying);

        // With isEditor set, a fresh golem load plays music and shot although the mute is still
        // on.
        Application.isEditor = true;
        Application.LoadLevelAsync("Golem");
        Run("Golem Shoot");
        Assert.True(GolemController.instance.aSourceSceneMusic.isPlaying && GolemController.instance.aSource.isPlaying);
        Run("NativeListener SetMute false");
        Assert.False(NativeListener.instance.IsMuted());
    }

    [Fact]
    public void TheAdvertShowsOnThePhoneOnly() {
        string RunExample(string args) {
            var info = new ProcessStartInfo("dotnet", "Example.dll " + args) {
                RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory
            };
            using var example = Process.Start(info);
            example.StandardInput.WriteLine("NativeListener showAdvert");
            // Closing standard input ends the command stream; ReadToEnd collects all the example
            // prints.
            example.StandardInput.Close();
            return example.StandardOutput.ReadToEnd();
        }
        Assert.Contains("advert shown", RunExample(""));
        Assert.DoesNotContain("advert shown", RunExample("--editor"));
    }

    [Fact]
    public void TheGolemActsAndShoots() {
        Host.Start(false, "Golem");
        var golem = GolemController.instance;
        Run("GolemAttack OnClick");
        Assert.True(golem.GetComponent<Animator>().GetBool("Attack"));
        Run("wait 0.1");
        Assert.False(golem.GetComponent<Animator>().GetBool("Attack"));

        Run("wait 3", "Golem Shoot");
        var bullet = GameObject.Find("Bullet(Clone)");
        // The bullet appears one unit against bulletPosition's right axis; after 5 s more it is
        // destroyed and compares false.
        Assert.Equal(golem.bulletPosition.position - golem.bulletPosition.right, bullet.transform.position);
        Assert.Contains(golem.aSource.clip, golem.shootClips);
        Assert.True(golem.aSource.isPlaying && golem.pSystem.isPlaying);
        Run("wait 5");
        Assert.False(bullet);
    }

    [Fact]
    public void TheKnifeSoundPlaysUnlessMutedOnThePhone() {
        Host.Start(false, "Golem");
        Run("Golem PlayKnifeSound");
        Assert.True(GolemController.instance.aSource.isPlaying);
        Assert.Equal(GolemController.instance.knifeClip, GolemController.instance.aSource.clip);

        // Stopping first makes isPlaying show the second call did nothing; the listener is reached
        // by its object name.
        GolemController.instance.aSource.Stop();
        Run("_NativeListener SetMute true", "Golem PlayKnifeSound");
        Assert.False(GolemController.instance.aSource.isPlaying);
    }

    [Fact]
    public void TheGyroCameraFollowsSmoothlyAndPinchChangesTheFieldOfView() {
        Host.Start(false, "Golem");
        Run("wait 2");
        Assert.Equal(Vector3.up * -1, CameraTransform.forward);
        // The reading is a quarter turn about x; the camera does not face forward at once but
        // reaches it within 2 s.
        Run("gyro 0.70710677 0 0 0.70710677");
        Assert.NotEqual(Vector3.forward, CameraTransform.forward);
        Run("wait 2");
        Assert.Equal(Vector3.forward, CameraTransform.forward);

        Run("touch began 340 960 began 740 960");
        // Both fingers move 10 px outward per step, ending 560 px apart with the view at 40; the
        // second loop runs to i = -4, 320 px apart, where it reads 70.
        for (int i = 1; i <= 8; i++) Run($"touch moved {340 - 10 * i} 960 moved {740 + 10 * i} 960");
        Assert.Equal(40, Camera.main.fieldOfView);
        for (int i = 7; i >= -4; i--) Run($"touch moved {340 - 10 * i} 960 moved {740 + 10 * i} 960");
        Assert.Equal(70, Camera.main.fieldOfView);
    }

    [Fact]
    public void OneListenerPersistsAcrossSceneLoads() {
        var made = NativeListener.instance;
        Assert.Equal("_NativeListener", made.gameObject.name);
        Host.Start(false, null);
        Run("_NativeListener CleanUp", "wait 0.2");
        // Reading the instance before start-up already gives the listener, and after the cleanup
        // reload it is still the only one.
        Assert.Same(made, UnityEngine.Object.FindObjectsOfType<NativeListener>().Single());
        Assert.Same(made, NativeListener.instance);
    }
}
