using UnityEngine.SceneManagement;

/// <summary>
/// The player editor over the match: Game.editorNeeded (debug "Toggle Player Editor") loads its
/// scene, PlayerEditor.quit() has it unloaded and the match players reload their skins.
/// </summary>
public partial class SKMain
{
    const string EDITOR_SCENE = "PlayerEditor";

    void updatePlayerEditor()
    {
        if (Game.editorNeeded)
        {
            Game.editorNeeded = false;
            PlayerEditor.finished = false;
            SceneManager.LoadSceneAsync(EDITOR_SCENE, LoadSceneMode.Additive);
        }
        else if (PlayerEditor.finished)
        {
            PlayerEditor.finished = false;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(MATCH_SCENE));
            SceneManager.UnloadSceneAsync(EDITOR_SCENE);
            Game.s_shouldReloadSkinning = true;
        }
    }
}
