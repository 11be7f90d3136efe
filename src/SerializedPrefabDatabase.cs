/*
 * Keeps one PrefabAsset array on a scene component and relays Unity's serialization callbacks
 * through OnSerialize and OnDeserialize. Instance first looks for an existing component, then for
 * a GameObject named CacheName, and otherwise creates a hidden one. A handler that calls Serialize
 * in OnSerialize has its array written with the component, and Deserialize in OnDeserialize reads
 * it back.
 */
using System;
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
    public class SerializedPrefabDatabase : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Used both to create the holder object and to find it again by name.
        /// </summary>
        private const string CacheName = "SerializedPrefabDatabase.325c5b2a7434372429c2ca9d61dba58e";

        public static SerializedPrefabDatabase Instance {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SerializedPrefabDatabase>();

                    if (_instance == null)
                    {
                        var cacheObject = GameObject.Find(CacheName);

                        if (cacheObject != null)
                        {
                            _instance = cacheObject.GetComponent<SerializedPrefabDatabase>();
                        }
                    }

                    if (_instance == null)
                    {
                        var cacheObject = new GameObject(CacheName);
                        if (cacheObject != null)
                        {
                            // HideAndDontSave hides the holder, keeps it out of saved scenes and
                            // stops scene loads from unloading it.
                            cacheObject.hideFlags = HideFlags.HideAndDontSave;
                            _instance = cacheObject.AddComponent<SerializedPrefabDatabase>();
                            if (Config.DEBUG_INFO)
                                Console.Log("Created new cache");
                        }
                    }
                }
                return _instance;
            }
        }
        
        private static SerializedPrefabDatabase _instance;

        public Action OnSerialize;
        public Action OnDeserialize;
        
        /// <summary>
        /// Serialized, so the array stored in OnSerialize survives a domain reload.
        /// </summary>
        [SerializeField] private PrefabAsset[] _serializationData;

        public void Clear() {
            _serializationData = new PrefabAsset[0];
        }
        
        /// <summary>
        /// A null array is returned as an empty one; the stored field stays null.
        /// </summary>
        public void Deserialize(out PrefabAsset[] collection) {
            collection = _serializationData;
            if (collection == null) {
                collection = new PrefabAsset[0];
            }
        }
        
        public void Serialize(PrefabAsset[] collection) {
            _serializationData = collection;
        }
        
        public void OnBeforeSerialize()
        {
            OnSerialize?.Invoke();
        }

        public void OnAfterDeserialize()
        {
            OnDeserialize?.Invoke();
        }
    }

}
