// The host's part of the engine: builds the scenes in code, in build order (0 title, 1 game,
// 2 end), and runs their frames on a fixed time step. Each line of standard input is one frame and
// names the keys down in it; each frame prints one line with what a player would see.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host {
    /// <summary>
    /// Time.time grows by this each frame, so ten frames make one second of game time. FixedUpdate
    /// and Update each run once per frame, so the fixed step and the frame step are the same
    /// length.
    /// </summary>
    public const float step = 0.1f;
    // The scene's script: ChooseAnimation in scenes 0 and 2, WebCam in scene 1.
    public static MonoBehaviour script;

    public static void Main() {
        // The invariant culture makes every printed number use a point for decimals, whatever the
        // machine's settings are.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Load(0);
        // Reading stops at the end of input. It also stops before the next line is read once a
        // frame has called Application.Quit.
        for (string keys; !Application.quitting && (keys = Console.ReadLine()) != null;)
            Console.WriteLine(Frame(keys));
    }

    /// <summary>
    /// Replaces script, so from here on Frame drives only the new scene's script.
    /// </summary>
    public static void Load(int index) {
        // The stub's Camera.ScreenToWorldPoint divides by Screen.height, so the size is set before
        // any script of the scene runs.
        Screen.width = 400;
        Screen.height = 300;
        SceneManager.active.buildIndex = index;
        if (index == 1) {
            script = Game();
        } else {
            GameObject title = new GameObject();
            title.AddComponent<Animator>();
            ChooseAnimation choose = title.AddComponent<ChooseAnimation>();
            // The title starts with animationState 1 and the end scene with 2. Only the end scene
            // gets endGame, and the tests show that space then quits instead of loading a scene.
            choose.animationState = index == 0 ? 1 : 2;
            choose.endGame = index == 2;
            script = choose;
        }
        // Start runs once, right after the scene is built and before its first Frame.
        Call("Start");
    }

    /// <summary>
    /// One frame runs in a fixed order: keys, clock, FixedUpdate, Update, the printed line, then
    /// any scene change asked for during the frame.
    /// </summary>
    public static string Frame(string keys) {
        // Splitting on spaces with empty entries removed means an empty line gives no keys, and
        // "space" names the space key.
        Input.keysDown = keys.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The counters move before the scripts run, so on the first frame after a load
        // Time.frameCount is one past the value Start saw.
        Time.frameCount++;
        Time.time += step;
        Call("FixedUpdate");
        Call("Update");
        // The line is built before the switch, so it shows the scene that ran this frame.
        string line = Describe();
        // LoadScene only records the index. Clearing it before Load keeps the same scene from
        // being rebuilt every later frame.
        if (SceneManager.asked is int next) {
            SceneManager.asked = null;
            Load(next);
            line += "\nloaded scene " + next;
        }
        return Application.quitting ? line + "\nquit" : line;
    }

    /// <summary>
    /// Looks only among non-public instance methods, and does nothing when the script has no such
    /// method.
    /// </summary>
    static void Call(string method) =>
        script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(script, null);

    /// <summary>
    /// Each component gets a GameObject of its own, so each has its own Transform, and moving one
    /// moves no other.
    /// </summary>
    static T New<T>() where T : Component, new() => new GameObject().AddComponent<T>();

    static WebCam Game() {
        WebCam cam = New<WebCam>();
        cam.rawimage = New<RawImage>();
        cam.text = New<Text>();
        cam.redScore = Bar(new Color(1, 0, 0));
        cam.greenScore = Bar(new Color(0, 1, 0));
        cam.blueScore = Bar(new Color(0, 0, 1));
        cam.overlay = Bar(new Color(0, 0, 0));
        cam.scoreTarget = 1000;
        cam.master = new AudioMixer();
        cam.music = Sound(true);
        cam.noise = Sound(true);
        cam.effect = Sound(false);
        cam.bpm = 120;
        cam.partRed = New<ParticleSystem>();
        cam.partGreen = New<ParticleSystem>();
        cam.partBlue = New<ParticleSystem>();
        cam.switchCooldown = 5;
        cam.switchCooldownRandom = 1;
        cam.redColorOn = new Color(1, 0, 0);
        cam.redColorOff = new Color(0.5f, 0, 0);
        cam.greenColorOn = new Color(0, 1, 0);
        cam.greenColorOff = new Color(0, 0.5f, 0);
        cam.blueColorOn = new Color(0, 0, 1);
        cam.blueColorOff = new Color(0, 0, 0.5f);
        cam.redAnim = Character();
        cam.greenAnim = Character();
        cam.blueAnim = Character();
        Camera.main = New<Camera>();
        // With the stub's orthographic maths the screen centre maps to x 0, y 0, and at 400×300
        // one pixel is 2 × 5 / 300 ≈ 0.033 units.
        Camera.main.transform.position = new Vector3(0, 0, -10);
        return cam;
    }

    static Image Bar(Color color) {
        Image bar = New<Image>();
        bar.color = color;
        return bar;
    }

    static AudioSource Sound(bool playing) {
        AudioSource source = New<AudioSource>();
        // A 64-second clip, so AudioSource.time loops every 640 frames at the 0.1 step.
        source.clip = new AudioClip { length = 64 };
        if (playing)
            source.Play();
        return source;
    }

    static Animator Character() {
        Animator character = New<Animator>();
        // The parent is a Transform apart from the character's own, and the tests check that it
        // moves and scales.
        character.transform.parent = new Transform();
        return character;
    }

    static string Describe() {
        string scene = "scene " + SceneManager.active.buildIndex;
        // The title and end scenes show only the Animator's State integer, which is 0 until it is
        // set.
        if (script is not WebCam cam)
            return $"{scene} | State {script.GetComponent<Animator>().GetInteger("State")}";
        Animator[] characters = { cam.redAnim, cam.greenAnim, cam.blueAnim };
        ParticleSystem[] particles = { cam.partRed, cam.partGreen, cam.partBlue };
        AudioSource[] sounds = { cam.music, cam.noise, cam.effect };
        // GetFloat leaves 0 in the out value while the parameter has never been set, so the line
        // shows 0 until then.
        cam.master.GetFloat("Cutoff", out float cutoff);
        cam.master.GetFloat("NoiseCutoff", out float noiseCutoff);
        // The last part names, in this order, the sources now playing, such as "playing music
        // noise" while only those two play.
        return string.Join(" | ", scene, "text " + cam.text.text,
            $"bars {cam.redScore.fillAmount:0.000} {cam.greenScore.fillAmount:0.000} {cam.blueScore.fillAmount:0.000}",
            "overlay " + cam.overlay.color.a,
            "State " + string.Join(" ", characters.Select(c => c.GetInteger("State"))),
            "speed " + string.Join(" ", characters.Select(c => c.speed)),
            $"Cutoff {cutoff:0} NoiseCutoff {noiseCutoff:0}",
            "particles " + string.Join(" ", particles.Select(p => p.emitted)) + (cam.partRed.isPaused ? " paused" : ""),
            "playing" + string.Concat(new[] { " music", " noise", " effect" }.Where((name, i) => sounds[i].isPlaying)));
    }
}
