using UnityEngine;
using Xunit;

// The tests share the stand-in's static scene and Application.isPlaying.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrisaFen.Editor.Prefabs.Tests
{
	/// <summary>
	/// Root (Prefab) > Nested (Prefab, PrefabOverrides) > Deep (Prefab) > Inner, Other, Third;
	/// every object has a Guid.
	/// </summary>
	internal sealed class Scene
	{
		public readonly GameObject Root, Nested, Deep, Inner, Other, Third;
		public readonly PrefabOverrides Overrides;

		public Scene()
		{
			Root = Make("Root", null, true);
			Nested = Make("Nested", Root.transform, true);
			Deep = Make("Deep", Nested.transform, true);
			Inner = Make("Inner", Deep.transform, false);
			Other = Make("Other", Deep.transform, false);
			Third = Make("Third", Deep.transform, false);
			Overrides = Nested.AddComponent<PrefabOverrides>();
		}

		/// <summary>
		/// The GUID path of an object under Deep, as seen from Nested.
		/// </summary>
		public string[] PathOf(GameObject gameObject)
		{
			return new[] { Deep.GetComponent<Prefab>().PrefabGuid, gameObject.GetComponent<Guid>().Value };
		}

		public static GameObject Make(string name, Transform parent, bool prefab)
		{
			var gameObject = new GameObject(name);
			gameObject.transform.parent = parent;
			gameObject.AddComponent<Guid>();
			if (prefab)
				gameObject.AddComponent<Prefab>();
			return gameObject;
		}
	}
}
