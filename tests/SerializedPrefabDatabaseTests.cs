/*
 * Checks that Instance returns one object on a hidden, unsaved GameObject, that Deserialize hands
 * back the array given to Serialize, and that Clear empties it. It also checks that both
 * serialization callbacks run their hooks. After its GameObject is destroyed, Instance is expected
 * to build a new, empty one, or to find one added elsewhere.
 */
using UnityEngine;
using Xunit;

namespace BrisaFen.Editor.Prefabs.Tests
{
	public class SerializedPrefabDatabaseTests
	{
		[Fact]
		public void InstanceIsOneHiddenObjectThatHoldsDataAndCallsTheHooks()
		{
			var database = SerializedPrefabDatabase.Instance;
			Assert.Same(database, SerializedPrefabDatabase.Instance);
			Assert.Equal(HideFlags.HideAndDontSave, database.gameObject.hideFlags);

			var data = new[] { new PrefabAsset() };
			database.Serialize(data);
			database.Deserialize(out var collection);
			Assert.Same(data, collection);
			database.Clear();
			database.Deserialize(out collection);
			Assert.Empty(collection);

			int calls = 0;
			database.OnSerialize = () => calls += 1;
			database.OnDeserialize = () => calls += 10;
			database.OnBeforeSerialize();
			database.OnAfterDeserialize();
			// Adding 1 and 10 gives 11 only if each hook ran exactly once.
			Assert.Equal(11, calls);

			Object.DestroyImmediate(database.gameObject);
			var created = SerializedPrefabDatabase.Instance;
			Assert.True(created != null);
			Assert.NotSame(database, created);
			created.Deserialize(out collection);
			Assert.Empty(collection);

			Object.DestroyImmediate(created.gameObject);
			var loaded = new GameObject("Loaded").AddComponent<SerializedPrefabDatabase>();
			Assert.Same(loaded, SerializedPrefabDatabase.Instance);
		}
	}
}
