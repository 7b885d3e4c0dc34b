// Stand-in for Unity's Addressables: a catalog of assets by address that the host fills with
// Addressables.Register. Loads complete at once; their handles are IEnumerators a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { string PrimaryKey { get; } }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AsyncOperationHandle(bool ok, TObject result)
        {
            Status = ok ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Result = result;
        }
        public AsyncOperationStatus Status { get; }
        public TObject Result { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return false; } // done when made
        public void Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        class Location : IResourceLocation { public string PrimaryKey { get; set; } }

        static readonly Dictionary<string, object> catalog = new Dictionary<string, object>();

        // Host call: makes an asset loadable under an address.
        public static void Register(string address, object asset) { catalog[address] = asset; }

        // An unknown key succeeds with an empty list, as Addressables does. The project passes no type.
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type)
        {
            var list = new List<IResourceLocation>();
            if (key is string k && catalog.ContainsKey(k)) list.Add(new Location { PrimaryKey = k });
            return new AsyncOperationHandle<IList<IResourceLocation>>(true, list);
        }

        // Loads hold nothing here, so there is nothing to free.
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location)
        {
            bool ok = catalog.TryGetValue(location.PrimaryKey, out object a) && a is TObject;
            return new AsyncOperationHandle<TObject>(ok, ok ? (TObject)a : default(TObject));
        }
    }
}
