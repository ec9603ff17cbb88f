/*
 * Decides whether an audio trigger may fire by combining two gates: whether a key is currently
 * following the player, and how the saved game-progress state compares with the configured
 * savepoint. The key gate is checked first, and the savepoint gate only runs if the key gate
 * passed. Choosing Always on a gate skips that check.
 */
using System;

[Serializable]
public class AudioTriggerConfig
{
    public enum KeyCondition
    {
        Always,
        OnlyWithoutKey,
        OnlyWithKey
    }

    public enum SavepointCondition
    {
        Always,
        OnlyBeforeSavepoint,
        OnlyAfterOrOnSavepoint
    }

    public KeyCondition             keyCondition;
    public SavepointCondition       savepointCondition;
    public LoadGameStateSystem.GameStates savepoint = LoadGameStateSystem.GameStates.intro;

    internal bool ShouldTrigger(UniverseBehaviour owner)
    {
        bool result = true;

        if (keyCondition == KeyCondition.OnlyWithoutKey && Globals.player.GetKeyFollowingPlayer() != null)
        {
            result = false;
        }
        else if (keyCondition == KeyCondition.OnlyWithKey && Globals.player.GetKeyFollowingPlayer() == null)
        {
            result = false;
        }

        if (result && savepointCondition != SavepointCondition.Always)
        {
            // States are compared by their integer enum values, so the member order of GameStates
            // defines "before" and "after". Example: with current 3 and target 5,
            // OnlyBeforeSavepoint passes because 3 < 5, while OnlyAfterOrOnSavepoint fails.
            int currentState = (int)Welbelor.Save.SaveSystem.Instance.GameProgressSave.savedData.gameState;
            int targetState  = (int)savepoint;

            if (savepointCondition == SavepointCondition.OnlyBeforeSavepoint)
            {
                if (currentState >= targetState)
                    result = false;
            }
            else if (savepointCondition == SavepointCondition.OnlyAfterOrOnSavepoint)
            {
                if (currentState < targetState)
                    result = false;
            }
        }

        return result;
    }
}
