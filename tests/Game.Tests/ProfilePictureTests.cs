/*
 * Checks the profile picture flow: a picked 400x300 image goes into an editor, where it is
 * dragged, zoomed and cropped to a square frame. The result is saved to the child's stored info
 * and shown on the profile. The constructor builds the scene by hand, wiring the editor's canvas,
 * frame, picture and corner markers by field name. It also writes the picked PNG whose path the
 * picker reads from GAME_PICKED_IMAGE. Pick presses a dialog button and waits for the editor panel
 * to replace the profile panel; Red tests one pixel of a saved texture.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.EssentialKit;
using Xunit;

public class ProfilePictureTests : IDisposable
{
    private readonly AvatarScene menu;
    private readonly ImagePicker picker;
    private readonly ImageEditor editor;
    private readonly ProfilePictureDisplay display;
    private readonly FadeEffect profile, editing;
    private readonly Image picture;

    /// <summary>The profile screen (its picture shown on enable) and the picture editor on an overlay canvas:
    /// a 200x200 frame whose capture starts at its bottom left pivot, and corner markers on the frame and on
    /// the picture (placed where their anchors put them for the 400x300 picture fitted to the frame).</summary>
    public ProfilePictureTests()
    {
        Scene.Reset();
        menu = new AvatarScene();
        GameObject ui = Scene.Child(menu.Root, "UI");
        profile = menu.Panel(ui, "Profile");
        display = Scene.Child<Image>(profile.gameObject, "ProfilePicture").gameObject.AddComponent<ProfilePictureDisplay>();
        editing = menu.Panel(ui, "EditPicture");
        // The editor panel sits at 960,540, so the frame, pivoted at its bottom left and placed at
        // -100,-100, spans 860 to 1060 across.
        editing.transform.localPosition = new Vector3(960, 540);
        var frame = (RectTransform)Scene.Child(editing.gameObject, "Frame").transform;
        frame.sizeDelta = new Vector2(200, 200);
        frame.pivot = Vector2.zero;
        frame.localPosition = new Vector3(-100, -100);
        picture = Scene.Child<Image>(editing.gameObject, "Picture");
        picture.gameObject.SetActive(false);
        editor = Scene.Child<ImageEditor>(ui, "ImageEditor");
        Scene.Set(editor, "canvas", ui.AddComponent<Canvas>());
        Scene.Set(editor, "canvasScaler", ui.AddComponent<CanvasScaler>());
        Scene.Set(editor, "target", frame);
        Scene.Set(editor, "targetImg", picture);
        Scene.Set(editor, "panelEdit", editing);
        Scene.Set(editor, "panelBase", profile);
        // Picture markers at ±400/3 and ±100 match the 400x300 picture scaled by 2/3 to fill the
        // frame's 200 height.
        foreach (var (field, parent, x, y) in new[] { ("min", frame.gameObject, 0f, 0f), ("max", frame.gameObject, 200f, 200f),
            ("minImg", picture.gameObject, -400f / 3, -100f), ("maxImg", picture.gameObject, 400f / 3, 100f) })
        {
            Transform corner = Scene.Child(parent, field).transform;
            corner.localPosition = new Vector3(x, y);
            Scene.Set(editor, field, corner);
        }
        Scene.Fill(editor);
        // The editor re-initialises whenever OnValidation is raised.
        Scene.Get<UnityEngine.Events.UnityEvent>(editor, "OnValidation").AddListener(editor.Init);
        picker = Scene.Fill(Scene.Child<ImagePicker>(ui, "ImagePicker"));
        Scene.Set(picker, "imageEditor", editor);

        // The picked picture: 400x300, red left of x = 147, blue from there.
        var texture = new Texture2D(400, 300);
        byte[] pixels = Scene.Get<byte[]>(texture, "pixels");
        // Pixels are four RGBA bytes; columns 0 to 146 get full red, the rest full blue, all
        // opaque.
        for (int i = 0; i < 400 * 300; i++)
        {
            bool red = i % 400 < 147;
            pixels[i * 4] = (byte)(red ? 255 : 0);
            pixels[i * 4 + 2] = (byte)(red ? 0 : 255);
            pixels[i * 4 + 3] = 255;
        }
        string path = Path.Combine(Scene.DataPath, "picked.png");
        File.WriteAllBytes(path, texture.EncodeToPNG());
        // The picker loads the file this variable names, so changing it changes the next pick.
        Environment.SetEnvironmentVariable("GAME_PICKED_IMAGE", path);
        menu.Start();
    }

    /// <summary>
    /// Clears the variable so the picked file does not reach later tests.
    /// </summary>
    public void Dispose() => Environment.SetEnvironmentVariable("GAME_PICKED_IMAGE", null);

    private Child OpenProfile()
    {
        menu.Select(menu.NewChild(0));
        Child child = Session.player;
        // The new child's picture is filled in later, so the test waits for it before opening the
        // profile.
        Assert.True(EngineHost.RunUntil(() => !string.IsNullOrEmpty(child.infoPlayer.profile_picture), 1));
        menu.PanelDictionnary.Open(profile);
        return child;
    }

    private bool Pick(string button)
    {
        picker.SelectImage();
        AlertDialog.Shown.Press(button);
        // True only if, within a second, the editor panel and picture are showing and the profile
        // panel has closed.
        return EngineHost.RunUntil(() => editing.gameObject.activeSelf && picture.gameObject.activeSelf && !profile.gameObject.activeSelf, 1);
    }

    private static bool Red(Texture2D texture, int x, int y)
    {
        byte[] p = Scene.Get<byte[]>(texture, "pixels");
        // Row-major index at four bytes per pixel; red means a high red byte with little blue.
        int i = (y * texture.width + x) * 4;
        return p[i] > 200 && p[i + 2] < 60;
    }

    [Fact]
    public void PickedPictureIsMovedZoomedCroppedAndSavedAsTheProfilePicture()
    {
        Child child = menu.NewChild(0);
        menu.Head.SetProfilePicture(child.infoPlayer.profile_picture);
        // An empty profile picture shows the noProfilePicture sprite.
        Assert.Equal("noProfilePicture", menu.Head.GetComponent<Image>().sprite.name);
        menu.Select(child);
        menu.PanelDictionnary.Open(profile);

        Assert.True(Pick("Gallerie"));
        EngineHost.MoveMouse(new Vector3(960, 540));
        editor.BeginDrag(picture.gameObject);
        EngineHost.MoveMouse(new Vector3(1000, 540));
        editor.Drag(picture.gameObject);
        // The mouse moves 40, but the picture moves only 100/3, to 960 + 100/3, where its left
        // marker at -400/3 meets the frame's left edge at -100.
        Assert.Equal(2980f / 3, picture.transform.position.x, 2);
        EngineHost.ScrollWheel(0.5f);
        EngineHost.Step();
        // Half a wheel notch raises the scale from 1 to 1.5.
        Assert.Equal(1.5f, picture.transform.localScale.x);
        Scene.Get<Button>(editor, "cropButton").onClick.Invoke();

        Assert.True(EngineHost.RunUntil(() => AvatarScene.Doc(child.Id_joueur)["default_PI"] is false && profile.gameObject.activeSelf, 1));
        Texture2D saved = ImageUtility.BytesStringToTexture2D(AvatarScene.Info(child.Id_joueur).profile_picture);
        Assert.Equal((200, 200), (saved.width, saved.height));
        // With the 2/3 fit and the 1.5 zoom, one source pixel spans one frame pixel. The picture's
        // left edge is 200 left of 2980/3, about 793, and the frame starts at 860, so the red
        // border at 147 falls near x = 80 in the crop, between 72 and 88.
        Assert.True(Red(saved, 72, 100));
        Assert.False(Red(saved, 88, 100));
        // The new 200-pixel picture shows both on the profile and in the editor's overview.
        Assert.Equal(200, display.GetComponent<Image>().sprite.texture.width);
        Assert.Equal(200, Scene.Get<Image>(editor, "overview").sprite.texture.width);
    }

    [Fact]
    public void OnAWorldSpaceCanvasWithAPortraitReferenceTheCropIsTheFrameTheCameraShows()
    {
        Child child = OpenProfile();
        Canvas canvas = Scene.Get<Canvas>(editor, "canvas");
        // The same crop on a world-space canvas at 0.01 scale with a portrait reference resolution
        // must give a 216-pixel square.
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = Scene.Child<Camera>(menu.Root, "Camera");
        canvas.transform.localScale = Vector3.one * 0.01f;
        Scene.Get<CanvasScaler>(editor, "canvasScaler").referenceResolution = new Vector2(1080, 1920);

        Assert.True(Pick("Gallerie"));
        Scene.Get<Button>(editor, "cropButton").onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => !child.Default_PI, 1));
        Texture2D saved = ImageUtility.BytesStringToTexture2D(child.infoPlayer.profile_picture);
        Assert.Equal((216, 216), (saved.width, saved.height));
    }

    [Fact]
    public void AvatarPictureStaysWhenACameraPictureIsDiscardedOrAPickFails()
    {
        Child child = OpenProfile();
        string avatarPicture = child.infoPlayer.profile_picture;
        Assert.Equal(32, display.GetComponent<Image>().sprite.texture.width);

        // Discarding a camera picture with resetButton closes the editor, clears the picture, and
        // leaves Default_PI and the stored avatar as they were.
        Assert.True(Pick("Caméra"));
        Scene.Get<Button>(editor, "resetButton").onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => profile.gameObject.activeSelf && !editing.gameObject.activeSelf, 1));
        Assert.Null(picture.sprite);
        Assert.True(Session.player.Default_PI);
        Assert.Equal(avatarPicture, AvatarScene.Info(child.Id_joueur).profile_picture);

        // Picking a missing file never opens the editor, leaves the picker button enabled and
        // keeps the avatar.
        Environment.SetEnvironmentVariable("GAME_PICKED_IMAGE", Path.Combine(Scene.DataPath, "missing.png"));
        Assert.False(Pick("Gallerie"));
        Assert.True(Scene.Get<Button>(picker, "button").enabled);
        Assert.Equal(avatarPicture, Session.player.infoPlayer.profile_picture);

        // A string that cannot be decoded falls back to noProfilePicture.
        display.SetProfilePicture("broken");
        Assert.Equal("noProfilePicture", display.GetComponent<Image>().sprite.name);
    }
}
