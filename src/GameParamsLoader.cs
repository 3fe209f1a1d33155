/*
 * Finds the game to play and keeps it saved. With no saved game it builds a new one of the stored
 * game type and reports it through OnGameParamsLoaded. A readable save is reported the same way,
 * and an unreadable one goes to OnGameParamsError. The game type and the saved game use separate
 * PlayerPrefs keys, and each is written to disk as soon as it changes.
 */
using System;
using UnityEngine;
using Elroro.Data;

/// <summary>
/// Loads the saved game from PlayerPrefs, or starts a new one of the current game type.
/// </summary>
public static class GameParamsLoader
{
    const string SavedGameKey = "SavedGame";
    const string GameTypeKey = "GameType";

    public static Action<GameParams> OnGameParamsLoaded = delegate { };
    public static Action<string> OnGameParamsError = delegate { };

    public static void FetchGameParams(GameData data)
    {
        if (!PlayerPrefs.HasKey(SavedGameKey))
        {
            OnGameParamsLoaded(NewGame(data));
            return;
        }
        GameParams saved = null;
        try
        {
            saved = GameParams.FromJson(PlayerPrefs.GetString(SavedGameKey));
        }
        catch (Exception)
        {
        }
        // A parse exception and a null result both end in the same error, and the bad save stays
        // in PlayerPrefs until ClearSavedGame.
        if (saved == null)
        {
            OnGameParamsError("Saved game could not be read");
            return;
        }
        OnGameParamsLoaded(saved);
    }

    static GameParams NewGame(GameData data)
    {
        switch (CurrentGameType())
        {
            case GameType.Fast:
                return new FastGamesAGoodGame(data);
            case GameType.LegalSignoff:
                return new LegalSignoffGame(data);
            case GameType.TwoMinuteCycle:
                return new TwoMinuteGame(data);
            default:
                // A stored number outside the listed types also gives RealTimeGame.
                return new RealTimeGame(data);
        }
    }

    static GameType CurrentGameType()
    {
        return PlayerPrefs.HasKey(GameTypeKey) ? (GameType)PlayerPrefs.GetInt(GameTypeKey) : GameType.RealTime;
    }

    public static GameType SwitchToNextGameType()
    {
        // Steps to the next type and wraps: if GameType has four values, 3 becomes 0. It relies on
        // GameType's values running from 0 without gaps.
        var next = (GameType)(((int)CurrentGameType() + 1) % Enum.GetValues(typeof(GameType)).Length);
        // The choice is read only by NewGame, so a saved game keeps its own type until it is
        // cleared.
        PlayerPrefs.SetInt(GameTypeKey, (int)next);
        PlayerPrefs.Save();
        return next;
    }

    public static void SaveGameParams(GameParams game)
    {
        PlayerPrefs.SetString(SavedGameKey, GameParams.ToJson(game));
        PlayerPrefs.Save();
    }

    public static void ClearSavedGame()
    {
        PlayerPrefs.DeleteKey(SavedGameKey);
        PlayerPrefs.Save();
    }

    public static void ClearListeners()
    {
        OnGameParamsLoaded = delegate { };
        OnGameParamsError = delegate { };
    }
}
