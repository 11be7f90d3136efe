/*
 * Holds one overridden object's component entries, in the order they were added and named by
 * component type. It also keeps the GUID path that locates the object, plus a hierarchy path and
 * sibling index as a fallback, and a fold-out flag. SetPath and SetHierarchy change the location
 * after construction, so an entry can be repointed. Components are added without a duplicate check
 * and looked up by exact name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	/// <summary>
	/// The overridden components of one object, addressed by its GUID path, with a fallback
	/// hierarchy path and sibling index.
	/// </summary>
	[Serializable]
	internal sealed class PrefabOverrideObject
	{
		[SerializeField] private string[] _objectPath;
		[SerializeField] private string _hierarchyPath;
		[SerializeField] private int _index;
		[SerializeField] private bool _isExpanded;
		[SerializeField] private List<PrefabOverrideComponent> _overrideComponents = new List<PrefabOverrideComponent>();

		public PrefabOverrideObject(string[] path)
		{
			// The array is stored, not copied, so if the caller later changes its elements, this
			// entry's path changes too.
			_objectPath = path;
		}

		public string[] ObjectPath => _objectPath;
		public string HierarchyPath => _hierarchyPath;
		public int Index => _index;
		public PrefabOverrideComponent[] Components => _overrideComponents.ToArray();
		public int Count => _overrideComponents.Count;

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set { _isExpanded = value; }
		}

		public void SetPath(string[] path)
		{
			_objectPath = path;
		}

		public void SetHierarchy(string hierarchy, int index)
		{
			_hierarchyPath = hierarchy;
			// Until this runs, the hierarchy path is null and the index is 0.
			_index = index;
		}

		public int IndexOf(string typeName)
		{
			return _overrideComponents.FindIndex(c => c.TypeName == typeName);
		}

		public PrefabOverrideComponent GetComponentAt(int index)
		{
			return _overrideComponents[index];
		}

		public PrefabOverrideComponent GetComponent(string typeName)
		{
			return _overrideComponents.Find(c => c.TypeName == typeName);
		}

		public PrefabOverrideComponent AddComponent(string typeName)
		{
			PrefabOverrideComponent component = new PrefabOverrideComponent(typeName);
			_overrideComponents.Add(component);
			return component;
		}

		/// <summary>
		/// Removing by reference drops only the first matching instance. RemoveAt throws for an
		/// index out of range.
		/// </summary>
		public void RemoveComponent(PrefabOverrideComponent component)
		{
			_overrideComponents.Remove(component);
		}

		public void RemoveComponent(int index)
		{
			_overrideComponents.RemoveAt(index);
		}
	}
}
