/*
 * Reads and writes tutorial progress stored in SaveGame: the main map tutorial plus separate
 * selection-mode and cascade-mode tutorials. Each setter stores the new state, then posts
 * telemetry with the enum's member name. The two main-tutorial overloads differ only in whether
 * map or HOS telemetry, with its mediator, is sent. Each mode tutorial counts as in progress only
 * after the main tutorial is Finished, while its own state is not Finished and the current game
 * mode matches it.
 */
using System;
using Belviro;
using Belviro.Core;
using HSecrets;

public static class TutorialHelper
{
    private static SaveGame GetSaveGame()
    {
        return SingletonManager.Get<SaveGameBehaviour>().Data;
    }

    #region Map tutorial
    /// <summary>
    /// Without a mediator the state goes to map telemetry. Both overloads also write it to the log.
    /// </summary>
    public static void SetTutorialState(SaveGame.TutorialState tutorialState)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.SetTutorialState(tutorialState);
        
        String telemetryOutput = tutorialState.ToString();
        HSecretsTelemetry.PostMapTutorialTelemetry(telemetryOutput);
        Logging.Log("Tutorial Telemetry: " + telemetryOutput);
    }

    public static void SetTutorialState(HOSMediator mediator, SaveGame.TutorialState tutorialState)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.SetTutorialState(tutorialState);
        
        String telemetryOutput = tutorialState.ToString();
        HSecretsTelemetry.PostHOSTutorialTelemetry(mediator, telemetryOutput);
        Logging.Log("Tutorial Telemetry: " + telemetryOutput);
    }

    public static SaveGame.TutorialState GetTutorialState()
    {
        return GetSaveGame().CurrentTutorialState;
    }

    public static bool IsTutorialFinished()
    {
        return GetTutorialState() == SaveGame.TutorialState.Finished;
    }
    #endregion

    #region Selection Mode tutorial
    public static SaveGame.SelectionModeTutorialState GetSelectionModeTutorialState()
    {
        return GetSaveGame().CurrentSelectionModeTutorialState;
    }
    #endregion

    #region In tutorial
    /// <summary>
    /// All three checks must pass. For example, with the main tutorial finished and the selection
    /// tutorial unfinished, a Cascade game mode still returns false.
    /// </summary>
    public static bool IsInSelectionModeTutorial()
    {
        if(!IsTutorialFinished())
        {
            return false;
        }

        SaveGame saveGame = GetSaveGame();
        if(saveGame.CurrentSelectionModeTutorialState == SaveGame.SelectionModeTutorialState.Finished)
        {
            return false;
        }

        if(GameModeHelper.GetCurrentGameMode() != HOSMediator.GameMode.Selection)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike the main tutorial setters, this one posts telemetry but writes no log line.
    /// </summary>
    public static void SetSelectionModeTutorialState(HOSMediator mediator, SaveGame.SelectionModeTutorialState tutorialState)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.SetSelectionModeTutorialState(tutorialState);

        HSecretsTelemetry.PostHOSSelectionModeTutorialTelemetry(mediator, tutorialState.ToString());
    }
    #endregion

    #region Cascade Mode tutorial
    public static SaveGame.CascadeModeTutorialState GetCascadeModeTutorialState()
    {
        return GetSaveGame().CurrentCascadeModeTutorialState;
    }
    #endregion

    #region In tutorial
    /// <summary>
    /// Follows the same three-step test as the selection mode check, using the cascade state and
    /// mode.
    /// </summary>
    public static bool IsInCascadeModeTutorial()
    {
        if(!IsTutorialFinished())
        {
            return false;
        }

        SaveGame saveGame = GetSaveGame();
        if(saveGame.CurrentCascadeModeTutorialState == SaveGame.CascadeModeTutorialState.Finished)
        {
            return false;
        }

        if(GameModeHelper.GetCurrentGameMode() != HOSMediator.GameMode.Cascade)
        {
            return false;
        }

        return true;
    }

    public static void SetCascadeModeTutorialState(HOSMediator mediator, SaveGame.CascadeModeTutorialState tutorialState)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.SetCascadeModeTutorialState(tutorialState);

        HSecretsTelemetry.PostHOSCascadeModeTutorialTelemetry(mediator, tutorialState.ToString());
    }
    #endregion
}
