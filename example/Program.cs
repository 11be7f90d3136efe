// Plays Unity's part, which can't run here: builds a small scene with the stand-in in
// stubs/UnityEngine, attaches the real components and calls them as the editor would.
using UnityEngine;

namespace BrisaFen.Editor.Prefabs.Example
{
	/// <summary>
	/// Root and Nested each get a Prefab component and Inner does not, so Inner is a plain object
	/// inside the Nested prefab.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			GameObject root = Make("Root", null);
			root.AddComponent<Prefab>();
			GameObject nested = Make("Nested", root.transform);
			nested.AddComponent<Prefab>();
			GameObject inner = Make("Inner", nested.transform);

			PrefabOverrides overrides = nested.AddComponent<PrefabOverrides>();
			// This path holds only Inner's GUID, because no prefab lies between Nested and Inner.
			// Reading Value creates the GUID the first time it is read.
			string[] path = { inner.GetComponent<Guid>().Value };
			// Three overrides on two components: the GameObject gets m_Name, and the Transform
			// gets the x and y position fields.
			overrides.AddPrefabOverride(path, "GameObject", "m_Name");
			overrides.AddPrefabOverride(path, "Transform", "m_LocalPosition.x");
			overrides.AddPrefabOverride(path, "Transform", "m_LocalPosition.y");

			System.Console.WriteLine("Overrides on Inner:\n" + overrides.GetObjectOverrides(path));
			System.Console.WriteLine("Serialized path of m_LocalPosition.y: " + overrides.GetSerializedPrefabOverride(path, "Transform", "m_LocalPosition.y"));
			overrides.ForEachProperty((target, @override, overridePath) =>
				System.Console.WriteLine($"Visits {target.GetType().Name} of {inner.name}: {@override.Path} at {overridePath}"));

			// Once Inner is destroyed, its stored path resolves to nothing, so Clean has an entry
			// it can drop.
			Object.DestroyImmediate(inner);
			System.Console.WriteLine("Clean removed " + overrides.Clean(null, null) + " entries; " + overrides.Count + " left");

			PrefabAsset[] assets = { new PrefabAsset(), new PrefabAsset() };
			SerializedPrefabDatabase database = SerializedPrefabDatabase.Instance;
			// The hooks run from OnBeforeSerialize and OnAfterDeserialize. Those are called here
			// in that order, so Deserialize returns the two assets that were just stored.
			database.OnSerialize = () => database.Serialize(assets);
			database.OnDeserialize = () =>
			{
				database.Deserialize(out PrefabAsset[] restored);
				System.Console.WriteLine("Deserialize gave back " + restored.Length + " PrefabAssets");
			};
			database.OnBeforeSerialize();
			database.OnAfterDeserialize();
		}

		private static GameObject Make(string name, Transform parent)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.transform.parent = parent;
			gameObject.AddComponent<Guid>();
			return gameObject;
		}
	}
}
