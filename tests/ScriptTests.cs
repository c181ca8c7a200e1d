/*
 * Drives engine scripts frame by frame through the base class's Frames helper and checks the state
 * they reach at set points. Covers a pulsing loading mask, a golem's slide, the audio play and
 * fade helpers, and OBJ model loading through NativeListener. The model test also writes temporary
 * OBJ and MTL files. The last test checks only the log output, captured through Logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScriptTests : EngineTest {
    [Fact]
    public void LoadingAnimationPulsesUpAndBackTwoSecondsASwing() {
        var mask = new GameObject("BlackMask");
        mask.AddComponent<LoadingAnimation>();
        Frames(1); // Start

        // Each five-frame step moves the uniform scale by 0.05: up to 1.1, back down to 1, then up
        // again. This checks both directions and the turn at each end.
        float[] expected = { 1.05f, 1.1f, 1.05f, 1f, 1.05f, 1.1f };
        foreach (float scale in expected) {
            Frames(5);
            Assert.Equal(new Vector3(scale, scale, scale), mask.transform.localScale);
        }
    }

    [Fact]
    public void GolemSlidesToItsHeightOverThreeSeconds() {
        var golem = new GameObject("Golem");
        golem.transform.localPosition = new Vector3(2, 1.18f, 0);
        golem.AddComponent<Animator>();
        golem.AddComponent<GolemController>().aSourceSceneMusic = golem.AddComponent<AudioSource>();

        // Starting at y 1.18, the golem is 3 lower after 16 frames (-1.82) and another 3 lower
        // after 15 more (-4.82), while x and z stay fixed.
        Frames(16);
        Assert.Equal(new Vector3(2, -1.82f, 0), golem.transform.localPosition);
        Frames(15);
        Assert.Equal(new Vector3(2, -4.82f, 0), golem.transform.localPosition);
    }

    [Fact]
    public void SoundHelpersPlayAndFadeOut() {
        var source = new GameObject("Effects").AddComponent<AudioSource>();
        var runner = new GameObject("Data").AddComponent<Data>();
        var clips = new[] { new AudioClip("shoot") };
        source.PlayRandomClip(clips);
        Assert.True(source.isPlaying && source.clip == clips[0]);

        int completed = 0;
        runner.StartCoroutine(source.StopFadeOut(1, () => completed++));
        // With a fade length of 1, five frames bring the volume to half. After eleven frames the
        // source has stopped, its volume is back at 1 and the callback has run once.
        Frames(5);
        Assert.Equal(0.5f, source.volume, 4);
        Frames(6);
        Assert.False(source.isPlaying);
        Assert.Equal((1f, 1), (source.volume, completed));

        source.PlayClip(clips[0]);
        runner.StartCoroutine(source.StopFadeOut(1, () => completed++));
        // Destroying the source mid-fade means the second callback never runs, so the count stays
        // at 1.
        Object.Destroy(source);
        Frames(12);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void Load3DModelBuildsTheObjWithDataMaterials() {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // The d value picks the material: d 1 maps to standardMat and d 0.5 to transparentMat.
        File.WriteAllText(Path.Combine(dir, "box.mtl"), "newmtl solid\nd 1\nnewmtl glass\nd 0.5\n");
        // The quad 1 2 3 4 becomes triangles 0,1,2 and 0,2,3. The negative indices count back from
        // the four vertices, so -4, -2, -1 become 0, 2, 3.
        File.WriteAllText(Path.Combine(dir, "box.obj"), "mtllib box.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\n" +
            "usemtl solid\nf 1/1/1 2/2/2 3/3/3 4/4/4\nusemtl glass\nf -4 -2 -1\n");
        var data = new GameObject("Data").AddComponent<Data>();
        data.standardMat = new Material { name = "standard" };
        data.transparentMat = new Material { name = "transparent" };
        new GameObject("ObjReader").AddComponent<ObjReader>();

        new GameObject("NativeListener").AddComponent<NativeListener>().Load3DModel(Path.Combine(dir, "box.obj"));

        // Each usemtl group becomes its own child renderer, named after its material and kept in
        // file order.
        var parts = GameObject.Find("box").GetComponentsInChildren<MeshRenderer>();
        Assert.Equal(new[] { "solid", "glass" }, parts.Select(r => r.gameObject.name));
        Assert.Equal(new[] { data.standardMat, data.transparentMat }, parts.Select(r => r.sharedMaterial));
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, parts[0].GetComponent<MeshFilter>().mesh.triangles);
        Assert.Equal(new[] { 0, 2, 3 }, parts[1].GetComponent<MeshFilter>().mesh.triangles);
    }

    [Fact]
    public void Load3DModelWithoutAReaderOnlyLogs() {
        var listener = new GameObject("NativeListener").AddComponent<NativeListener>();
        // With no ObjReader in the scene, loading only writes this message to the log.
        Assert.Contains("ObjReader does not exist!", Logged(() => listener.Load3DModel("box.obj")));
    }
}
