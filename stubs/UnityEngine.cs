// Stand-in for the Unity engine (namespace UnityEngine), with only what the game's scripts, the
// other stand-ins and the example use. Plain but working: GameObjects with components and a
// transform hierarchy, script messages sent by name, one frame for each Engine.Frame call.
// Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		// Copies a GameObject with its children and components. References that point into the
		// copied tree are pointed at the copies, as Unity does; others are kept.
		public static Object Instantiate(Object original)
		{
			var copies = new Dictionary<Object, Object>();
			GameObject copy = ((GameObject)original).Copy(null, copies);
			foreach (Object component in copies.Values.Where(o => o is Component && !(o is Transform)))
			{
				for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object copied))
						{
							field.SetValue(component, copied);
						}
					}
				}
			}
			return copy;
		}

		// Removes a component from its GameObject; it gets no more messages.
		public static void Destroy(Object obj)
		{
			var component = (Component)obj;
			component.gameObject.components.Remove(component);
			if (component is MonoBehaviour behaviour)
			{
				Engine.behaviours.Remove(behaviour);
			}
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			Attach(component);
			return component;
		}

		void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour behaviour)
			{
				Engine.behaviours.Add(behaviour);
			}
		}

		// Calls the named method on each script of this object; the method takes no argument.
		public void SendMessage(string methodName)
		{
			Send(methodName, new object[0]);
		}

		// Calls the named method on each script of this object with one argument.
		public void SendMessage(string methodName, object value)
		{
			Send(methodName, new[] { value });
		}

		void Send(string methodName, object[] args)
		{
			bool received = false;
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
			{
				received |= Engine.Send(behaviour, methodName, args);
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
		{
			var copy = new GameObject(name) { activeSelf = activeSelf };
			copies[this] = copy;
			copies[transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.localEulerAngles = transform.localEulerAngles;
			foreach (Component component in components.Where(c => !(c is Transform)))
			{
				var componentCopy = (Component)component.Clone();
				if (componentCopy is MonoBehaviour behaviour)
				{
					behaviour.awake = behaviour.started = false;
				}
				copy.Attach(componentCopy);
				copies[component] = componentCopy;
			}
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.Copy(copy.transform, copies);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Renderer renderer => GetComponent<Renderer>();
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		internal object Clone()
		{
			return MemberwiseClone();
		}
	}

	// Scripts: Engine.Frame sends them Awake, OnEnable, Start and Update.
	public class MonoBehaviour : Component
	{
		internal bool awake;
		internal bool started;
	}

	// Position, scale and euler angles relative to the parent. The world position follows the
	// parents' positions and scales; rotation is kept but not applied to children.
	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
		Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
	}

	// An orthographic camera: one screen pixel a world unit, the camera's position at the centre
	// of the screen.
	public class Camera : Component
	{
		public int pixelWidth => 480;
		public int pixelHeight => 800;

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position - transform.position + new Vector3(pixelWidth / 2, pixelHeight / 2, 0);
		}
	}

	public class Material : Object
	{
	}

	public class Renderer : Component
	{
		public Material material;
	}

	// Counts its plays; nothing is emitted.
	public class ParticleSystem : Component
	{
		public int playCount;

		public void Play()
		{
			++playCount;
		}
	}

	// Keeps its pitch; nothing is heard.
	public class AudioSource : Component
	{
		public float pitch = 1;

		public void Play()
		{
		}

		public void PlayDelayed(float delay)
		{
		}
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	// Loads a file from the Resources folder beside the program, by its name without extension.
	public static class Resources
	{
		public static Object Load(string path)
		{
			string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
			return file == null ? null : new TextAsset { text = File.ReadAllText(file) };
		}
	}

	public enum SystemLanguage
	{
		English,
		Japanese,
	}

	public static class Application
	{
		// The device's language; the host may set it.
		public static SystemLanguage systemLanguage { get; set; } =
			CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? SystemLanguage.Japanese : SystemLanguage.English;
	}

	// The pointer, fed by the host before each frame.
	public static class Input
	{
		static bool held;
		static bool heldBefore;

		public static Vector3 mousePosition { get; private set; }

		public static void SetMouse(Vector3 position, bool buttonHeld)
		{
			mousePosition = position;
			held = buttonHeld;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && held;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && held && !heldBefore;
		}

		internal static void EndFrame()
		{
			heldBefore = held;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int seed
		{
			set { random = new System.Random(value); }
		}

		// min included, max excluded; max when the range is empty.
		public static int Range(int min, int max)
		{
			return max <= min ? min : random.Next(min, max);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	// The host's side of the player loop: it builds the scene, then calls Frame once a frame.
	public static class Engine
	{
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		// Forgets every script, as loading a new scene does.
		public static void Clear()
		{
			behaviours.Clear();
		}

		// One frame: Awake and OnEnable for scripts that have not had them (once the host has
		// wired the scene), Start before a script's first Update, then Update for every script
		// whose GameObject is active. Scripts added during the frame start in the next one.
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = Time.smoothDeltaTime = deltaTime;
			MonoBehaviour[] frame = behaviours.ToArray();
			foreach (MonoBehaviour behaviour in frame.Where(b => !b.awake && b.gameObject.activeInHierarchy))
			{
				behaviour.awake = true;
				Send(behaviour, "Awake", new object[0]);
				Send(behaviour, "OnEnable", new object[0]);
			}
			foreach (MonoBehaviour behaviour in frame.Where(b => b.awake && !b.started && b.gameObject.activeInHierarchy))
			{
				behaviour.started = true;
				Send(behaviour, "Start", new object[0]);
			}
			foreach (MonoBehaviour behaviour in frame)
			{
				if (behaviour.started && behaviour.gameObject.activeInHierarchy && behaviours.Contains(behaviour))
				{
					Send(behaviour, "Update", new object[0]);
				}
			}
			Input.EndFrame();
		}

		internal static bool Send(MonoBehaviour behaviour, string methodName, object[] args)
		{
			var key = (behaviour.GetType(), methodName, args.Length);
			if (!methods.TryGetValue(key, out MethodInfo method))
			{
				method = behaviour.GetType()
					.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
				methods[key] = method;
			}
			method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
			return method != null;
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 forward => new Vector3(0, 0, 1);

		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1, 1, 1, 1);
	}
}
