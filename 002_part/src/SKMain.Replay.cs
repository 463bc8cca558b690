using UnityEngine;

/// <summary>
/// SKMain's replay loading: the match a replay file records starts with its setup, and
/// GameRecorder's viewer plays it (s_replayPending).
/// </summary>
public partial class SKMain
{
    /// <summary>Loads a .sfr replay and starts its match; false when the file does not load.</summary>
    public bool playReplayFile(string path)
    {
        GameRecorder.LoadedReplay replay = GameRecorder.LoadReplayFile(path);
        if (replay == null) return false;
        SelectScreen.currentPos1 = replay.team1Index;
        SelectScreen.currentPos2 = replay.team2Index;
        m_gameType = replay.gameType;
        s_matchMode = replay.matchMode;
        s_cupActive = replay.cupActive;
        s_stadiumName = replay.stadiumName;
        s_straightToGame = replay.straightToGame;
        s_replayPending = true;
        // From a match, the match scene loads again for the replay's own.
        if (m_state == State.Ingame)
            StartCoroutine(swapScene(MATCH_SCENE, MATCH_SCENE));
        else
            requestedState = State.Ingame;
        return true;
    }
}
