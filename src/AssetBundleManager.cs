/*
 * Keeps one loaded AssetBundle per bundle name in a static dictionary. A coroutine fills it,
 * reading a copy saved earlier in persistent storage when one exists, and otherwise downloading
 * the bundle over the network and saving its bytes there. Callers run downloadAssetBundle to
 * completion and then read the result with getAssetBundle. Unload releases a bundle and drops its
 * entry, so the next download call loads it again. Download attempts, successes and an average
 * download time build up in static fields until ReportSampleData logs them and resets them.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.IO;
using System.Security.Cryptography;
public static class AssetBundleManager
{
    /// <summary>
    /// Pairs a loaded bundle with the name it was requested under; assetBundle stays null until a
    /// load succeeds and is set back to null by Unload.
    /// </summary>
    class AssetBundleRef {
        public AssetBundle assetBundle = null;
        public string packageName;

        public AssetBundleRef(string strPackageName) {
            packageName = strPackageName;
        }
    };

	/// <summary>
	/// Keyed by the bundle name exactly as passed to downloadAssetBundle, without the platform
	/// suffix or file extension.
	/// </summary>
	static Dictionary<string, AssetBundleRef> dictAssetBundleRefs;    

    static AssetBundleManager() 
    {
		dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
    }
    
    /// <summary>
    /// Returns null both for names never loaded and for names whose load failed, since a failed
    /// load stores no entry.
    /// </summary>
    public static AssetBundle getAssetBundle(string packageName) {
        
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(packageName, out abRef))
            return abRef.assetBundle;
        
        return null;
    }
    
    // Downloads the package and caches it, or loads it from the local cache.
    static int sampleTry = 0;
    static int sampleSuccess = 0;
    static float sampleAvgSec = 0;
    /// <summary>
    /// Must run as a coroutine and yields until the bundle is stored or the attempt ends. It
    /// returns no result, so callers check getAssetBundle afterwards. A name already in the
    /// dictionary only waits one frame.
    /// </summary>
    public static IEnumerator downloadAssetBundle(string bundleName)
    { 
        var keyName = bundleName;
        if (dictAssetBundleRefs.ContainsKey(keyName))
        { 
            yield return null;
        }
        else
        {
            var platform = string.Empty;

            // alway mobile
            platform = "_android";
            
            // Example: bundle 'pack3' becomes 'pack3_android.unity3d', which is used both as the
            // saved file name and as the end of the download address.
            var path = bundleName + platform + ".unity3d";
            var docPath = Application.persistentDataPath + "/" + path;
            
            FileInfo fInfo = new FileInfo(docPath);
            if (fInfo.Exists == false)
            {
                // for sample >>>
                sampleTry++;
                float stamp = Time.realtimeSinceStartup;
                WWW www = new WWW("https://pub.assets.example/jigsawpuzzleparty/" + path);

                yield return www;

                if (www.isDone)
                {
                    if (www.error != null) {
                        Debug.LogError("AssetBundleManager error on " + path + " : " + www.error);
                        www.Dispose();
                    }
                    else
                    {
                        // for sample >>>
                        sampleSuccess++;
                        float diffSec = Time.realtimeSinceStartup - stamp;
                        // Running mean kept without storing past samples: an old mean of 2.0 over
                        // 3 successes plus a new 4.0 s sample gives (2.0*3+4.0)/4 = 2.5.
                        sampleAvgSec = (sampleAvgSec*(sampleSuccess-1)+diffSec)/sampleSuccess;
						Debug.Log("AssetBundleManager : " + sampleSuccess + "/" + sampleTry + " avg:" + sampleAvgSec);

                        AssetBundleRef abRef = new AssetBundleRef(bundleName);
                        abRef.assetBundle = www.assetBundle;
                        // Dictionary.Add throws on a duplicate key, so the same name must not be
                        // loaded by two coroutines at the same time.
                        dictAssetBundleRefs.Add(keyName, abRef);
                        
                        // Save
                        FileStream fs = new FileStream(docPath, FileMode.Create);
                        fs.Seek(0, SeekOrigin.Begin);
                        fs.Write(www.bytes, 0, www.bytes.Length);
                        fs.Close();
                        www.Dispose();       
                    }
                }
            }
            else
            {
                // load from document
                using (WWW www = new WWW("file://" + docPath))
                {
                    yield return www;
                    if (www.error == null) 
                    {
                        AssetBundleRef abRef = new AssetBundleRef(bundleName);
                        abRef.assetBundle = www.assetBundle;
                        dictAssetBundleRefs.Add(keyName, abRef);
                        www.Dispose();
                    }   
                }
            }
        }
    }

    // Unloads assetbundles and game objects.
    public static void Unload(string packageName, bool allObjects) {
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(packageName, out abRef)) {
            // With allObjects false, assets already taken from the bundle stay alive; with true
            // they are destroyed too.
            abRef.assetBundle.Unload(allObjects);
            abRef.assetBundle = null;
            dictAssetBundleRefs.Remove(packageName);
        }
    }

    /// <summary>
    /// Logs and sends the counters only when at least one download was attempted, then zeroes them
    /// in every case so the next report covers a fresh period.
    /// </summary>
    public static void ReportSampleData()
    {
        if(sampleTry>0)
        {
			Debug.Log("AssetBundleManager.ReportSampleData : " + sampleSuccess + "/" + sampleTry + " avg:" + sampleAvgSec);
			DWATTHelper.logEvent("ABundle.Statics", sampleSuccess.ToString(), sampleTry.ToString(), sampleAvgSec.ToString());
		}
        sampleTry = 0;
        sampleSuccess = 0;
        sampleAvgSec = 0;
    }
}
