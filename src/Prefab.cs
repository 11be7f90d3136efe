/*
 * Describes a prefab instance through two interfaces and implements both on the Prefab
 * MonoBehaviour, which links to its source asset and carries a ReferenceCollection. AssetGuid goes
 * through the static PrefabAsset delegates, so both must be assigned before it is read. PrefabGuid
 * comes from the Guid component on the same GameObject.
 */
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

	/// <summary>
	/// Marks a prefab instance in the scene; its object's Guid is its PrefabGuid.
	/// </summary>
	public class Prefab : MonoBehaviour, IPrefab, INestedPrefab
	{
		[SerializeField] private GameObject _asset;
		[SerializeField] private ReferenceCollection _referenceCollection = new ReferenceCollection();

		public UnityEngine.Object Object => this;
		public Transform Transform => transform;
		public GameObject GameObject => gameObject;

		public IReferenceCollection ReferenceCollection
		{
			get
			{
				// The back-link is not serialized, so it is null after deserialization; setting it
				// on every read keeps it current.
				_referenceCollection.Prefab = this;
				return _referenceCollection;
			}
		}

		public GameObject Asset
		{
			get { return _asset; }
			set { _asset = value; }
		}

		/// <summary>
		/// Throws if either PrefabAsset delegate is still null.
		/// </summary>
		public string AssetGuid => PrefabAsset.AssetPathToGUID(PrefabAsset.GetAssetPath(Asset));
		public Guid ObjectGuid => GetComponent<Guid>();
		public string PrefabGuid => ObjectGuid.Value;

		Prefab INestedPrefab.Prefab => this;
	}

	[Serializable]
	public class PrefabAsset
	{
		[SerializeField] private string _guid;
		[SerializeField] private string _path;
		[SerializeField] private string[] _references;
		/// <summary>
		/// Null until assigned; Prefab.AssetGuid invokes both.
		/// </summary>
		public static Func<GameObject, string> GetAssetPath;
		public static Func<string, string> AssetPathToGUID;
	}
}
