/*
 * Tests the camera, input and engine services around a running game, each from a fresh start
 * through Harness. Input is set by hand and frames are stepped so that the game's per-frame code
 * reads it. Wait sleeps a millisecond each frame and hands 600 to StepUntil as its limit; some
 * tests instead call StepUntil with their own limits. The FBX test reads the same folder twice
 * through a coroutine to check that a second import comes from the written cache. Parameters
 * values are changed in place before the behaviour they gate is exercised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using ZalsaRix.Fbx;

public class CameraTests
{
    /// <summary>
    /// The property reads Backbone.instance on every use, so it follows the current game.
    /// </summary>
    static CameraControl Camera => Backbone.instance.worldCamera;

    /// <summary>Presses and releases a key, a few frames each.</summary>
    static bool Wait(Func<bool> condition) => Harness.StepUntil(() => { Thread.Sleep(1); return condition(); }, 600);

    /// <summary>The objects with a dropaway: the sandbox's walls.</summary>
    static List<ObjectData> Walls() => ModelThread.model.GetObjectsByHasSpec("dropaway").ToList();

    [Fact]
    public void PanKeyMovesCamera()
    {
        Harness.StartSandbox();
        Vector3 before = Camera.transform.position;
        // D is held for 30 frames, then released for 30 more; the camera must have moved more than
        // one unit overall.
        Input.SetKey(KeyCode.D, true);
        Harness.Step(30);
        Input.SetKey(KeyCode.D, false);
        Harness.Step(30);
        Assert.True((Camera.transform.position - before).magnitude > 1f, "camera at " + Camera.transform.position + " from " + before);
        // Pressing H must set the scenario's didHome flag.
        Harness.Press(KeyCode.H);
        Assert.True(Wait(() => ModelThread.model.playerData.scenario.didHome));
    }

    [Fact]
    public void ZoomingInEntersFirstPerson()
    {
        Harness.StartSandbox();
        // First person is switched on before zooming; the mouse is centred and M held for up to
        // 1200 frames until mouse look starts.
        Parameters.values.firstPersonMode = true;
        Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2));
        Input.SetKey(KeyCode.M, true);
        Assert.True(Harness.StepUntil(() => Camera.mouseLook, 1200), "zoom " + Camera.zoomFactor);
        Input.SetKey(KeyCode.M, false);
        // Zooming past the limit switches to a perspective camera and FirstPersonTool.
        Assert.False(Camera.cameraInstance.orthographic);
        Assert.IsType<FirstPersonTool>(Backbone.instance.control.currentTool);
        Vector3 at = Camera.transform.position;
        Input.SetKey(KeyCode.W, true);
        Harness.Step(20);
        Input.SetKey(KeyCode.W, false);
        Assert.NotEqual(at, Camera.transform.position);
        // Escape is expected to leave first person within 60 frames and restore the orthographic
        // camera.
        Harness.Press(KeyCode.Escape);
        Harness.Step(60);
        Assert.False(Camera.mouseLook);
        Assert.True(Camera.cameraInstance.orthographic);
    }

    [Fact]
    public void LowerWallsToggleLowersWalls()
    {
        Harness.StartSandbox();
        // The toggle works on hand-lowered (manual) dropaways, as partitions; the camera lowers the others.
        Walls()[0].GetSpec().dropaway.manual = true;
        // The toggle is taken by its position, the eighth in the top-right bar.
        FlatImageToggleButton lower = Backbone.instance.gameUI.topRightBar.GetComponentsInChildren<FlatImageToggleButton>()[7];
        // The first click lowers the walls to scale 0.4 and the second brings them back to 1.
        foreach (float height in new[] { 0.4f, 1f })
        {
            Harness.Click(lower.gameObject);
            Assert.True(Wait(() => Walls().All(w => Mathf.Abs(w.fbx.GetVisualObject().transform.localScale.y - height) < 0.01f)), "walls not at " + height);
        }
    }

    [Fact]
    public void ScreenshotKeyWritesPng()
    {
        Harness.StartSandbox();
        Harness.Press(KeyCode.F12);
        // One press must write exactly one file into the Screenshots folder under user data.
        string[] shots = Directory.GetFiles(Path.Combine(Harness.UserData, "Screenshots"), "*.png");
        Assert.Single(shots);
        // The first four bytes are the start of the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(shots[0]).Take(4));
    }

    [Fact]
    public void CheatKeyAddsMoney()
    {
        Harness.StartSandbox();
        Parameters.values.cheats = true;
        // F5 is bound to the money cheat with cheats on; one press adds 500.
        Backbone.instance.control.SaveKeyCombination(Control.Key.MONEY, new KeyCombination(KeyCode.F5), false);
        int money = ModelThread.model.playerData.resources.money;
        Harness.Press(KeyCode.F5);
        Assert.True(Wait(() => ModelThread.model.playerData.resources.money == money + 500), "money " + ModelThread.model.playerData.resources.money);
    }

    [Fact]
    public void FbxIsImportedCachedAndReadFromCache()
    {
        Harness.StartToMainMenu();
        string models = Path.Combine(Harness.home, "GameData", "Models");
        Directory.CreateDirectory(models);
        string fbx = Path.Combine(models, "grey_fish.fbx");
        File.Copy(Path.Combine(Harness.Assets, "GameData", "Models", "grey_fish.fbx"), fbx);
        // Import runs the importer as a coroutine on Backbone and waits for its flag; it passes
        // the parent of Models, with a trailing slash.
        List<FBXModel> Import()
        {
            var loaded = new List<FBXModel>();
            bool done = false;
            Backbone.instance.StartCoroutine(Routine());
            System.Collections.IEnumerator Routine()
            {
                yield return new FBXImporter(45f).ReadFBXFilesIn(Path.GetDirectoryName(models) + "/", loaded, Debug.LogException);
                done = true;
            }
            Assert.True(Wait(() => done));
            return loaded;
        }
        Assert.Equal("grey_fish", Import().Single().id);
        // The import writes a cache file into a tc3d folder beside the model.
        string cache = Path.Combine(models, "tc3d", "grey_fish.tc3d");
        Assert.True(File.Exists(cache));
        // The source goes bad but keeps its write time: the second import must come from the cache.
        DateTime written = File.GetLastWriteTime(fbx);
        File.WriteAllText(fbx, "broken");
        File.SetLastWriteTime(fbx, written);
        // Geometry still loads even though the source is now unreadable.
        Assert.NotEmpty(Import().Single().geometries);
    }

    [Fact]
    public void AnimationToPngWritesFrames()
    {
        Harness.StartSandbox();
        string folder = Path.Combine(Harness.home, "PNG_Animations");
        // The component is expected to remove itself once done; the test waits up to 60 frames,
        // then counts two fish frames.
        AnimationToPNG capture = Camera.cameraInstance.gameObject.AddComponent<AnimationToPNG>();
        capture.animationName = "fish";
        capture.folder = folder;
        capture.framesToCapture = 2;
        Assert.True(Harness.StepUntil(() => Camera.cameraInstance.GetComponent<AnimationToPNG>() == null, 60));
        Assert.Equal(2, Directory.GetFiles(folder, "fish*.png").Length);
    }

    [Fact]
    public void SoundDataIsReloaded()
    {
        Harness.StartSandbox();
        Parameters.values.reloadSoundsAtRuntime = true;
        var log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured through a synchronized writer, as logging can come from other
        // threads; the finally restores the console even if stepping throws.
        Console.SetOut(TextWriter.Synchronized(log));
        try { Harness.Step(200); }
        finally { Console.SetOut(console); }
        Assert.Contains("Reloading sound data", log.ToString());
        Assert.Contains("Start loading sounds", log.ToString());
    }

    [Fact]
    public void RenderThreadRunsQueuedActionsOnMainThread()
    {
        Harness.StartToMainMenu();
        int main = Environment.CurrentManagedThreadId;
        var ran = new List<string>();
        var other = new Thread(() =>
        {
            // Queued from another thread, the actions must not run until a frame is stepped; they
            // then run on the main thread.
            RenderThread.Do(() => ran.Add("plain on main " + (Environment.CurrentManagedThreadId == main)));
            // Two actions under the same key leave only the later one to run, so "first" never
            // appears.
            RenderThread.Do("key", () => ran.Add("first"));
            RenderThread.Do("key", () => ran.Add("second"));
        });
        other.Start();
        other.Join();
        Assert.Empty(ran);
        Harness.Step(1);
        Assert.Equal(new[] { "plain on main True", "second" }, ran);
    }

    [Fact]
    public void MeshStoreGivesSpecMeshesAndCollider()
    {
        Harness.StartSandbox();
        // The mesh store's models are keyed by id.
        Assert.Contains("grey_fish", Backbone.instance.meshStore.fbxModelById.Keys);
        // A floor tile inside the walls, with nothing above it.
        VisualObject vo = ModelThread.model.GetObjectsByHasSpec("floor").First(f => f.Get<Coord>(Events.GetPositionCoord) == new Coord(5, 5)).fbx.GetVisualObject();
        Assert.NotEmpty(vo.GetComponentsInChildren<MeshController>());
        // A ray cast straight down from ten units above the tile's collider must hit a SubCollider
        // that leads back to the same visual object.
        Assert.True(Physics.Raycast(new Ray(vo.boxCollider.bounds.center + Vector3.up * 10, Vector3.down), out RaycastHit hit));
        Assert.Same(vo, hit.transform.GetComponent<SubCollider>().GetVisualObject());
    }
}
