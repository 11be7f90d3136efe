/*
 * Holds the overridden property paths of one component type, in the order they were added, plus a
 * fold-out flag for display. Lookups compare paths by exact string equality and return null or -1
 * when nothing matches. AddProperty appends without checking for an existing path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	/// <summary>
	/// The overridden properties of one component, named by its type name.
	/// </summary>
	[Serializable]
	internal sealed class PrefabOverrideComponent
	{
		[SerializeField] private string _typeName;
		[SerializeField] private bool _isExpanded;
		[SerializeField] private List<PrefabOverride> _overrideProperties = new List<PrefabOverride>();

		public PrefabOverrideComponent(string typeName)
		{
			_typeName = typeName;
		}

		public string TypeName => _typeName;
		/// <summary>
		/// ToArray copies the list, so changing the returned array leaves the stored properties
		/// unchanged.
		/// </summary>
		public PrefabOverride[] Properties => _overrideProperties.ToArray();
		public int Count => _overrideProperties.Count;

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set { _isExpanded = value; }
		}

		public int IndexOf(string path)
		{
			return _overrideProperties.FindIndex(p => p.Path == path);
		}

		public PrefabOverride GetPropertyAt(int index)
		{
			return _overrideProperties[index];
		}

		public PrefabOverride GetProperty(string path)
		{
			return _overrideProperties.Find(p => p.Path == path);
		}

		public PrefabOverride AddProperty(string path)
		{
			PrefabOverride prefabOverride = new PrefabOverride(path);
			_overrideProperties.Add(prefabOverride);
			return prefabOverride;
		}

		public void RemoveProperty(string path)
		{
			// RemoveAll drops every entry with that path, so duplicates are removed together.
			_overrideProperties.RemoveAll(p => p.Path == path);
		}
	}
}
