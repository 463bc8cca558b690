/*
 * Runs a fixed series of scripted shots at the goals and counts how many produce the expected
 * boundary event. Start builds the cases, moves every player except team1's first one off the
 * pitch in WAITING, and fires the first shot. FireNext places the shooter and ball, gives the ball
 * to the shooter and starts its recommended action, then advances currentTest. OnEventDetected
 * grades the case at currentTest − 1 against the event it is given and fires the next, so cases
 * run one after another. Finish logs the totals and every failure once all cases are graded.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Test: fires the ball at goals from several angles and distances,
/// checks that DeadBall detects the goal (or OOB) correctly.
/// </summary>
public static class GoalDetectionTest
{
    // ── Test configuration ─────────────────────────────────
    // Each test case: ball position, lookAt target, expected result
    private struct TestCase
    {
        public string name;
        public Vector3 position;      // ball starting position
        public Vector3 lookAt;        // where to aim (the goal)
        public DeadBall.BoundaryEvent expected;
    }

    // ── State ──────────────────────────────────────────────
    private static List<TestCase> tests;
    /// <summary>
    /// Counts cases already fired, so the case waiting for its result is always at currentTest − 1.
    /// </summary>
    private static int currentTest;
    private static int pass;
    private static int fail;
    private static List<string> failures;
    private static bool running;
    private static SoccerPlayer shooter;

    // ── Public API ─────────────────────────────────────────
    public static void Start()
    {
        Game game = Game.Instance;
        tests = GenerateTestCases();
        currentTest = 0;
        pass = 0;
        fail = 0;
        failures = new List<string>();
        running = true;

        // The first player of team1 takes every shot.
        shooter = game.team1.players[0];

        // Hide all other players so nothing interferes
        foreach (SoccerPlayer p in Team.allPlayers)
        {
            if (p != shooter)
            {
                // Other players are parked 50 units behind the origin on z and left waiting, so
                // none of them can reach the ball.
                p.transform.position = new Vector3(0f, 0f, -50f);
                p.initState(SoccerPlayer.PlayerState.WAITING);
            }
        }

        FireNext();
    }

    public static void OnEventDetected(DeadBall.BoundaryEvent detected)
    {
        // Ignores events before the first shot and after Finish has cleared running.
        if (!running || currentTest <= 0) return;
        TestCase tc = tests[currentTest - 1];
        if (detected == tc.expected)
        {
            pass++;
        }
        else
        {
            fail++;
            failures.Add($"  FAIL [{currentTest}/{tests.Count}]: {tc.name} — expected {tc.expected}, got {detected}");
        }
        FireNext();
    }

    private static void FireNext()
    {
        // Reached after the last case has been graded, because OnEventDetected calls FireNext once
        // per result.
        if (currentTest >= tests.Count)
        {
            Finish();
            return;
        }

        TestCase tc = tests[currentTest];
        Game game = Game.Instance;

        // Move player to test position and face the lookAt target
        shooter.transform.position = tc.position;
        // The shooter faces the target, so the recommended kick heads toward it.
        shooter.transform.LookAt(tc.lookAt);

        // Set ball position
        game.setBallPosition(tc.position);
        // The last ball position is set to the start point too, so a stale value from earlier play
        // does not carry into this shot.
        game.m_lastBallPosition = tc.position;

        // Set ball owner and put player in kick state
        game.setBallOwner(shooter, true);
        // The player is set to MOVE before asking for an action, since the recommended action is
        // chosen from its current state.
        shooter.initState(SoccerPlayer.PlayerState.MOVE);

        // Find and execute generic action
        SoccerAction action = shooter.getRecommendedAction(PlayerController.Mask.C);
        // With no action only a warning is logged; currentTest still advances, so this case is
        // graded by whatever event is reported next.
        if (action != null)
        {
            shooter.m_genericAction = action;
            shooter.initState(SoccerPlayer.PlayerState.GENERIC_ACTION);
        }
        else
        {
            Debug.LogWarning($"No action found for test: {tc.name}");
        }

        // Incremented after firing, which lets OnEventDetected find this case at index currentTest
        // − 1.
        currentTest++;
    }

    private static void Finish()
    {
        running = false;
        Debug.Log($"=== GOAL DETECTION TEST ===");
        Debug.Log($"Results: {pass} PASS, {fail} FAIL out of {tests.Count}");
        foreach (string f in failures)
            Debug.LogWarning(f);
        if (fail == 0)
            Debug.Log("ALL TESTS PASSED");
    }

    public static bool IsRunning()
    {
        // Also requires a shooter, which Start sets before firing the first case.
        return running && shooter != null;
    }

    // ── Test case generation ───────────────────────────────
    private static List<TestCase> GenerateTestCases()
    {
        var cases = new List<TestCase>();
        // Goals sit on the x axis at ±halfX, 1 unit high. For example "Center 10m" starts at halfX
        // − 10 on the centre line, 10 units in front of goal1.
        float halfX = Game.PITCH_SIZE.x / 2f;
        Vector3 goal1 = new Vector3(halfX, 1f, 0f);
        Vector3 goal2 = new Vector3(-halfX, 1f, 0f);

        // Center of pitch, various distances
        cases.Add(new TestCase
        {
            name = "Center 10m",
            position = new Vector3(halfX - 10f, 0f, 0f),
            lookAt = goal1,
            expected = DeadBall.BoundaryEvent.Goal
        });
        cases.Add(new TestCase
        {
            name = "Center 20m",
            position = new Vector3(halfX - 20f, 0f, 0f),
            lookAt = goal1,
            expected = DeadBall.BoundaryEvent.Goal
        });
        // Angled from center
        cases.Add(new TestCase
        {
            name = "Angled left 15m",
            position = new Vector3(halfX - 15f, 0f, -8f),
            lookAt = goal1,
            expected = DeadBall.BoundaryEvent.Goal
        });
        cases.Add(new TestCase
        {
            name = "Angled right 15m",
            position = new Vector3(halfX - 15f, 0f, 8f),
            lookAt = goal1,
            expected = DeadBall.BoundaryEvent.Goal
        });
        // The only case aimed at goal2; it starts 15 units in front of that goal's line, and like
        // all the others it expects a Goal.
        cases.Add(new TestCase
        {
            name = "Center→goal1 15m",
            position = new Vector3(-halfX + 15f, 0f, 0f),
            lookAt = goal2,
            expected = DeadBall.BoundaryEvent.Goal
        });

        Debug.Log($"Generated {cases.Count} test cases");
        return cases;
    }
}
