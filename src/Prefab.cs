using System;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	public interface IPrefab {
		UnityEngine.Object Object { get; }
		Transform Transform { get; }
		GameObject GameObject { get; }
		IReferenceCollection ReferenceCollection { get; }
		GameObject Asset { get; }

		string AssetGuid { get; }
		string PrefabGuid { get; }

		Guid ObjectGuid { get; }

		string ToString();
	}

	public interface IReferenceCollection
	{
		Prefab Prefab { get; }
	}

	public interface INestedPrefab {
		string AssetGuid { get; }
		Prefab Prefab { get; }
		GameObject Asset { get; }
		UnityEngine.Object Object { get; }
		GameObject GameObject { get; }
		Transform Transform { get; }

		IReferenceCollection ReferenceCollection { get; }
	}

	[Serializable]
	public class PrefabAsset
	{
		[SerializeField] private string _guid;
		[SerializeField] private string _path;
		[SerializeField] private string[] _references;
		/// <summary>
		/// These static delegates are shared by all instances and are null until assigned.
		/// </summary>
		public static Func<GameObject, string> GetAssetPath;
		public static Func<string, string> AssetPathToGUID;
	}
}
