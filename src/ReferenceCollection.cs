/*
 * Serializable list of GameObjects with a non-serialized back-link to its Prefab. ToString writes
 * one entry per line as name, instance id and Guid component, or "null" for a missing entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	[Serializable]
	internal sealed class ReferenceCollection : IReferenceCollection
	{
		[SerializeField] private List<GameObject> _collection = new List<GameObject>();
		/// <summary>
		/// Not serialized; Prefab.ReferenceCollection sets it on each read.
		/// </summary>
		private Prefab _prefab;
		
		public Prefab Prefab
		{
			get { return _prefab;}
			set { _prefab = value; }
		}


		private int _hasCachedValidation = -1;
		private bool _cachedGetIsValid = true;
        
		
		public override string ToString()
        {
	        if (_collection == null)
	        {
		        return String.Empty;
	        }
	        
	        return string.Join("\n", _collection.Select(g =>
		        g != null ? $"{g.name}({g.GetInstanceID()}) [{g.GetComponent<Guid>()}]" : "null").ToArray());
        }
		
	}
}
