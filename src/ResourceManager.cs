/*
 * Caches textures by name in a static dictionary, loading each one from the Resources 'Texture'
 * folder on first request. A user photo is kept under the fixed key 'PhotoPath'. GetPhoto runs as
 * a coroutine: it reads an image file, remembers its path in PlayerPrefs, and stores or removes
 * the cached photo. GetTexture returns that photo but never loads the key from Resources. Unload
 * releases a cached texture and forgets it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class ResourceManager
{
    static Dictionary<string, Texture2D> dictResource;

    static ResourceManager()
    {
        dictResource = new Dictionary<string, Texture2D>();
    }

    /// <summary>
    /// Example: 'Bg' is looked up in the cache, then loaded from 'Texture/Bg' and cached; a name
    /// Resources cannot find is cached as null as well.
    /// </summary>
    public static Texture2D GetTexture(string resourceName)
    {
        Texture2D tex;
        if (dictResource.TryGetValue(resourceName, out tex))
        {
            return tex;
        }
        else
        {
            // Until GetPhoto succeeds, the photo key returns null instead of being looked up in
            // Resources.
            if (resourceName == "PhotoPath")
                return null;

            tex = LoadTexture(resourceName);

            return tex;
        }
    }

    public static IEnumerator GetPhoto(string filePath)
    {
        WWW www = new WWW("file://" + filePath);
        yield return www;

        if (www.error == null)
        {
            PlayerPrefs.SetString("PhotoPath", filePath);
            
            Texture2D tex = www.texture;
            if (dictResource.ContainsKey("PhotoPath"))
                dictResource["PhotoPath"] = tex;
            else
                dictResource.Add("PhotoPath", tex);
        }
        else
        {
            // A failed read drops any older photo, so GetTexture then returns null for it.
            if (dictResource.ContainsKey("PhotoPath"))
                dictResource.Remove("PhotoPath");

            Debug.Log("getting photo is failed : " + www.error);
        }
        www.Dispose();
    }

    static Texture2D LoadTexture(string resourceName)
    {
        var path = "Texture/" + resourceName;
        if (dictResource.ContainsKey(resourceName))
        {
            return null;
        }

        Texture2D tex = Resources.Load(path) as Texture2D;
        dictResource.Add(resourceName, tex);
        return tex;
    }

    public static void Unload(string resourceName)
    {
        Texture2D tex;
        if (dictResource.TryGetValue(resourceName, out tex))
        {
            Resources.UnloadAsset(tex);
            dictResource.Remove(resourceName);
        }
    }
}
