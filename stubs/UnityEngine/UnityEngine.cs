// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only the members the overlay calls.
// Scene is not Unity's: it loads the objects a start builds and runs Unity's frame loop over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
	public class Object {
		public static Object Instantiate(Object original) {
			GameObject go = ((GameObject)original).Clone();
			Scene.Add(go);
			return go;
		}
		/// <summary>
		/// Unity takes any Object and destroys it at the end of the frame; this stub takes only a
		/// GameObject and detaches it at once.
		/// </summary>
		public static void Destroy(Object obj) {
			GameObject go = (GameObject)obj;
			go.transform.SetParent(null);
			Scene.Remove(go);
		}
	}
	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public string name;
		public bool activeSelf = true;
		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
		}
		public Transform transform { get { return (Transform)components[0]; } }
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		/// <summary>
		/// Unlike Unity, an inactive object here still gets Update and the other calls from Scene.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		internal GameObject Clone() {
			GameObject go = new GameObject(name);
			foreach (Component c in components.Skip(1)) go.components.Add(c.Clone(go));
			foreach (Transform child in transform) child.gameObject.Clone().transform.SetParent(go.transform);
			return go;
		}
	}
	public class Component : Object {
		public GameObject gameObject;
		public string name { get { return gameObject.name; } }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				T c = t.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}
		internal Component Clone(GameObject go) {
			Component c = (Component)MemberwiseClone();
			c.gameObject = go;
			return c;
		}
	}
	public class Transform : Component, IEnumerable {
		List<Transform> children = new List<Transform>();
		public Transform parent;
		public Vector3 localPosition;
		/// <summary>
		/// Matches direct children by name only; Unity's Find also takes a slash-separated path.
		/// </summary>
		public Transform Find(string n) { return children.Find(c => c.name == n); }
		public void SetParent(Transform p) {
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}
		public void SetSiblingIndex(int index) {
			parent.children.Remove(this);
			parent.children.Insert(Math.Min(index, parent.children.Count), this);
		}
		public IEnumerator GetEnumerator() { return children.GetEnumerator(); }
	}
	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine) { Scene.Resume(routine); }
	}
	public class Canvas : Component {
		public float scaleFactor = 1;
	}
	public class HideInInspector : Attribute { }
	/// <summary>
	/// As a record, its ToString gives a record listing, not Unity's RGBA text.
	/// </summary>
	public record struct Color(float r, float g, float b, float a) {
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color blue { get { return new Color(0, 0, 1, 1); } }
		public static Color yellow { get { return new Color(1, .92f, .016f, 1); } }
		public static Color magenta { get { return new Color(1, 0, 1, 1); } }
	}
	public struct Vector3 {
		public static Vector3 zero { get { return default; } }
	}
	public static class Mathf {
		public static int Min(int a, int b) { return Math.Min(a, b); }
	}
	public static class Random {
		static System.Random r = new System.Random();
		public static int Range(int min, int max) { return r.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)r.NextDouble() * (max - min); }
	}
	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
	public static class Application {
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}
	public static class Time {
		public static float time { get; internal set; }
	}
	// Kept in a JSON file, PlayerPrefs.json in the working folder unless Open names another.
	public static class PlayerPrefs {
		static string file;
		static Dictionary<string, string> prefs;
		static PlayerPrefs() { Open("PlayerPrefs.json"); }
		public static void Open(string path) {
			file = path;
			prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
		}
		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static string GetString(string key) { return prefs.GetValueOrDefault(key, ""); }
		/// <summary>
		/// Writes the file on every set; Unity saves on quit or on PlayerPrefs.Save.
		/// </summary>
		public static void SetString(string key, string value) {
			prefs[key] = value;
			File.WriteAllText(file, JsonSerializer.Serialize(prefs));
		}
	}
	public abstract class YieldInstruction {
		internal abstract bool done { get; }
	}
	public class WaitForSeconds : YieldInstruction {
		float end;
		public WaitForSeconds(float seconds) { end = Time.time + seconds; }
		internal override bool done { get { return Time.time >= end; } }
	}
	// A real HTTP GET; HttpClient honours http_proxy. A failed GET leaves text empty.
	public class WWW : YieldInstruction {
		static HttpClient web = new HttpClient();
		Task<string> page;
		public WWW(string url) { page = web.GetStringAsync(url).ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : ""); }
		public string text { get { return page.Result; } }
		internal override bool done { get { return page.IsCompleted; } }
	}
	public static class Scene {
		static List<MonoBehaviour> born = new List<MonoBehaviour>(), live = new List<MonoBehaviour>();
		static List<IEnumerator> routines = new List<IEnumerator>();
		public static void Load(params GameObject[] roots) {
			born.Clear();
			live.Clear();
			routines.Clear();
			foreach (GameObject go in roots) Add(go);
		}
		internal static void Add(GameObject go) { born.AddRange(go.components.OfType<MonoBehaviour>()); }
		internal static void Remove(GameObject go) {
			born.RemoveAll(b => b.gameObject == go);
			live.RemoveAll(b => b.gameObject == go);
		}
		// One fixed step: Awake and Start for new behaviours, FixedUpdate and Update for all, then coroutines.
		public static void Frame() {
			// Unlike Unity, which calls Awake as an object is made, this waits for the next Frame.
			// FixedUpdate runs once per frame, and time moves a fixed 0.02 s rather than by real
			// time.
			List<MonoBehaviour> start = born.ToList();
			born.Clear();
			foreach (MonoBehaviour b in start) Call(b, "Awake");
			foreach (MonoBehaviour b in start) Call(b, "Start");
			live.AddRange(start);
			Time.time += .02f;
			foreach (MonoBehaviour b in live.ToList()) {
				Call(b, "FixedUpdate");
				Call(b, "Update");
			}
			List<IEnumerator> waiting = routines.ToList();
			routines.Clear();
			foreach (IEnumerator r in waiting) {
				if (r.Current is YieldInstruction y && !y.done) routines.Add(r);
				else Resume(r);
			}
		}
		internal static void Resume(IEnumerator routine) {
			try {
				if (routine.MoveNext()) routines.Add(routine);
			} catch (Exception e) {
				Debug.LogError(e);
			}
		}
		static void Call(MonoBehaviour b, string method) {
			try {
				b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
		public Color color;
	}
	public class Image : Component {
		public Color color;
	}
	public class Button : Component {
		public bool interactable = true;
	}
}
