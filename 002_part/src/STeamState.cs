/*
 * Holds a team's score, scoreAdd and power as plain integers.
 */
using System;

[Serializable]
public struct STeamState {
    public int score;
    public int scoreAdd;
    public int power;
}
