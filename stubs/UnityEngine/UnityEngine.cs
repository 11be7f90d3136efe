// A plain stand-in for the Unity engine, which can't run here and has no package. It is not Unity:
// it keeps one in-memory scene and holds only the members that this project's code calls, plus the
// few a host uses to build a scene. Destroy acts at once, and nothing is rendered or saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		private static int _lastInstanceID;
		private readonly int _instanceID = ++_lastInstanceID;
		private bool _destroyed;

		public string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => _instanceID;

		public static void Destroy(Object obj) => DestroyImmediate(obj, false);
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj != null)
				obj.OnDestroyed();
		}

		internal virtual void OnDestroyed()
		{
			_destroyed = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return GameObject.Scene.SelectMany(g => g.Components).OfType<T>().FirstOrDefault();
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aIsNull = (object)a == null || a._destroyed;
			bool bIsNull = (object)b == null || b._destroyed;
			return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => base.Equals(other);
		public override int GetHashCode() => _instanceID;
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> Scene = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Components.Add(transform);
			Scene.Add(this);
		}

		public Transform transform { get; }

		public static GameObject Find(string name) => Scene.FirstOrDefault(g => g.name == name);

		/// <summary>
		/// Calls the component's OnEnable as Unity does in play mode, or in edit mode for an
		/// [ExecuteInEditMode] component.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			Components.Add(component);
			if (Application.isPlaying || typeof(T).IsDefined(typeof(ExecuteInEditMode), true))
				typeof(T).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
		public Component GetComponent(string type) => Components.FirstOrDefault(c => c.GetType().Name == type);
		public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

		internal override void OnDestroyed()
		{
			transform.parent = null;
			foreach (Transform child in transform.Cast<Transform>().ToArray())
				DestroyImmediate(child.gameObject);
			foreach (Component component in Components.ToArray())
				DestroyImmediate(component);
			Scene.Remove(this);
			base.OnDestroyed();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();

		/// <summary>
		/// Looks on this object first, then up through its parents.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform current = transform; current != null; current = current.parent)
			{
				T found = current.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		/// <summary>
		/// This object first, then its children depth first.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform)
				found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
			return found.ToArray();
		}

		internal override void OnDestroyed()
		{
			gameObject.Components.Remove(this);
			base.OnDestroyed();
		}
	}

	public sealed class Transform : Component, IEnumerable
	{
		private readonly List<Transform> _children = new List<Transform>();
		private Transform _parent;

		public Transform parent
		{
			get { return _parent; }
			set
			{
				_parent?._children.Remove(this);
				_parent = value;
				_parent?._children.Add(this);
			}
		}

		/// <summary>
		/// Follows child names separated by '/'.
		/// </summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string childName in path.Split('/'))
			{
				current = current._children.FirstOrDefault(c => c.gameObject.name == childName);
				if (current == null)
					return null;
			}
			return current;
		}

		public IEnumerator GetEnumerator() => _children.GetEnumerator();
	}

	public class MonoBehaviour : Component {}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class Application
	{
		/// <summary>
		/// Settable here, to stand in for play mode.
		/// </summary>
		public static bool isPlaying { get; set; }
	}

	public static class Debug
	{
		public static void Log(object message) => System.Console.WriteLine(message);
		public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
		public static void LogError(object message, Object context) => System.Console.WriteLine("Error: " + message);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {}
}
