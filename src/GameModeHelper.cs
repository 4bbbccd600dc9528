/*
 * Maps the current game mode, read from the GameState singleton on every call, to a display key, a
 * telemetry string and an integer index.
 */
using System;
using Belviro.Core;
using HSecrets;

public static class GameModeHelper
{
    private static GameState GetGameState()
    {
        return SingletonManager.Get<GameState>();
    }
    public static HOSMediator.GameMode GetCurrentGameMode()
    {
        return GetGameState().GameMode;
    }

    public static String GetGameModeName()
    {
        // Each of the four listed modes has its own fixed key, and any other enum value falls
        // through to "UNKNOWN GAME MODE".
        switch(GetCurrentGameMode())
        {
            case HOSMediator.GameMode.Combo:
                return "HOS_ComboMode";
            case HOSMediator.GameMode.ChainReaction:
                return "HOS_ChainReactionMode";
            case HOSMediator.GameMode.Selection:
                return "HOS_SelectionMode";
            case HOSMediator.GameMode.Cascade:
                return "HOS_CascadeMode";
        }

        return "UNKNOWN GAME MODE";
    }

    public static String GetCurrentGameModeStringForTelemetry()
    {
        // Uses the enum member name, so the result differs from the keys in GetGameModeName.
        return GetCurrentGameMode().ToString();
    }

    public static int GetCurrentGameModeIndex()
    {
        // Gives the enum's underlying integer value.
        return (int)GetCurrentGameMode();
    }

}
