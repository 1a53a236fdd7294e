/*
 * Plays the pause menu, the notes list and photo mode in the shop scene, then drives photo mode
 * directly against objects built in code. The scene tests go through host commands and read the
 * screen dump, Time.timeScale and the save folder. The rig tests build a bare eye parented to a
 * body, add containment boxes, a wall or a mesh shell, and fly with held keys. FlyFor enters photo
 * mode, flies, reads the position and exits, so every call starts again from the eye the rig
 * placed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class PauseAndPhotoTests : GameTest
{
    static string Saves => Path.Combine(DataFolder, "saves");

    [Fact]
    public void J21_PauseMenu_ResumeSaveNotesPhotoOptionsAndQuit()
    {
        Start("FlowerShop", 3f);
        Do("goto Note_Uncle");
        Press("<Keyboard>/e");
        Press("<Keyboard>/escape");
        Press("<Keyboard>/escape");
        Assert.Contains("Paused", Screen);
        Assert.Equal(0f, Time.timeScale);

        Click("Save");
        Assert.Contains("Saved", Screen);
        Assert.True(File.Exists(Path.Combine(Saves, "slot0.json")));
        Click("Notes");
        Assert.Contains("From your uncle", Screen);
        Click("From your uncle");
        Assert.Contains("A word from your old uncle", Screen);
        Press("<Keyboard>/escape");
        Click("Back");
        Click("Options");
        Assert.Contains("Display", Screen);
        Press("<Keyboard>/escape");
        Assert.Contains("Paused", Screen);

        // P leaves photo mode with time running again; Escape and Resume then leave time at 1 with
        // the menu gone.
        Click("Photo Mode");
        Assert.True(PhotoMode.IsActive);
        Press("<Keyboard>/p");
        Assert.False(PhotoMode.IsActive);
        Assert.Equal(1f, Time.timeScale);
        Press("<Keyboard>/escape");
        Click("Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Paused", Screen);

        Press("<Keyboard>/escape");
        // Half a second into Save and Quit, the music bus is already between -60 and -20 dB. A
        // second later the front end offers Continue, because the slot now exists.
        Click("Save and Quit");
        Engine.Run(0.5f);
        Assert.InRange(Bus("Music"), -60f, -20f);   // the buses fade with the picture
        Engine.Run(1f);
        Assert.Contains("New Game", Screen);
        Assert.Contains("Continue", Screen);
    }

    [Fact]
    public void SaveFailure_RetryKeepsTheDialogUntilItWorks_BackReturns()
    {
        Start("FlowerShop", 3f);
        // While the failure dialog is up, the pause menu is hidden. Retry keeps failing while the
        // folder is a file, and Back returns to the pause menu with time still at 0.
        Directory.Delete(Saves, true);
        File.WriteAllText(Saves, "");   // the save folder cannot be written
        Press("<Keyboard>/escape");
        Click("Save");
        Assert.Contains("could not be saved", Screen);
        Assert.DoesNotContain("Paused", Screen);
        Click("Retry");
        Assert.Contains("could not be saved", Screen);
        Click("Back");
        Assert.DoesNotContain("could not be saved", Screen);
        Assert.Contains("Paused", Screen);
        Assert.Equal(0f, Time.timeScale);

        // Save and Quit waits on the same dialog. Once the folder is back, Retry writes the slot
        // and the held quit carries on to the front end.
        Click("Save and Quit");
        Assert.Contains("could not be saved", Screen);
        File.Delete(Saves);
        Directory.CreateDirectory(Saves);
        Click("Retry");
        Assert.True(File.Exists(Path.Combine(Saves, "slot0.json")));
        Engine.Run(1.5f);
        Assert.Contains("Continue", Screen);   // the quit it held back goes on
    }

    [Fact]
    public void CollectedNotes_ListsTheReadOnesInOrderAndReviewsThem()
    {
        Start("FlowerShop", 3f);
        Press("<Keyboard>/escape");
        Click("Notes");
        Assert.Contains("No notes yet", Screen);
        Click("Back");
        // The notes are marked with the list closed and shown by reopening it. Dad sits above Mum
        // even though Mum was marked first, and the unread sister's note is absent.
        GameProgress.MarkNoteRead("mum");
        GameProgress.MarkNoteRead("dad");
        Click("Notes");
        string list = Screen;
        Assert.DoesNotContain("No notes yet", list);
        Assert.DoesNotContain("From your sister", list);
        Assert.True(list.IndexOf("From Dad") < list.IndexOf("From Mum"));
        // Opening a note replaces the list. Each Escape goes back one level, first to the list and
        // then to the pause menu.
        Click("From Mum");
        Assert.DoesNotContain("From Dad", Screen);
        Press("<Keyboard>/escape");
        Assert.Contains("From Dad", Screen);
        Press("<Keyboard>/escape");
        Assert.Contains("Paused", Screen);
    }

    [Fact]
    public void J23_PhotoMode_FliesContainedTakesAPhotoAndGivesTheCameraBack()
    {
        Start("FlowerShop", 3f);
        Camera cam = Camera.main;
        Vector3 eye = cam.transform.localPosition;
        Transform parent = cam.transform.parent;
        // Photo mode detaches the camera, and the mouse move turns it round before W flies it
        // forward.
        Press("<Keyboard>/p");
        Assert.Contains("Photo Mode", Screen);
        Assert.Null(cam.transform.parent);
        Do("mouse 1800 0");   // turn round to the front wall
        Engine.Step();
        Do("hold <Keyboard>/w");
        Engine.Run(2f);
        Do("release <Keyboard>/w");
        Assert.InRange(cam.transform.position.z, 0.1f, 1.2f);   // stopped at the wall, not through it
        Do("hold <Keyboard>/space");
        Engine.Run(2f);
        Do("release <Keyboard>/space");
        Assert.InRange(cam.transform.position.y, 2.95f, 3.0001f);   // held inside the shop's box

        // Each E saves a photo. The second, taken in the same second, still gets its own file, so
        // two files remain.
        Press("<Keyboard>/e");
        Engine.Run(0.5f);
        Assert.Contains("Photo saved: Photo_", Screen);
        Press("<Keyboard>/e");   // a second shot in the same second keeps the first
        Engine.Run(0.5f);
        string shots = Path.Combine(DataFolder, "Screenshots");
        // Polls for up to 200 × 20 ms, which is four seconds, until at least two files exist and
        // every one is over 8 bytes.
        for (int i = 0; i < 200 && !(Directory.Exists(shots) && Directory.GetFiles(shots).Length > 1 && Directory.GetFiles(shots).All(f => new FileInfo(f).Length > 8)); i++) System.Threading.Thread.Sleep(20);   // written off the main thread
        string[] photos = Directory.GetFiles(shots, "Photo_*.png");
        Assert.Equal(2, photos.Length);
        Assert.Equal(0x89, File.ReadAllBytes(photos[0])[0]);

        Press("<Keyboard>/escape");
        Assert.False(PhotoMode.IsActive);
        Assert.Same(parent, cam.transform.parent);
        Assert.Equal(eye, cam.transform.localPosition);
        Assert.DoesNotContain("Photo Mode", Screen);
    }
    // A first-person eye at the given place and heading, and photo mode ready to borrow it.
    static (PhotoMode photo, Camera cam) PhotoRig(Vector3 eye, float yaw)
    {
        GameInputs.EnsureExists();
        var body = new GameObject("Body");
        body.transform.SetPositionAndRotation(eye, Quaternion.Euler(0f, yaw, 0f));
        var eyeGo = new GameObject("Eye");
        eyeGo.tag = "MainCamera";
        eyeGo.transform.SetParent(body.transform, false);
        var cam = eyeGo.AddComponent<Camera>();
        cam.fieldOfView = 60f;
        return (new GameObject("Photo").AddComponent<PhotoMode>(), cam);
    }

    /// <summary>
    /// The size goes into localScale, and the extents asserted below follow it. For example, a
    /// 4×3×4 box centred at y 1.5 spans x and z from -2 to 2 and y from 0 to 3.
    /// </summary>
    static GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.transform.localScale = size;
        return go;
    }

    /// <summary>
    /// Reads the position before Exit, because Exit returns the eye to where it began.
    /// </summary>
    static Vector3 FlyFor(PhotoMode photo, Camera cam, float seconds, string key = "<Keyboard>/w")
    {
        photo.Enter();
        Engine.Step();
        InputFeed.Hold(key);
        Engine.Run(seconds);
        InputFeed.Release(key);
        Engine.Step();
        Vector3 at = cam.transform.position;
        photo.Exit();
        return at;
    }

    [Fact]
    public void PhotoMode_StaysInItsBoxesAndStopsAtWalls()
    {
        var (photo, cam) = PhotoRig(new Vector3(0f, 1.5f, 0f), 0f);
        Box("RoomA", new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 4f)).AddComponent<PhotoContainmentBox>();
        var roomB = Box("RoomB", new Vector3(0f, 1.5f, 4f), new Vector3(4f, 3f, 4f));
        roomB.AddComponent<PhotoContainmentBox>();
        // RoomA covers z from -2 to 2 and RoomB from 2 to 6. Four seconds forward cross from A
        // into B and stop at B's far side, z 6.
        Vector3 end = FlyFor(photo, cam, 4f);
        Assert.InRange(end.z, 5.95f, 6.0001f);   // through A into B, held at B's far side

        // The destroy takes effect after a step, leaving only A, whose far side is at z 2.
        Object.Destroy(roomB);
        Engine.Step();
        Assert.InRange(FlyFor(photo, cam, 3f).z, 1.95f, 2.0001f);   // only A left

        // The wall's near face is at z 1.45, so ending between 1.2 and 1.27 leaves a gap of 0.18
        // to 0.25.
        Box("Wall", new Vector3(0f, 1.5f, 1.5f), new Vector3(4f, 3f, 0.1f)).AddComponent<BoxCollider>();
        Assert.InRange(FlyFor(photo, cam, 3f).z, 1.2f, 1.27f);   // short of the wall by the camera's radius
        Assert.Equal(new Vector3(0f, 1.5f, 0f), cam.transform.position);   // exit puts the eye back
    }

    [Fact]
    public void PhotoMode_SlidesAlongItsShell()
    {
        // Starting 0.005 inside the shell's z = 2 face at 60° yaw, the forward move is about 0.87
        // sideways in x for every 0.5 in z.
        var (photo, cam) = PhotoRig(new Vector3(0f, 1.5f, 1.995f), 60f);
        var shell = Box("Shell", new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 4f));
        var mesh = new Mesh();
        var corners = new List<Vector3>();
        // Bits 0, 1 and 2 of i pick -0.5 or 0.5 for x, y and z, which gives the eight corners of a
        // unit cube. The 4×3×4 scale stretches that cube to the shell's extent.
        for (int i = 0; i < 8; i++) corners.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
        mesh.SetVertices(corners);
        mesh.RecalculateBounds();
        shell.AddComponent<MeshFilter>().sharedMesh = mesh;
        shell.AddComponent<PhotoContainmentVolume>();
        shell.SetActive(false);
        Box("RoomA", new Vector3(0f, 1.5f, 0f), new Vector3(1f, 1f, 1f)).AddComponent<PhotoContainmentBox>();   // ignored with a shell

        photo.Enter();
        Assert.True(shell.activeSelf);
        InputFeed.Hold("<Keyboard>/w");
        Engine.Step();
        Vector3 met = cam.transform.position;
        // After one step, the eye has been pushed back from 1.995 to about 1.82, while x still
        // advanced.
        Assert.InRange(met.z, 1.81f, 1.83f);     // stopped off the wall by the camera's radius
        Assert.InRange(met.x, 0.028f, 0.035f);   // keeping the whole sideways part of the move
        Engine.Run(4f);
        Vector3 end = cam.transform.position;
        Assert.True(end.z <= 2f && end.x <= 2f && end.x > 1.6f);   // slid along into the corner, still inside
        InputFeed.Release("<Keyboard>/w");
        photo.Exit();
        Assert.False(shell.activeSelf);        // only photo mode uses it
        // Entering again reactivates the shell, so flying up stops below its top at y 3.
        Assert.InRange(FlyFor(photo, cam, 2f, "<Keyboard>/space").y, 2.7f, 3f);
    }

    [Fact]
    public void PhotoMode_LensRowsAdjustAndExitRestoresTheCamera()
    {
        var (photo, cam) = PhotoRig(new Vector3(0f, 1.5f, 0f), 0f);
        Transform parent = cam.transform.parent;
        photo.Enter();
        Engine.Step();
        // Photo mode stops time and detaches the camera. The aperture row starts selected at
        // f/2.8, one step right gives f/4, and twelve more presses hold at f/22.
        Assert.Equal(0f, Time.timeScale);
        Assert.Null(cam.transform.parent);
        Assert.Contains("> Aperture   f/2.8", Screen);
        InputFeed.Press("<Keyboard>/rightArrow");
        Engine.Step();
        Assert.Equal(4f, cam.aperture);
        for (int i = 0; i < 12; i++) { InputFeed.Press("<Keyboard>/rightArrow"); Engine.Run(0.05f); }
        Assert.Equal(22f, cam.aperture);   // the last stop

        InputFeed.Press("<Keyboard>/downArrow");
        Engine.Step();
        // Moving focus by hand lowers focusDistance by 0.04 to 0.51 and switches autofocus off.
        // The next row down turns autofocus back on.
        float focus = cam.focusDistance;
        InputFeed.Press("<Keyboard>/leftArrow");
        Engine.Step();
        Assert.Contains("Autofocus   Off", Screen);   // a hand focus turns autofocus off
        Assert.InRange(cam.focusDistance, focus - 0.51f, focus - 0.04f);
        InputFeed.Press("<Keyboard>/downArrow");
        Engine.Step();
        InputFeed.Press("<Keyboard>/rightArrow");
        Engine.Step();
        Assert.Contains("> Autofocus   On", Screen);

        InputFeed.Press("<Keyboard>/upArrow");   // up from the top wraps to field of view
        Engine.Step();
        // Three presses up from Autofocus pass the focus and aperture rows before wrapping. Twelve
        // presses right then raise the field of view to 110°.
        InputFeed.Press("<Keyboard>/upArrow");
        Engine.Step();
        InputFeed.Press("<Keyboard>/upArrow");
        Engine.Step();
        Assert.Contains("> Field of view   60°", Screen);
        for (int i = 0; i < 12; i++) { InputFeed.Press("<Keyboard>/rightArrow"); Engine.Run(0.05f); }
        Assert.Equal(110f, cam.fieldOfView);

        // P restores the camera's parent, its 60° field of view and time. The lens overlay leaves
        // the dump only after one more step.
        InputFeed.Press("<Keyboard>/p");
        Engine.Step();
        Assert.False(PhotoMode.IsActive);
        Assert.Same(parent, cam.transform.parent);
        Assert.Equal(60f, cam.fieldOfView);
        Assert.Equal(1f, Time.timeScale);
        Engine.Step();
        Assert.DoesNotContain("Aperture", Screen);
    }
}
