// Stands in for the Unity engine's webcam, textures, particles, audio and UI. The webcam plays the
// plain PPM (P3) frames of the folder named by WEBCAM; Texture2D.Apply shows the picture by
// writing it as plain PPM to the file named by SCREEN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
    public struct WebCamDevice {
        public string name;
    }

    public class Texture {
        public int width, height;
    }

    public class WebCamTexture : Texture {
        readonly Color[][] frames;
        int playedAt;
        public bool isPlaying;

        // The folder named by WEBCAM is the one camera.
        public static WebCamDevice[] devices =>
            Environment.GetEnvironmentVariable("WEBCAM") is string folder ? new[] { new WebCamDevice { name = folder } } : new WebCamDevice[0];

        // The frames keep their own size, as a camera answers with the nearest size it has.
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) {
            frames = Directory.GetFiles(deviceName, "*.ppm").OrderBy(file => file, StringComparer.Ordinal).Select(Read).ToArray();
        }

        Color[] Read(string file) {
            string[] v = File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            width = int.Parse(v[1]);
            height = int.Parse(v[2]);
            float max = int.Parse(v[3]);
            return Enumerable.Range(0, width * height)
                .Select(i => new Color(int.Parse(v[4 + 3 * i]) / max, int.Parse(v[5 + 3 * i]) / max, int.Parse(v[6 + 3 * i]) / max))
                .ToArray();
        }

        public void Play() {
            isPlaying = true;
            playedAt = Time.frameCount;
        }

        public void Stop() => isPlaying = false;

        // A new frame comes each host frame, looping over the folder.
        public bool didUpdateThisFrame => isPlaying;

        public Color[] GetPixels() => (Color[])frames[(Time.frameCount - playedAt) % frames.Length].Clone();
    }

    public enum TextureFormat { ARGB32 }

    public class Texture2D : Texture {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = colors;

        public void Apply() {
            string screen = Environment.GetEnvironmentVariable("SCREEN");
            if (screen == null)
                return;
            StringBuilder ppm = new StringBuilder($"P3\n{width} {height}\n255\n");
            foreach (Color c in pixels)
                ppm.Append($"{c.r * 255:0} {c.g * 255:0} {c.b * 255:0}\n");
            File.WriteAllText(screen, ppm.ToString());
        }
    }

    public class Material {
        public Texture mainTexture;
    }

    public class ParticleSystem : Component {
        public int emitted;
        public bool isPaused;
        public Color startColor;
        public float emissionRate;

        public void Emit(int count) => emitted += count;
        public void Play() => isPaused = false;
        public void Pause() => isPaused = true;
    }

    public class AudioClip {
        public float length;
    }

    public class AudioSource : Component {
        public AudioClip clip;
        public bool isPlaying;
        float playedAt;

        // The clock moves the clip on while it plays, looping.
        public float time => isPlaying ? (Time.time - playedAt) % clip.length : 0;

        public void Play() {
            isPlaying = true;
            playedAt = Time.time;
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }
}

namespace UnityEngine.UI {
    public class Graphic : Component {
        public Color color;
    }

    public class Image : Graphic {
        public float fillAmount;
    }

    public class RawImage : Graphic {
        public Texture texture;
        public Material material = new Material();
    }

    public class Text : Graphic {
        public string text;
    }
}
