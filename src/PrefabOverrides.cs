/*
 * Stores a serialized three-level tree of overrides for a nested prefab instance. Objects are
 * identified by a path of guid strings, each holds components by type name, and each component
 * holds property overrides by path. Public lookups go through GetPrefabOverrideIndex, which
 * matches paths element by element; adding creates missing levels and removing prunes empty ones.
 * GetObjectAtPath resolves a path against the live hierarchy. Clean and ForEachProperty walk the
 * tree backwards against that hierarchy: Clean deletes what no longer resolves, while
 * ForEachProperty only reports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs {
	
	[SaveInParent]
	[ExecuteInEditMode]
	public sealed class PrefabOverrides : MonoBehaviour
	{
		/// <summary>
		/// The field name, and the Array.data indexing of this list, appear in the property paths
		/// built by GetSerializedPrefabOverride and ForEachProperty, so renaming it breaks those
		/// paths.
		/// </summary>
		[SerializeField, HideInInspector]
		private List<PrefabOverrideObject> _overrideObjects = new List<PrefabOverrideObject>();
		private IPrefab _cachedPrefab;

		public IPrefab Prefab {
			get {
				// Object is checked as well because a destroyed component still has a non-null C#
				// reference, while Unity's == reports it as null; the cache is then refilled from
				// this GameObject.
				if (_cachedPrefab == null || _cachedPrefab.Object == null) {
					_cachedPrefab = GetComponent<IPrefab>();
				}
				return _cachedPrefab;
			}	
		}

		public int Count => _overrideObjects.Count;

		public string[][] GetObjects()
		{
			return _overrideObjects.Select(o => o.ObjectPath).ToArray();
		}

		public string[] GetObjectHierarchies() {
			return _overrideObjects.Select(o => o.HierarchyPath).ToArray();
		}

		public int[] GetObjectIndices() {
			return _overrideObjects.Select(o => o.Index).ToArray();
		}

		/// <summary>
		/// Returns false when no entry matches path; only that entry's stored path changes.
		/// </summary>
		public bool SetObject(string[] path, string[] newPath)
		{
			PrefabOverrideObject @override = GetObjectOverride(path);
			if (@override == null)
			{
				return false;
			}

			@override.SetPath(newPath);
			return true;
		}

		/// <summary>
		/// Stores the hierarchy path and sibling index that Clean uses to recover the entry when
		/// its guid path no longer resolves.
		/// </summary>
		public bool SetObjectHierarchy(string[] path, string hierarchy, int index) {
			var objectOverride = GetObjectOverride(path);
			if (objectOverride == null)
				return false;

			objectOverride.SetHierarchy(hierarchy, index);
			return true;
		}

		/// <summary>
		/// Null means there is no entry for the path; an empty array means an entry whose
		/// Components is null.
		/// </summary>
		public string[] GetComponents(string[] path)
		{

			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				return null;
			}

			if (prefabOverrideObject.Components == null)
			{
				return new string[0];
			}

			return prefabOverrideObject.Components.Select(c => c.TypeName).ToArray();
		}

		/// <summary>
		/// Null means the object or component has no entry; an empty array means the component
		/// entry has no Properties.
		/// </summary>
		public PrefabOverride[] GetProperties(string[] path, string component)
		{
			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				return null;
			}

			PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponent(component);
			if (prefabOverrideComponent == null)
			{
				return null;
			}

			if (prefabOverrideComponent.Properties == null)
			{
				return new PrefabOverride[0];
			}

			return prefabOverrideComponent.Properties;
		}

		/// <summary>
		/// Builds one line per component type name, followed by its property paths indented by four
		/// spaces. No trailing newline. Returns an empty string when the object has no entry.
		/// </summary>
		public string GetObjectOverrides(string[] path)
		{
			StringBuilder stringBuilder = new StringBuilder();

			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				return string.Empty;
			}

			// Example: Transform with properties a and b, then Renderer with c, gives "Transform\n
			// a\n    b\nRenderer\n    c". A component with no properties still has a newline after
			// its name.
			for (int i = 0; i < prefabOverrideObject.Count; i++)
			{
				PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponentAt(i);
				stringBuilder.Append(prefabOverrideComponent.TypeName);
				stringBuilder.Append("\n");

				for (int j = 0; j < prefabOverrideComponent.Count; j++)
				{
					PrefabOverride prefabOverride = prefabOverrideComponent.GetPropertyAt(j);
					stringBuilder.Append("    ");
					stringBuilder.Append(prefabOverride.Path);
					if (j != prefabOverrideComponent.Count - 1)
					{
						stringBuilder.Append("\n");
					}
				}

				if (i != prefabOverrideObject.Count - 1)
				{
					stringBuilder.Append("\n");
				}
			}

			return stringBuilder.ToString();
		}

		public bool GetObjectHasOverride(string[] path)
		{
			return GetObjectOverride(path) != null;
		}

		/// <summary>
		/// Missing entries read as collapsed, and writes to them are ignored.
		/// </summary>
		public bool GetComponentIsExpanded(string[] path, string component)
		{
			PrefabOverrideComponent componentOverride = GetComponentOverride(path, component);
			if (componentOverride == null)
			{
				return false;
			}
			return componentOverride.IsExpanded;
		}

		public void SetComponentIsExpanded(string[] path, string component, bool isExpanded)
		{
			PrefabOverrideComponent componentOverride = GetComponentOverride(path, component);
			if (componentOverride == null)
			{
				return;
			}
			componentOverride.IsExpanded = isExpanded;
		}

		public bool GetObjectIsExpanded(string[] path)
		{
			PrefabOverrideObject objectOverride = GetObjectOverride(path);
			if (objectOverride == null)
			{
				return false;
			}

			return objectOverride.IsExpanded;
		}

		public void SetObjectIsExpanded(string[] path, bool isExpanded)
		{
			PrefabOverrideObject objectOverride = GetObjectOverride(path);
			if (objectOverride == null)
			{
				return;
			}

			objectOverride.IsExpanded = isExpanded;
		}

		/// <summary>
		/// Creates each missing level and otherwise reuses the existing one, so repeated calls
		/// return the same entry; new objects are appended, which leaves existing indices
		/// unchanged.
		/// </summary>
		public PrefabOverride AddPrefabOverride(string[] path, string component, string property)
		{
			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				prefabOverrideObject = new PrefabOverrideObject(path);
				_overrideObjects.Add(prefabOverrideObject);
			}

			PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponent(component);
			if (prefabOverrideComponent == null)
			{
				prefabOverrideComponent = prefabOverrideObject.AddComponent(component);
			}

			PrefabOverride prefabOverride = prefabOverrideComponent.GetProperty(property);
			if (prefabOverride == null)
			{
				prefabOverride = prefabOverrideComponent.AddProperty(property);
			}

			return prefabOverride;
		}

		/// <summary>
		/// Builds a Unity serialized property path to the entry. Example: object 2, component 0,
		/// property 3 gives
		/// _overrideObjects.Array.data[2]._overrideComponents.Array.data[0]._overrideProperties.Array.data[3].
		/// The later segments must match the serialized field names in the nested classes, and any
		/// missing level returns an empty string.
		/// </summary>
		public string GetSerializedPrefabOverride(string[] path, string component, string property)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int objectIndex = GetPrefabOverrideIndex(path);

			if (objectIndex == -1)
			{
				return string.Empty;
			}

			PrefabOverrideObject prefabOverrideObject = GetPrefabOverrideAtIndex(objectIndex);
			stringBuilder.Append("_overrideObjects.Array.data[" + objectIndex + "].");

			int componentIndex = prefabOverrideObject.IndexOf(component);
			if (componentIndex == -1)
			{
				return string.Empty;
			}

			PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponentAt(componentIndex);
			stringBuilder.Append("_overrideComponents.Array.data[" + componentIndex + "].");

			int propertyIndex = prefabOverrideComponent.IndexOf(property);
			if (propertyIndex == -1)
			{
				return string.Empty;
			}

			stringBuilder.Append("_overrideProperties.Array.data[" + propertyIndex + "]");

			return stringBuilder.ToString();
		}

		public PrefabOverride GetPrefabOverride(string[] path, string component, string property)
		{
			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				return null;
			}

			PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponent(component);
			if (prefabOverrideComponent == null)
			{
				return null;
			}

			return prefabOverrideComponent.GetProperty(property);
		}

		/// <summary>
		/// Removing the last property removes its component, and removing the last component
		/// removes the object entry, so no empty levels remain.
		/// </summary>
		public void RemovePrefabOverride(string[] path, string component, string property)
		{
			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
			{
				return;
			}

			PrefabOverrideComponent prefabOverrideComponent = prefabOverrideObject.GetComponent(component);
			if (prefabOverrideComponent == null)
			{
				return;
			}

			prefabOverrideComponent.RemoveProperty(property);
			if (prefabOverrideComponent.Count <= 0)
			{
				prefabOverrideObject.RemoveComponent(prefabOverrideComponent);
				if (prefabOverrideObject.Count <= 0)
				{
					_overrideObjects.Remove(prefabOverrideObject);
				}
			}
		}

		/// <summary>
		/// Iterates each level backwards so that RemoveAt and RemoveComponent never shift entries
		/// still to be visited. Returns how many entries and properties were removed; a property is
		/// removed when propertyValidation returns false for it.
		/// </summary>
		public int Clean(Func<GameObject, string[]> getObjectPath, Func<UnityEngine.Object, string, bool> propertyValidation)
		{
			int numberOfModifiedProperties = 0;
			for (int l = _overrideObjects.Count - 1; l > -1; l--)
			{
				if (_overrideObjects[l] == null)
				{
					if (Config.DEBUG_WARNING) Console.LogWarning("Object Override is null");
					++numberOfModifiedProperties;
					_overrideObjects.RemoveAt(l);
					continue;
				}

				GameObject objectAtPath = GetObjectAtPath(this, _overrideObjects[l].ObjectPath);
                // When the stored guid path no longer resolves, the entry is recovered from its
                // HierarchyPath, found relative to this transform. Its guid path is then rebuilt
                // with getObjectPath and saved.
                if (objectAtPath == null && getObjectPath != null && !string.IsNullOrEmpty(_overrideObjects[l].HierarchyPath))
				{
					Transform transform = this.transform.Find(_overrideObjects[l].HierarchyPath);
                    if (transform != null)
					{
						// Index picks a sibling by 0-based child order under the found transform's
						// parent, so Index 2 selects the third child. Index 0, or an Index past
						// the last child, keeps the Find result.
						if (_overrideObjects[l].Index > 0 && transform.parent != null)
                        {
							int index = 0;
							foreach (Transform current in transform.parent)
							{
                                if (index == _overrideObjects[l].Index)
								{
									transform = current;
									break;
								}
								++index;
							}
                        }
						objectAtPath = transform.gameObject;
                        string[] path = getObjectPath(objectAtPath);
						_overrideObjects[l].SetPath(path);
                    }
				}

				// Entries still unresolved after recovery are dropped.
				if (objectAtPath == null)
				{
					if (Config.DEBUG_WARNING) Console.LogWarning("GameObject is null");
					++numberOfModifiedProperties;
					_overrideObjects.RemoveAt(l);
					continue;
				}

                // Entries typed GameObject are kept without checks, since they have no component
                // to look up.
                for (int k = _overrideObjects[l].Components.Length - 1; k > -1; k--)
                {
                    PrefabOverrideComponent prefabOverrideComponent = _overrideObjects[l].Components[k];

                    if (prefabOverrideComponent.TypeName != nameof(GameObject))
                    {
	                    Component component = objectAtPath.GetComponent(prefabOverrideComponent.TypeName);

	                    if (component == null)
	                    {
		                    if (Config.DEBUG_WARNING) Console.LogWarning("Component is null");
		                    ++numberOfModifiedProperties;
		                    _overrideObjects[l].RemoveComponent(k);
		                    continue;
	                    }

	                    if (propertyValidation != null)
	                    {
		                    for (int j = prefabOverrideComponent.Properties.Length - 1; j > -1; j--)
		                    {
			                    PrefabOverride prefabOverride = prefabOverrideComponent.GetPropertyAt(j);

			                    if (!propertyValidation(component, prefabOverride.Path))
			                    {
				                    ++numberOfModifiedProperties;
				                    // Emptied components and objects stay in place here, unlike in
				                    // RemovePrefabOverride.
				                    _overrideObjects[l].Components[k].RemoveProperty(prefabOverride.Path);
			                    }
		                    }
	                    }
                    }
                }
            }

			return numberOfModifiedProperties;
		}

		/// <summary>
		/// Walks the same tree as Clean but changes nothing. Unresolved objects and components are
		/// counted and skipped, and each remaining property is passed to action with its target and
		/// its serialized property path.
		/// </summary>
		public int ForEachProperty(NonSerializedPrefabOverrideCallback action)
		{
			int numberOfModifiedProperties = 0;
			for (int i = _overrideObjects.Count - 1; i > -1; i--)
			{
				if (_overrideObjects[i] == null)
				{
					if (Config.DEBUG_WARNING) Console.LogWarning("Object Override is null");
					++numberOfModifiedProperties;
					continue;
				}

				GameObject objectAtPath = GetObjectAtPath(this, _overrideObjects[i].ObjectPath);
				if (objectAtPath == null)
				{
					if (Config.DEBUG_WARNING) Console.LogWarning("GameObject is null");
					++numberOfModifiedProperties;
					continue;
				}

                for (int j = _overrideObjects[i].Components.Length - 1; j > -1; j--)
                {
                    PrefabOverrideComponent prefabOverrideComponent = _overrideObjects[i].Components[j];

	                UnityEngine.Object target;
                    if (prefabOverrideComponent.TypeName != nameof(GameObject))
                    {
	                    target = objectAtPath.GetComponent(prefabOverrideComponent.TypeName);
	                    if (target == null)
	                    {
		                    if (Config.DEBUG_WARNING) Console.LogWarning("Component is null");
		                    ++numberOfModifiedProperties;
		                    continue;
	                    }
                    }
                    else
	                    {
                    	// A GameObject-typed entry targets the object itself rather than a
                    	// component.
                    	target = objectAtPath;
                    }

                    for (int k = 0; k < prefabOverrideComponent.Properties.Length; k++)
                    {
	                    if (prefabOverrideComponent.Properties[k] == null)
	                    {
		                    if (Config.DEBUG_WARNING) Console.LogWarning("Prefab Override is null");
		                    // Null properties are skipped without being counted.
		                    continue;
	                    }

	                    // Uses the same format as GetSerializedPrefabOverride, so the path
	                    // addresses this property on the PrefabOverrides object.
	                    var path = $"_overrideObjects.Array.data[{i}]._overrideComponents.Array.data[{j}]._overrideProperties.Array.data[{k}]";
	                    action(target, prefabOverrideComponent.Properties[k], path);
                    }
                }
			}

			return numberOfModifiedProperties;
		}

		void OnEnable()
		{
			// In play mode the component is removed with deferred Destroy; edit mode uses
			// DestroyImmediate.
			if (UnityEngine.Application.isPlaying) {
				Destroy(this);
				return;
			}

			// Verify that PrefabOverrides can only be added to nested prefabs.
			if (transform.parent == null) {
				UnityEngine.Debug.LogWarning("PrefabOverrides can only be added to a nested prefab");
				DestroyImmediate(this);
				return;
			}

			// Requires an IPrefab and an INestedPrefab on this GameObject, plus an IPrefab on the
			// parent or one of its ancestors, so the overrides belong to a prefab inside a prefab.
			if (Prefab == null) {
				UnityEngine.Debug.LogWarning("PrefabOverrides can only be added to a nested prefab");
				DestroyImmediate(this);
				return;
			}		

			if (GetComponent<INestedPrefab>() == null) {
				UnityEngine.Debug.LogWarning("PrefabOverrides can only be added to a nested prefab");
				DestroyImmediate(this);
				return;
			}

			if (transform.parent.GetComponentInParent<IPrefab>() == null) {
				UnityEngine.Debug.LogWarning("PrefabOverrides can only be added to a nested prefab");
				DestroyImmediate(this);
				return;
			}

			PrefabOverrides[] overrides = GetComponents<PrefabOverrides>();
			if (overrides.Length > 1) {
				UnityEngine.Debug.LogError("Multiple PrefabOverrides components on a GameObject are not allowed.", this);
				// The first non-null component survives, and it may not be this one; the others
				// are destroyed with asset destruction allowed.
				var chosen = overrides.FirstOrDefault(p => p != null);
				for (int i = overrides.Length - 1; i > -1; --i) {
					if (overrides[i] == chosen)	continue;
					DestroyImmediate(overrides[i], true);
				}			
			}
		}

		private PrefabOverrideObject GetPrefabOverrideAtIndex(int index)
		{
			return _overrideObjects[index];
		}

		/// <summary>
		/// Linear search using ordinal string equality; returns the first entry whose path has the
		/// same length and elements, or -1.
		/// </summary>
		private int GetPrefabOverrideIndex(string[] path)
		{
			int result = -1;
			for (int i = 0; i < _overrideObjects.Count; i++)
			{
				if (_overrideObjects[i].ObjectPath.Length == path.Length)
				{
					bool different = false;
					for (int j = 0; j < _overrideObjects[i].ObjectPath.Length; j++)
					{
						if (_overrideObjects[i].ObjectPath[j] != path[j])
						{
							different = true;
							break;
						}
					}
					if (!different)
					{
						result = i;
						break;
					}
				}
			}

			return result;
		}

		internal PrefabOverrideComponent GetComponentOverride(string[] path, string component)
		{
			PrefabOverrideObject prefabOverrideObject = GetObjectOverride(path);
			if (prefabOverrideObject == null)
				return null;
			return prefabOverrideObject.GetComponent(component);
		}

		internal PrefabOverrideObject GetObjectOverride(string[] path)
		{
			int index = GetPrefabOverrideIndex(path);
			return index > -1 ? _overrideObjects[index] : null;
		}

		/// <summary>
		/// Searches for the target GameObject at path in the PrefabOverride.
		/// </summary>
		public static GameObject GetObjectAtPath(PrefabOverrides prefabOverrides, string[] path) {
			// Every element but the last names a prefab by PrefabGuid, searched under the previous
			// result; the last names an object by its Guid component. Example: [p, o] finds prefab
			// p below this prefab, then object o below p. An empty path returns this prefab's own
			// GameObject.
			if (prefabOverrides == null || prefabOverrides.Prefab == null || prefabOverrides.Prefab.Object == null) {
				return null;
			}

			Transform t = prefabOverrides.Prefab.Transform;

			for (int i = 0; i < path.Length; i++) {
				string guid = path[i];

				if (i == path.Length - 1) {
					t = GetGameObjectWithGuid(t, guid);
				} else {
					t = GetPrefabWithGuid(t, guid);
				}

				if (t == null) {
					return null;
				}
			}

			return t != null ? t.gameObject : null;
		}

		internal static Transform GetGameObjectWithGuid(Transform root, string guid) {
			// GetComponentsInChildren includes the root and inactive objects, so the first match
			// in that order wins, possibly the root itself.
			foreach (var guidComponent in root.GetComponentsInChildren<Guid>(true)) {
				if (guidComponent.Value == guid) {
					return guidComponent.transform;
				}
			}
			return null;
		}

		internal static Transform GetPrefabWithGuid(Transform root, string guid) {
			foreach (var prefab in root.GetComponentsInChildren<IPrefab>(true)) {
				if (prefab.PrefabGuid == guid) {
					return prefab.Transform;
				}
			}
			return null;
		}

		/// <summary>
		/// Starts at the parent, so an IPrefab on this GameObject is skipped; returns an empty
		/// string when no ancestor has one.
		/// </summary>
		private string GetParentGuid() {
			var parent = transform.parent;
			while (parent != null) {
				var prefab = parent.GetComponent<IPrefab>();
				if (prefab != null) {
					return prefab.ObjectGuid.Value;
				}
				parent = parent.parent;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// overridePath is the serialized property path of the override within this component.
		/// </summary>
		public delegate void NonSerializedPrefabOverrideCallback(UnityEngine.Object target, PrefabOverride @override, string overridePath);
	}
}
