/*
 * Enumerates music tracks and sound effects by name; both start with None, so their default value
 * of zero means no sound.
 */
using UnityEngine;

public enum BGM
{
    None,
    Ending,
    Ingame,
    Intro,
    IntroShort,
    Quentin,
    SelectScreen,
    Theme2,
    Theme3,
    Theme4,
    ThemeAlex,
    Tsubasa,
    Versus,
}
/// <summary>
/// Unity stores serialized enum fields as integers, so reordering or inserting entries changes
/// stored choices.
/// </summary>
public enum SFX
{
    None,
    Activation,
    AttackStart,
    Credit,
    Cross,
    CursorMove,
    CursorOptionChange,
    CursorPrevious,
    CursorValidate,
    DragonMorph,
    FuryActivation,
    GameStart,
    Goal,
    GoalBlock,
    GoalCatch,
    GoalImpactSound,
    Haoh,
    HitBar,
    HitBig,
    HitMid,
    KickOff,
    Pass,
    PlayerKilled,
    PlayerPunched,
    Shoot,
    SuperShoot,
    SuperShootPrepare,
    ThrowIn,
    VoicePlayerKilled,
    VoicePlayerPunched,
    Whiff1,
    Whiff2,
    Whiff3,
}
