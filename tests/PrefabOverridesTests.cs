/*
 * Checks PrefabOverrides against the Scene fixture: when OnEnable lets the component stay, and how
 * overrides are recorded, looked up, listed and removed. It also checks how serialized paths are
 * built, how fold-out state is kept, how entries are repointed, how GUID paths resolve to objects
 * and what Clean removes. Each test builds a fresh Scene, whose Nested object already carries the
 * kept PrefabOverrides. Overrides are recorded on objects under Deep by the two-GUID path from
 * PathOf.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace BrisaFen.Editor.Prefabs.Tests
{
	public class PrefabOverridesTests
	{
		[Fact]
		public void OnEnableKeepsOneOverridesOnANestedPrefabInEditMode()
		{
			var scene = new Scene();
			Assert.True(scene.Overrides != null);

			// A second PrefabOverrides on the same object is expected to compare equal to null,
			// which Object equality gives a destroyed object. The first one stays the only one.
			Assert.True(scene.Nested.AddComponent<PrefabOverrides>() == null);
			Assert.Same(scene.Overrides, Assert.Single(scene.Nested.GetComponents<PrefabOverrides>()));
		}

		[Fact]
		public void OnEnableRemovesOverridesOffNestedPrefabsAndInPlayMode()
		{
			var scene = new Scene();
			// Root has no prefab above it, Inner is not a prefab, and Loose's parent Plain has no
			// Prefab, so each added component is expected to be removed.
			Assert.True(scene.Root.AddComponent<PrefabOverrides>() == null);
			Assert.True(scene.Inner.AddComponent<PrefabOverrides>() == null);
			var loose = Scene.Make("Loose", new GameObject("Plain").transform, true);
			Assert.True(loose.AddComponent<PrefabOverrides>() == null);

			Application.isPlaying = true;
			try
			{
				Assert.True(Scene.Make("Played", scene.Nested.transform, true).AddComponent<PrefabOverrides>() == null);
			}
			finally
			{
				// isPlaying is static and shared by all tests, so it is reset even when the
				// assertion fails.
				Application.isPlaying = false;
			}
		}

		[Fact]
		public void AddPrefabOverrideRecordsEachPropertyOnce()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			var position = overrides.AddPrefabOverride(path, "Transform", "m_LocalPosition.x");
			// Adding the same component and property again returns the first record instead of
			// creating a second.
			Assert.Same(position, overrides.AddPrefabOverride(path, "Transform", "m_LocalPosition.x"));
			overrides.AddPrefabOverride(path, "GameObject", "m_Name");

			// Count counts objects, not properties: two components on one path still give 1.
			Assert.Equal(1, overrides.Count);
			Assert.Equal(new[] { path }, overrides.GetObjects());
			Assert.True(overrides.GetObjectHasOverride(path));
			// A path matches only as a whole array. A single GUID from it, or the right first GUID
			// followed by another second, finds nothing.
			Assert.False(overrides.GetObjectHasOverride(new[] { path[1] }));
			Assert.False(overrides.GetObjectHasOverride(new[] { path[0], "other" }));
			Assert.Same(position, overrides.GetPrefabOverride(path, "Transform", "m_LocalPosition.x"));
			Assert.Null(overrides.GetPrefabOverride(path, "Guid", "m_LocalPosition.x"));
			// Component names come back in the order they were first added. An unknown path or
			// component gives null rather than an empty array.
			Assert.Equal(new[] { "Transform", "GameObject" }, overrides.GetComponents(path));
			Assert.Null(overrides.GetComponents(new[] { path[1] }));
			Assert.Equal(new[] { position }, overrides.GetProperties(path, "Transform"));
			Assert.Null(overrides.GetProperties(path, "Guid"));
		}

		[Fact]
		public void RemovePrefabOverrideDropsEntriesLeftEmpty()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			overrides.AddPrefabOverride(path, "Transform", "a");
			overrides.AddPrefabOverride(path, "Transform", "b");
			overrides.AddPrefabOverride(path, "GameObject", "m_Name");

			overrides.RemovePrefabOverride(path, "Transform", "a");
			// Removing one of two properties keeps the component. Removing a component's last
			// property drops the component, and removing an object's last component drops the
			// object entry.
			Assert.Equal(new[] { "Transform", "GameObject" }, overrides.GetComponents(path));
			overrides.RemovePrefabOverride(path, "Transform", "b");
			Assert.Equal(new[] { "GameObject" }, overrides.GetComponents(path));
			overrides.RemovePrefabOverride(path, "GameObject", "m_Name");
			Assert.Equal(0, overrides.Count);
		}

		[Fact]
		public void GetObjectOverridesListsComponentsAndIndentedProperties()
		{
			var scene = new Scene();
			var path = scene.PathOf(scene.Inner);
			scene.Overrides.AddPrefabOverride(path, "Transform", "a");
			scene.Overrides.AddPrefabOverride(path, "Transform", "b");
			scene.Overrides.AddPrefabOverride(path, "GameObject", "m_Name");

			// Each component name is followed by its properties on lines indented four spaces, all
			// joined by \n with no trailing newline. An unknown path gives an empty string.
			Assert.Equal("Transform\n    a\n    b\nGameObject\n    m_Name", scene.Overrides.GetObjectOverrides(path));
			Assert.Equal("", scene.Overrides.GetObjectOverrides(new[] { "other" }));
		}

		[Fact]
		public void SerializedPathsNameEachRecordAndForEachPropertyVisitsItsTarget()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			overrides.AddPrefabOverride(new[] { "gone" }, "Transform", "a");
			overrides.AddPrefabOverride(path, "Transform", "a");
			overrides.AddPrefabOverride(path, "Transform", "b");
			overrides.AddPrefabOverride(path, "GameObject", "m_Name");
			overrides.AddPrefabOverride(path, "Missing", "c");

			// Indices follow insertion order: "gone" is object 0, so Inner is object 1. Transform
			// is Inner's component 0, and "b" is Transform's property 1.
			Assert.Equal("_overrideObjects.Array.data[1]._overrideComponents.Array.data[0]._overrideProperties.Array.data[1]",
				overrides.GetSerializedPrefabOverride(path, "Transform", "b"));
			Assert.Equal("", overrides.GetSerializedPrefabOverride(new[] { "other" }, "Transform", "b"));
			Assert.Equal("", overrides.GetSerializedPrefabOverride(path, "Guid", "b"));
			Assert.Equal("", overrides.GetSerializedPrefabOverride(path, "Transform", "c"));

			var visited = new List<(Object, string)>();
			int skipped = overrides.ForEachProperty((target, record, overridePath) =>
			{
				visited.Add((target, record.Path));
				Assert.Equal(overrides.GetSerializedPrefabOverride(path, target is GameObject ? "GameObject" : "Transform", record.Path), overridePath);
			});
			// Two records are expected to be skipped: the "gone" object, which does not resolve,
			// and the Missing component, which Inner lacks. The expected order visits the
			// GameObject's property before the Transform's, though Transform was recorded first.
			Assert.Equal(2, skipped);
			Assert.Equal(new List<(Object, string)> { (scene.Inner, "m_Name"), (scene.Inner.transform, "a"), (scene.Inner.transform, "b") }, visited);
		}

		[Fact]
		public void FoldOutStateIsKeptPerObjectAndComponent()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			overrides.AddPrefabOverride(path, "Transform", "a");

			Assert.False(overrides.GetObjectIsExpanded(path));
			overrides.SetObjectIsExpanded(path, true);
			Assert.True(overrides.GetObjectIsExpanded(path));
			overrides.SetComponentIsExpanded(path, "Transform", true);
			Assert.True(overrides.GetComponentIsExpanded(path, "Transform"));

			// Setting the flag for an unknown object or component changes nothing and adds no
			// entry.
			overrides.SetObjectIsExpanded(new[] { "other" }, true);
			overrides.SetComponentIsExpanded(path, "GameObject", true);
			Assert.False(overrides.GetObjectIsExpanded(new[] { "other" }));
			Assert.False(overrides.GetComponentIsExpanded(path, "GameObject"));
			Assert.Equal(new[] { "Transform" }, overrides.GetComponents(path));
		}

		[Fact]
		public void SetObjectAndSetObjectHierarchyRepointAnExistingEntry()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			overrides.AddPrefabOverride(new[] { "old" }, "Transform", "a");

			Assert.True(overrides.SetObject(new[] { "old" }, path));
			// SetObject returns false once the old path no longer exists. SetObjectHierarchy
			// likewise acts only on an existing path.
			Assert.False(overrides.SetObject(new[] { "old" }, path));
			Assert.Equal(new[] { path }, overrides.GetObjects());
			Assert.True(overrides.SetObjectHierarchy(path, "Deep/Inner", 2));
			Assert.False(overrides.SetObjectHierarchy(new[] { "old" }, "Deep", 1));
			Assert.Equal(new[] { "Deep/Inner" }, overrides.GetObjectHierarchies());
			Assert.Equal(new[] { 2 }, overrides.GetObjectIndices());
		}

		[Fact]
		public void GetObjectAtPathFollowsPrefabGuidsDownToAnObjectGuid()
		{
			var scene = new Scene();
			var path = scene.PathOf(scene.Inner);

			// The first GUID is the Deep prefab's PrefabGuid and the second is the Guid of an
			// object under it. A single GUID stops at the prefab's own object.
			Assert.Same(scene.Inner, PrefabOverrides.GetObjectAtPath(scene.Overrides, path));
			Assert.Same(scene.Deep, PrefabOverrides.GetObjectAtPath(scene.Overrides, new[] { path[0] }));
			Assert.Null(PrefabOverrides.GetObjectAtPath(scene.Overrides, new[] { "other", path[1] }));
			Assert.Null(PrefabOverrides.GetObjectAtPath(scene.Overrides, new[] { path[0], "other" }));

			// With the Prefab on Nested destroyed, the same path is expected to resolve to
			// nothing.
			Object.DestroyImmediate(scene.Nested.GetComponent<Prefab>());
			Assert.Null(PrefabOverrides.GetObjectAtPath(scene.Overrides, path));
		}

		[Fact]
		public void CleanRemovesWhatNoLongerResolvesAndRewritesFallbackPaths()
		{
			var scene = new Scene();
			var overrides = scene.Overrides;
			var path = scene.PathOf(scene.Inner);
			var deepPath = new[] { scene.Deep.GetComponent<Guid>().Value };
			overrides.AddPrefabOverride(new[] { "gone" }, "GameObject", "m_Name");
			overrides.AddPrefabOverride(path, "GameObject", "m_Name");
			overrides.AddPrefabOverride(path, "Transform", "keep");
			overrides.AddPrefabOverride(path, "Transform", "drop");
			overrides.AddPrefabOverride(deepPath, "Missing", "a");
			overrides.AddPrefabOverride(new[] { "moved" }, "GameObject", "m_Name");
			overrides.SetObjectHierarchy(new[] { "moved" }, "Deep/Other", 0);
			overrides.AddPrefabOverride(new[] { "sibling" }, "GameObject", "m_Name");
			overrides.SetObjectHierarchy(new[] { "sibling" }, "Deep/Inner", 2);

			int removed = overrides.Clean(scene.PathOf, (component, property) =>
			{
				// Every call is expected to name Inner's Transform. The callback decides per
				// property whether to keep it, and GameObject records never reach it.
				Assert.Same(scene.Inner.transform, component);
				return property != "drop";
			});

			// Three removals are expected: the "gone" object, Inner's "drop" property and Deep's
			// Missing component, which leaves Deep's entry empty. "moved" follows its hierarchy
			// path to Other. "sibling" names Deep/Inner with index 2 and is expected to become
			// Third, Deep's child at index 2, rather than Inner.
			Assert.Equal(3, removed);
			Assert.Equal(new[] { path, deepPath, scene.PathOf(scene.Other), scene.PathOf(scene.Third) }, overrides.GetObjects());
			Assert.Equal(new[] { "GameObject", "Transform" }, overrides.GetComponents(path));
			Assert.Equal("keep", Assert.Single(overrides.GetProperties(path, "Transform")).Path);
			Assert.Empty(overrides.GetComponents(deepPath));
		}
	}
}
