using System.Collections.Generic;
using UnityEngine;

// GK dive instrumentation. Every dive is noted to GKShotLog; when enabled,
// dives are also recorded in the dives list.
public static class GKDiveLab
{
    public static bool enabled = false;

    public struct DiveRecord
    {
        public Vector3 threatPos;
        public float threatTime;
        public string anim;
        public Vector3 gkPos;
        public int gkTeamId;
    }

    /// <summary>
    /// This grows without bound while enabled, until Reset clears it.
    /// </summary>
    public static readonly List<DiveRecord> dives = new List<DiveRecord>();

    public static void RecordDive(Vector3 threatPos, float threatTime, string anim, Vector3 gkPos, int teamId)
    {
        // Always noted, whether or not recording is enabled
        GKShotLog.NoteDive(teamId, anim, gkPos);

        if (!enabled) return;
        dives.Add(new DiveRecord
        {
            threatPos = threatPos,
            threatTime = threatTime,
            anim = anim,
            gkPos = gkPos,
            gkTeamId = teamId,
        });
    }

    public static void Reset()
    {
        dives.Clear();
    }
}
