/*
 * Checks that a Prefab's ReferenceCollection points back to that Prefab. ToString is expected to
 * print one line per stored object as name, instance ID and GUID, a destroyed entry as null, and
 * nothing for a null list. The private list is filled by reflection, as Unity's serializer would
 * fill it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace BrisaFen.Editor.Prefabs.Tests
{
	public class ReferenceCollectionTests
	{
		[Fact]
		public void ToStringListsEachEntryAndNullForAMissingOne()
		{
			var scene = new Scene();
			var prefab = scene.Nested.GetComponent<Prefab>();
			var references = prefab.ReferenceCollection;
			Assert.Same(prefab, references.Prefab);

			var gone = new GameObject("Gone");
			Object.DestroyImmediate(gone);
			// Unity's serializer fills this list; a destroyed entry stays in it.
			var field = references.GetType().GetField("_collection", BindingFlags.Instance | BindingFlags.NonPublic);
			field.SetValue(references, new List<GameObject> { scene.Inner, gone });
			Assert.Equal($"Inner({scene.Inner.GetInstanceID()}) [{scene.Inner.GetComponent<Guid>().Value}]\nnull", references.ToString());

			field.SetValue(references, null);
			Assert.Equal("", references.ToString());
		}
	}
}
