// Stands in for the Unity engine: objects and components, permission, scenes, keyboard, clock,
// screen and camera. The host (example/) sets the keys, the clock and the screen, and builds the
// scene asked for.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class GameObject {
        public readonly Transform transform = new Transform();
        readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Transform parent;
    }

    public enum UserAuthorization { WebCam }

    public static class Application {
        static bool webCamAllowed;
        public static bool quitting;

        public static bool HasUserAuthorization(UserAuthorization mode) => webCamAllowed;
        // The user allows what is asked.
        public static void RequestUserAuthorization(UserAuthorization mode) => webCamAllowed = true;
        public static void Quit() => quitting = true;

        public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
        public static void LoadLevel(int index) => SceneManager.LoadScene(index);
    }

    public static class Input {
        public static string[] keysDown = { };

        public static bool GetKeyDown(string name) => keysDown.Contains(name);
    }

    public static class Time {
        public static float time;
        public static int frameCount;
    }

    public static class Screen {
        public static int width, height;
    }

    public class Camera : Component {
        public static Camera main;
        public float orthographicSize = 5;

        // Orthographic: the screen's centre is the camera's position, and a pixel is
        // 2 * orthographicSize / Screen.height world units across.
        public Vector3 ScreenToWorldPoint(Vector3 point) {
            float unit = 2 * orthographicSize / Screen.height;
            return transform.position + new Vector3((point.x - Screen.width / 2f) * unit, (point.y - Screen.height / 2f) * unit, point.z);
        }
    }

    public class Animator : Component {
        readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public float speed = 1;

        public void SetInteger(string name, int value) => integers[name] = value;
        public int GetInteger(string name) => integers.GetValueOrDefault(name);
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex;
    }

    public static class SceneManager {
        // The scene on screen, and the one asked for, which the host builds after the frame.
        public static Scene active;
        public static int? asked;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int sceneBuildIndex) => asked = sceneBuildIndex;
    }
}
