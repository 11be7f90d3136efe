using System;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	/// <summary>
	/// One overridden property, named by its serialized-property path.
	/// </summary>
	[Serializable]
	public sealed class PrefabOverride
	{
		[SerializeField] private string _path;

		internal PrefabOverride(string path)
		{
			_path = path;
		}

		public string Path => _path;
	}
}
