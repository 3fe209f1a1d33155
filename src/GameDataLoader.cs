/*
 * Reads the game data file only until one read succeeds and caches the result; later fetches hand
 * the cache straight to OnGameDataFetched.
 */
using System;
using System.IO;
using UnityEngine;
using Elroro.Data;

/// <summary>
/// Reads gamedata.json from StreamingAssets once, keeps it, and hands it to the listeners.
/// </summary>
public static class GameDataLoader
{
    public static Action<GameData> OnGameDataFetched = delegate { };
    public static Action OnGameDataError = delegate { };

    private static GameData cache;

    public static void FetchGameData()
    {
        if (cache == null)
        {
            try
            {
                cache = GameData.CreateFromJson(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "gamedata.json")));
            }
            catch (Exception e)
            {
                // A failed read logs the error, calls OnGameDataError and leaves the cache empty,
                // so the next fetch tries the file again.
                Debug.LogError(e.Message);
                OnGameDataError();
                return;
            }
        }
        OnGameDataFetched(cache);
    }

    public static void RemoveCache()
    {
        cache = null;
    }

    public static void ClearListeners()
    {
        // The listeners are reset to empty delegates rather than null, so raising them never needs
        // a null check.
        OnGameDataFetched = delegate { };
        OnGameDataError = delegate { };
    }
}
