/*
 * Drives the game through Host the way the console does, but from code: each test loads a scene,
 * runs frames with or without space, and checks the scripts' objects. Webcam input is a fresh
 * temporary folder of plain PPM frames, built by Ppm and Play and named by WEBCAM, and SCREEN,
 * when set, receives the picture. The engine's clock and its scene and quit state are static and
 * never reset here. Time therefore keeps counting across tests, and each test sets up its own
 * scene with Host.Load.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class, so the tests run one after another: the engine's state is static.
public class GameTests {
    /// <summary>
    /// Dark is a dim red, 100 of 255, set against full red, green and blue.
    /// </summary>
    const string Dark = "100 0 0", Red = "255 0 0", Green = "0 255 0", Blue = "0 0 255";
    /// <summary>
    /// These are Vector3 texts as the stub prints them, with one decimal: no colour, and full red.
    /// </summary>
    const string Nothing = "(0.0, 0.0, 0.0)", AllRed = "(1.0, 0.0, 0.0)";

    // A frame of count pixels of each colour in turn, in one row.
    static string Ppm(int count, params string[] colours) =>
        $"P3 {count * colours.Length} 1 255 " + string.Join(" ", colours.SelectMany(c => Enumerable.Repeat(c, count)));

    // Opens the game on a webcam of these frames and runs it for some frames. The webcam shows
    // frame 1 on the game's second frame (the first it processes), then 2, ... looping.
    static WebCam Play(int frames, params string[] ppms) {
        // A new folder for each call keeps earlier tests' frames out. Files 0.ppm, 1.ppm and so on
        // sort in the order given as long as there are at most ten.
        string folder = Directory.CreateTempSubdirectory().FullName;
        for (int i = 0; i < ppms.Length; i++)
            File.WriteAllText(Path.Combine(folder, i + ".ppm"), ppms[i]);
        // WebCamTexture.devices reads WEBCAM, so it is set before the game is loaded.
        Environment.SetEnvironmentVariable("WEBCAM", folder);
        // Load builds a new WebCam, so each call starts a fresh game.
        Host.Load(1);
        for (int i = 0; i < frames; i++)
            Host.Frame("");
        return (WebCam)Host.script;
    }

    static int[] States(WebCam cam) =>
        new[] { cam.redAnim, cam.greenAnim, cam.blueAnim }.Select(a => a.GetInteger("State")).ToArray();

    [Fact]
    public void TitleSetsItsStateAndSpaceLoadsTheGame() {
        Host.Load(0);
        Assert.Equal(1, Host.script.GetComponent<Animator>().GetInteger("State"));
        Host.Frame("");
        Assert.IsType<ChooseAnimation>(Host.script);
        // Space on the title asks for scene 1. Frame builds it after that frame, so the checks
        // right after already see the game.
        Host.Frame("space");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.IsType<WebCam>(Host.script);
    }

    [Fact]
    public void EndSceneQuitsOnSpace() {
        Host.Load(2);
        // The end scene's first frame does not quit; space does, and the scene stays at 2.
        Assert.DoesNotContain("quit", Host.Frame(""));
        Assert.EndsWith("quit", Host.Frame("space"));
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void GameScoresColourThatAppearsWhereThePictureWasGrey() {
        string screen = Path.GetTempFileName();
        // Set before Play so that every Texture2D.Apply during the game writes its picture to this
        // file.
        Environment.SetEnvironmentVariable("SCREEN", screen);
        WebCam cam = Play(4, Ppm(100, Dark), Ppm(100, Red));
        Assert.Equal(AllRed, cam.text.text);
        Assert.True(cam.redScore.fillAmount > 0);
        Assert.Equal(0, cam.greenScore.fillAmount);
        Assert.Equal(new[] { 1, 0, 0 }, new[] { cam.partRed, cam.partGreen, cam.partBlue }.Select(p => p.emitted));
        Host.Frame("");
        // Cleared so that later tests write no picture.
        Environment.SetEnvironmentVariable("SCREEN", null);
        // The file holds the last picture written: 100 pixels of 30 30 30. That value equals a
        // Dark pixel's grayscale, 0.299 × 100 = 29.9, printed with no decimals.
        Assert.Equal("P3\n100 1\n255\n" + string.Concat(Enumerable.Repeat("30 30 30\n", 100)), File.ReadAllText(screen));
    }

    [Fact]
    public void PlaySwitchesOffAfterTheCooldownAndColourThenLowersTheScore() {
        // 70 frames move Time.time by 7, more than the host's switchCooldown of 5 plus
        // switchCooldownRandom of 1.
        WebCam cam = Play(70, Ppm(4, Dark), Ppm(4, Red));
        Assert.Equal(0.5f, cam.overlay.color.a);
        Assert.True(cam.partRed.isPaused);
        Assert.Equal(0.05f, cam.greenAnim.speed);
        float fill = cam.redScore.fillAmount;
        // Two more seconds of the same looping frames must bring the red score below fill.
        for (int i = 0; i < 20; i++)
            Host.Frame("");
        Assert.Equal(0.5f, cam.overlay.color.a);
        Assert.True(cam.redScore.fillAmount < fill);
    }

    [Fact]
    public void MusicBarsAndEmittersFollowTheLeadingScore() {
        // 15 frames are 1.5 seconds of the webcam alternating between dark and red.
        WebCam cam = Play(15, Ppm(100, Dark), Ppm(100, Red));
        cam.master.GetFloat("Cutoff", out float cutoff);
        cam.master.GetFloat("NoiseCutoff", out float noiseCutoff);
        Assert.True(cutoff > 4000, "Cutoff " + cutoff);
        Assert.True(noiseCutoff > 0, "NoiseCutoff " + noiseCutoff);
        Assert.True(cam.redScore.transform.localScale.x < 1);
        Assert.True(cam.partRed.transform.position.y > cam.partGreen.transform.position.y);
    }

    [Fact]
    public void RoundEndsForTheLeaderAndSpaceMovesOn() {
        WebCam cam = Play(30, Ppm(100, Dark), Ppm(100, Red));
        // After 30 frames red leads: its character is in State 5 and the other two are in State 3.
        Assert.Equal(new[] { 5, 3, 3 }, States(cam));
        Assert.False(cam.music.isPlaying || cam.noise.isPlaying);
        Assert.True(cam.effect.isPlaying);
        Assert.Equal(0, cam.blueScore.color.a);
        Assert.Equal(new Color(1, 0, 0), cam.partBlue.startColor);
        Assert.Equal(100, cam.partGreen.emissionRate);
        Assert.True(cam.redAnim.transform.parent.position.y > 0 && cam.redAnim.transform.parent.localScale.x > 1);
        Assert.True(cam.greenAnim.transform.parent.position.x < 0 && cam.blueAnim.transform.parent.position.x > 0);
        // Space at the round's end loads scene 2 and stops the webcam, which is read from WebCam's
        // private webcamTexture field.
        Host.Frame("space");
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.False(((WebCamTexture)typeof(WebCam).GetField("webcamTexture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cam)).isPlaying);
    }

    [Theory]
    [InlineData(Red, Green, 0)]
    [InlineData(Green, Blue, 1)]
    public void TieKeepsTheEarlierChannel(string first, string second, int winner) {
        // The second frame has 100 pixels of each of the two colours, so both score alike. The
        // winner is the earlier channel in red, green, blue order, and the channel after it must
        // be in the losing State 3.
        WebCam cam = Play(30, Ppm(100, Dark, Dark), Ppm(100, first, second));
        Assert.Equal(5, States(cam)[winner]);
        Assert.Equal(3, States(cam)[winner + 1]);
    }

    [Fact]
    public void OnlyColourNewOnGreyScoresAndTheFirstFrameNever() {
        // Shown: red (first processed), red held, dark, red, red held.
        WebCam cam = Play(1, Ppm(4, Dark), Ppm(4, Red), Ppm(4, Red));
        // Reads the text after each of five more frames.
        string[] shown = Enumerable.Range(0, 5).Select(_ => { Host.Frame(""); return cam.text.text; }).ToArray();
        // Red after dark, the fourth frame, scores. Red held after red scores nothing, and neither
        // does the first frame processed.
        Assert.Equal(new[] { Nothing, Nothing, Nothing, AllRed, Nothing }, shown);
    }
}
