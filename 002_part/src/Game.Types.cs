using UnityEngine;

// Partial class holding the Game enum and flag declarations.
public partial class Game : MonoBehaviour
{
    // --- Dip Switches (control what Tick() processes) ---
    [System.Flags]
    public enum DipSwitch
    {
        None            = 0,

        // Gameplay pipeline stages
        Players         = 1 << 0,   // Team.Update, SoccerPlayer.Tick
        Physics         = 1 << 1,   // TrajectoryPredictor, ball element/power, Haoh.TickAll
        Collisions      = 1 << 2,   // BallCollisionSystem
        Boundaries      = 1 << 3,   // DeadBall.Detect
        Camera          = 1 << 4,   // SoccerCamera.Update, Team.hideCursors
        HUD             = 1 << 5,   // Game.updateHUD

        // Other gates
        CheckPause      = 1 << 6,   // Pause-button polling in Tick()
        Controls        = 1 << 7,   // SoccerPlayer.s_controlsActive

        /// <summary>
        /// With this off, Tick does nothing unless it is forced.
        /// </summary>
        MasterTick      = 1 << 8,   // the Tick() body itself
        Cursors         = 1 << 9,   // Team.LateUpdate (3D cursor indicators)

        // Render dip switches — control HUD canvas and player visibility
        RenderHUD       = 1 << 10,  // HUD canvas visible
        RenderPlayers   = 1 << 11,  // player models visible

        // Preset masks
        Renders         = Cursors | RenderHUD | RenderPlayers,
        Gameplay        = Players | Physics | Collisions | Boundaries | Camera | HUD
                          | CheckPause | Controls | MasterTick | Cursors | RenderHUD | RenderPlayers,
        DeadBall        = Gameplay,
        Cinematic       = Camera | HUD | MasterTick | Cursors | RenderHUD | RenderPlayers,
    }

    // --- Game State ---
    public enum GameState{
        Unset = -99,
        LOADING = -1,
        INIT = 1,
        /// <summary>
        /// READY's value is out of numeric order. The values only serve as identities.
        /// </summary>
        READY = 12,
        KICKOFF = 2,
        INGAME = 3,
        THROW_IN = 4,
        GOAL_KICK = 5,
        CORNER_KICK = 6,
        GOAL = 7,
        FINAL_WHISTLE = 8,
        RESULTS = 9,
        END_GAME = 10,
        GOAL_CLEARANCE = 11,
        PRACTICE_SHOOT = 100,
        OUT_OF_BOUNDS = 102,    // Ball out-of-bounds phase
        PAUSE = 103,            // Pause menu state
        SUPER_FURY = 104,
        TEST_PALETTE = 888,     // Dev-only palette display loop
    }

    public enum SwitchListDisplay
    {
        Off,
        Team1,
        Team2,
        Both,
    }
}
