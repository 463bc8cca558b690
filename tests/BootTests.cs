/*
 * Boots the game from its first scene and steps it frame by frame, recording each new loading
 * label and checking that the progress bar never moves back. Once the main menu scene is loaded,
 * it checks that the boot scene is gone and that the labels ran from the first text to the last in
 * order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    // Job 1: the loading screen's bar and label run up to "Termine", then "MainMenu" replaces the boot scene.
    [Fact]
    public void LoadingScreenRunsToTermineThenLoadsMainMenu()
    {
        GameRun.Start();
        var label = Object.FindAnyObjectByType<TextMeshProUGUI>();
        var bar = Object.FindAnyObjectByType<Slider>();
        var labels = new List<string>();
        float last = 0f;
        bool loaded = GameRun.StepUntil(() =>
        {
            if (label != null)
            {
                // A text is added only when it differs from the last one recorded, so labels holds
                // the texts in the order shown rather than one entry per frame.
                if (labels.Count == 0 || labels[labels.Count - 1] != label.text) labels.Add(label.text);
                Assert.True(bar.value >= last);
                last = bar.value;
            }
            return SceneManager.GetSceneByName("MainMenu").isLoaded;
        }, 300);

        Assert.True(loaded);
        Assert.False(SceneManager.GetSceneByName("Boot").isLoaded);
        Assert.Equal("Initialisation... 0%", labels[0]);
        Assert.Contains("Prechargement FX (4/4)... 70%", labels);
        Assert.Contains(labels, l => l.StartsWith("Chargement..."));
        Assert.Equal("Termine 100%", labels[labels.Count - 1]);
        Assert.Equal(1f, last);
    }
}
