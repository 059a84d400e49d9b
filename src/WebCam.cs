/*
 * Runs a webcam colour game: each new camera frame is drawn in greyscale except for bright pixels,
 * and colour that appears where a pixel was grey in the previous frame is scored per channel.
 * Scores add up while the game is on and drain while it is off; UpdateScores flips on at timed
 * intervals and ColorBars tints the overlay to show it. The summed scores drive the bar fills,
 * particle heights and emission, and, through UpdateMusic, two mixer filter cutoffs. When the
 * leading channel passes scoreTarget, the state moves from playing to between, the winner is
 * staged, and space loads the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class WebCam : MonoBehaviour {
	WebCamTexture webcamTexture;
	Texture2D t2;
    /// <summary>
    /// init waits for permission and a camera; playing scores frames; between shows the raw feed
    /// and the winner until space is pressed.
    /// </summary>
    private enum State { init, playing, between };
    private State state;

    /// <summary>
    /// Per-pixel flag kept from the previous frame; it is null until the first processed frame
    /// ends, so every use is guarded by firstTime.
    /// </summary>
    private bool[] wasGreyscale;
    
    /// <summary>
    /// Per-frame score: x, y and z hold the red, green and blue sums of newly coloured pixels; w is
    /// set to 1 so the vector can also serve as an opaque text colour.
    /// </summary>
    private Vector4 colorScores;

    private WebCamDevice[] devices;

    /// <summary>
    /// Running totals per channel; divided by scoreTarget they give the progress ratio used for
    /// bars, particle heights and filter cutoffs.
    /// </summary>
    private Vector3 accumulatedScores;
    
    public RawImage rawimage;
    public Text text;

    public Image redScore;
    public Image greenScore;
    public Image blueScore;

    public float scoreTarget;
    
    public AudioMixer master;

    public AudioSource music;
    public AudioSource noise;
    public AudioSource effect;

    public float bpm;

    public ParticleSystem partRed;
    public ParticleSystem partGreen;
    public ParticleSystem partBlue;

    /// <summary>
    /// An on phase lasts switchCooldown + switchCooldownRandom seconds and an off phase lasts
    /// switchCooldown - switchCooldownRandom, as set in UpdateScores.
    /// </summary>
    public float switchCooldown;
    public float switchCooldownRandom;
    private float lastSwitchTime;

    /// <summary>
    /// True while scores count up; false while they are subtracted, the overlay is tinted and
    /// particles are paused.
    /// </summary>
    private bool on;
    /// <summary>
    /// Smoothed values actually sent to the mixer; cutoff and noiseCutoff below are the targets
    /// that UpdateMusic sets.
    /// </summary>
    private float actualCutoff;
    private float actualNoiseCutoff;

    private float cutoff;
    private float noiseCutoff;
    
    public Color redColorOn;
    public Color redColorOff;
    public Color greenColorOn;
    public Color greenColorOff;
    public Color blueColorOn;
    public Color blueColorOff;

    public Animator redAnim;
    public Animator blueAnim;
    public Animator greenAnim;

    public Image overlay;
    private Color overlayColor;

    // Use this for initialization
    void Start () {
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam)) {
            Application.RequestUserAuthorization(UserAuthorization.WebCam);
        }

        overlayColor = overlay.color;
    }

    void FixedUpdate() {
        if (on) {
            // Sawtooth that falls from 1 toward 0 thirty-two times per clip length. In a 64-second
            // clip, time 1s gives 1 - 0.5 = 0.5, Log is about -0.69, so bars shrink 7% in x.
            float scale = 1f - music.time / music.clip.length * 32f % 1;
            redScore.transform.localScale = Vector3.one + 0.1f * Vector3.right * Mathf.Log(scale);
            greenScore.transform.localScale = Vector3.one + 0.1f * Vector3.right * Mathf.Log(scale);
            blueScore.transform.localScale = Vector3.one + 0.1f * Vector3.right * Mathf.Log(scale);
        }
    }

    // Update is called once per frame
    bool firstTime = true;
    void Update () {
        // Polls every frame until permission is granted and a device exists, then opens the first
        // camera once and leaves init.
        if (Application.HasUserAuthorization(UserAuthorization.WebCam) &&
            state == State.init && WebCamTexture.devices.Length > 0) {
            devices = WebCamTexture.devices;
            webcamTexture = new WebCamTexture(devices[0].name, 400, 300);
            webcamTexture.Play();
            state = State.playing;

            // Create texture
            t2 = new Texture2D(webcamTexture.width, webcamTexture.height, TextureFormat.ARGB32, false);
            rawimage.texture = t2;
            rawimage.material.mainTexture = t2;

            on = true;
            // Starting with the positive offset makes the first on phase last switchCooldown +
            // switchCooldownRandom.
            lastSwitchTime = Time.time + switchCooldownRandom;
            ColorBars();
        } else if (state == State.playing && webcamTexture.didUpdateThisFrame) {
            UpdateScores();

            colorScores = Vector4.zero;

            // Update texture from webcam
            
            Color[] pixels = webcamTexture.GetPixels();
            for (int i = 0; i < pixels.Length; i++) {
                // if it's greyscale, make it's RGB value equal to its value
                if(pixels[i].sqrMagnitude < (1.5f)) {
                    float greyscale = pixels[i].grayscale;
                    pixels[i] = new Color(greyscale, greyscale, greyscale);
                    if(!firstTime)
                        wasGreyscale[i] = true;
                } else {
                    if(!firstTime && wasGreyscale[i])
                        colorScores = colorScores + (Vector4)pixels[i];

                    if (!firstTime)
                        wasGreyscale[i] = false;
                }
            }
            
            // Subtracting the minimum channel removes the shared white part, leaving only how much
            // one channel exceeds the others.
            float min = colorScores.x;
            min = colorScores.y < min ? colorScores.y : min;
            min = colorScores.z < min ? colorScores.z : min;

            // For sums (300, 120, 100) the minimum is 100, leaving (200, 20, 0).
            colorScores -= Vector4.one * min;
            colorScores.w = 1f;

            text.text = "" + ((Vector3)colorScores).normalized;
            text.color = colorScores;

            // While off, the same per-frame colour is subtracted, so showing colour at the wrong
            // time costs progress.
            accumulatedScores = on ? accumulatedScores + (Vector3)colorScores : accumulatedScores - (Vector3)colorScores;

            if (on) {
                // One particle per 100 units of channel score: a red score of 250 emits 2, and
                // anything under 100 emits none.
                partRed.Emit((int)(colorScores.x / 100));
                partGreen.Emit((int)(colorScores.y / 100));
                partBlue.Emit((int)(colorScores.z / 100));
            }
            t2.SetPixels(pixels);
            t2.Apply();

            // Allocated after the first frame's loop, once the pixel count is known; that first
            // frame adds no score.
            if (firstTime)
                wasGreyscale = new bool[pixels.Length];

            UpdateMusic();
            firstTime = false;
        }

        // Each frame the fill moves 10% of the way toward the progress ratio, so the bars ease
        // instead of jumping.
        redScore.fillAmount = Mathf.Lerp(redScore.fillAmount, accumulatedScores.x / scoreTarget, 0.1f);
        greenScore.fillAmount = Mathf.Lerp(greenScore.fillAmount, accumulatedScores.y / scoreTarget, 0.1f);
        blueScore.fillAmount = Mathf.Lerp(blueScore.fillAmount, accumulatedScores.z / scoreTarget, 0.1f);

        UpdateParticles();

        // In between, the feed is shown unprocessed and nothing is scored.
        if(state == State.between && webcamTexture.didUpdateThisFrame) {
            colorScores = Vector4.zero;

            // Update texture from webcam

            Color[] pixels = webcamTexture.GetPixels();

            t2.SetPixels(pixels);
            t2.Apply();
        }

        if(state == State.between) {
            // winColor was fixed by the last UpdateMusic call; the winner's parent glides to (0,
            // 1) and grows toward 1.5, while the others slide toward (-4, -2) and (4, -2).
            switch (winColor) {
                case 0:
                    redAnim.transform.parent.position = Vector3.Lerp(redAnim.transform.parent.position, Vector3.up, 0.1f);
                    redAnim.transform.parent.localScale = Vector3.Lerp(redAnim.transform.parent.localScale, Vector3.one * 1.5f, 0.1f);
                    greenAnim.transform.parent.position = Vector3.Lerp(greenAnim.transform.parent.position, Vector3.left * 4 + Vector3.down * 2, 0.1f);
                    blueAnim.transform.parent.position = Vector3.Lerp(blueAnim.transform.parent.position, Vector3.right * 4 + Vector3.down * 2, 0.1f);
                    break;
                case 1:
                    greenAnim.transform.parent.position = Vector3.Lerp(greenAnim.transform.parent.position, Vector3.up, 0.1f);
                    greenAnim.transform.parent.localScale = Vector3.Lerp(greenAnim.transform.parent.localScale, Vector3.one * 1.5f, 0.1f);
                    redAnim.transform.parent.position = Vector3.Lerp(redAnim.transform.parent.position, Vector3.left * 4 + Vector3.down * 2, 0.1f);
                    blueAnim.transform.parent.position = Vector3.Lerp(blueAnim.transform.parent.position, Vector3.right * 4 + Vector3.down * 2, 0.1f);
                    break;
                case 2:
                    blueAnim.transform.parent.position = Vector3.Lerp(blueAnim.transform.parent.position, Vector3.up, 0.1f);
                    blueAnim.transform.parent.localScale = Vector3.Lerp(blueAnim.transform.parent.localScale, Vector3.one * 1.5f, 0.1f);
                    greenAnim.transform.parent.position = Vector3.Lerp(greenAnim.transform.parent.position, Vector3.right * 4 + Vector3.down * 2, 0.1f);
                    redAnim.transform.parent.position = Vector3.Lerp(redAnim.transform.parent.position, Vector3.left * 4 + Vector3.down * 2, 0.1f);
                    break;
            }

            if (Input.GetKeyDown("space")) {
                webcamTexture.Stop();
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
            }
        }

        // Smoothing runs in every state, so the filters keep easing toward their last targets
        // after the game ends.
        actualCutoff = Mathf.Lerp(actualCutoff, cutoff, 0.1f);
        actualNoiseCutoff = Mathf.Lerp(actualNoiseCutoff, noiseCutoff, 0.1f);

        master.SetFloat("Cutoff", actualCutoff);
        master.SetFloat("NoiseCutoff", actualNoiseCutoff);
    }

    int winColor;
    /// <summary>
    /// Picks the leading channel with strict comparisons, so ties favour red, then green; totals
    /// (50, 80, 80) give green.
    /// </summary>
    void UpdateMusic() {
        float maxScore = accumulatedScores.x;
        winColor = 0;

        if (accumulatedScores.y > maxScore) {
            winColor = 1;
            maxScore = accumulatedScores.y;
        }

        if (accumulatedScores.z > maxScore) {
            winColor = 2;
            maxScore = accumulatedScores.z;
        }
        
        // While on, at half of scoreTarget the cutoff targets 440 + 8000 = 8440 and noiseCutoff
        // targets -4000 + 6500 = 2500; while off they fall to 440 and 0.
        cutoff = on ? 440f + 16000f * (maxScore / scoreTarget) : 440f;
        noiseCutoff = on ? -4000f + 13000f * (maxScore / scoreTarget) : 0f;

        // Runs once: setting state to between stops the playing branch, which is this method's
        // only caller.
        if (maxScore/scoreTarget > 1) {
            music.Stop();
            noise.Stop();
            effect.Play();
            state = State.between;

            // All three animators get State 3, then the winner's is overwritten with 5.
            redAnim.SetInteger("State", 3);
            greenAnim.SetInteger("State", 3);
            blueAnim.SetInteger("State", 3);

            Color c = new Color();
            switch (winColor) {
                case 0:
                    redAnim.SetInteger("State", 5);
                    c = redScore.color;
                    break;
                case 1:
                    greenAnim.SetInteger("State", 5);
                    c = greenScore.color;
                    break;
                case 2:
                    blueAnim.SetInteger("State", 5);
                    c = blueScore.color;
                    break;
            }

            // Forcing on keeps UpdateParticles playing the winner-coloured particles at a rate of
            // 100 instead of pausing them.
            on = true;
            partRed.startColor = c;
            partGreen.startColor = c;
            partBlue.startColor = c;
            partRed.emissionRate = 100;
            partGreen.emissionRate = 100;
            partBlue.emissionRate = 100;
            redScore.color = Color.clear;
            greenScore.color = Color.clear;
            blueScore.color = Color.clear;
        }
    }

    void UpdateScores() {
        // Toggles once switchCooldown has passed since lastSwitchTime; shifting lastSwitchTime by
        // the offset lengthens on phases and shortens off ones, so cooldown 5 and offset 2 give 7
        // s on and 3 s off.
        if(Time.time - lastSwitchTime > switchCooldown) {
            on = !on;
            float cooldownOffset = on ? switchCooldownRandom : -switchCooldownRandom;
            lastSwitchTime = Time.time + cooldownOffset;
            ColorBars();
        }
    }

    /// <summary>
    /// Hides the overlay at alpha 0 while on and shows its colour at alpha 0.5 while off.
    /// </summary>
    void ColorBars() {
        if (on) {
            Color c = overlayColor;
            c.a = 0;
            overlay.color = c;
        } else {
            Color c = overlayColor;
            c.a = 0.5f;
            overlay.color = c;
        }
    }

    /// <summary>
    /// While off, particles pause and animators run at 5% speed; while on, both run normally.
    /// </summary>
    void UpdateParticles() {
        if (!on) {
            partRed.Pause();
            partGreen.Pause();
            partBlue.Pause();

            redAnim.speed = 0.05f;
            greenAnim.speed = 0.05f;
            blueAnim.speed = 0.05f;
        } else {
            partRed.Play();
            partGreen.Play();
            partBlue.Play();

            redAnim.speed = 1f;
            greenAnim.speed = 1f;
            blueAnim.speed = 1f;
        }

        Vector2 position = partBlue.transform.position;
        // Each emitter rises with its channel's progress: on a 1080-pixel-tall screen, half of
        // scoreTarget maps to screen y 540, which is converted to world y and lowered by 1.
        position.y = Camera.main.ScreenToWorldPoint(Vector2.up * (accumulatedScores.z / scoreTarget) * Screen.height).y - 1;
        partBlue.transform.position = position;

        position = partRed.transform.position;
        position.y = Camera.main.ScreenToWorldPoint(Vector2.up * accumulatedScores.x / scoreTarget * Screen.height).y - 1;
        partRed.transform.position = position;

        position = partGreen.transform.position;
        position.y = Camera.main.ScreenToWorldPoint(Vector2.up * accumulatedScores.y / scoreTarget * Screen.height).y - 1;
        partGreen.transform.position = position;
    }
}
