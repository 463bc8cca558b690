using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen cover in "MainMenu": fadeIn covers the screen and fadeOut reveals it, each over a
/// number of frames, whatever the time scale.
/// </summary>
public class Curtain : MonoBehaviour
{
    public enum State { Hidden, FadingIn, Visible, FadingOut }

    public static Curtain Instance;

    [SerializeField] Image image;

    public State state = State.Hidden;
    public int frameTimer;
    public int duration;

    void Awake()
    {
        Instance = this;
        instantHide();
    }

    public void fadeIn(int frames)
    {
        state = State.FadingIn;
        frameTimer = 0;
        duration = frames;
    }

    public void fadeOut(int frames)
    {
        state = State.FadingOut;
        frameTimer = 0;
        duration = frames;
    }

    public void instantHide()
    {
        state = State.Hidden;
        frameTimer = 0;
        duration = 0;
        setAlpha(0f);
    }

    void Update()
    {
        if (state != State.FadingIn && state != State.FadingOut) return;

        frameTimer++;
        float t = duration > 0 ? Mathf.Clamp01((float)frameTimer / duration) : 1f;
        setAlpha(state == State.FadingIn ? t : 1f - t);
        if (frameTimer >= duration)
            state = state == State.FadingIn ? State.Visible : State.Hidden;
    }

    void setAlpha(float alpha)
    {
        Color c = image.color;
        c.a = alpha;
        image.color = c;
        // Off when fully open, so nothing is drawn over the screen.
        image.enabled = alpha > 0f;
    }
}
