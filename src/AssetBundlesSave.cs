using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;

/*
 * Save objects for all Asset Bundles in the game
 * Stores crc, version of the bundle and name of the underlying scene
 */
[Serializable]
public class AssetBundlesSave : Save
{
    /// <summary>
    /// Serialized by Unity through the private field; the property hands out the same list, so
    /// callers edit the save directly.
    /// </summary>
    [SerializeField]
    private List<AssetBundlesSaveObject> assetBundlesSaveObjects = new List<AssetBundlesSaveObject>();

    public AssetBundlesSave()
        : base()
    {
    }

    public List<AssetBundlesSaveObject> AssetBundlesSaveObjects
    {
        get{ return assetBundlesSaveObjects;}
    }
}

/// <summary>
/// One bundle's version and crc, checked against the server to decide whether to download it again.
/// </summary>
[Serializable]
public class AssetBundlesSaveObject
{
    public uint version;
    public uint crc;
    public string sceneName;
    public string assetBundleName;

    public AssetBundlesSaveObject()
    {
    }

    /// <summary>
    /// The download address is built from the backend server, the running platform and the bundle
    /// name.
    /// </summary>
    public string AssetBundleURL
    {
        get
        {
            return BackendService.ServerAddress + "/api/rest/v1/AssetBundles/" + 
                Application.platform + "/"+ assetBundleName;
        }
    }
}
