/*
 * Mirrors live keyboard input on an on-screen arcade stick and four buttons by switching images on
 * and off. Start looks up the images by scene object name and replaces both arrays, so whatever
 * the inspector held is discarded. Update then reads the arrow keys and A/S/D/F each frame and
 * passes the results to setJoystick and setButton. Both of those index the arrays Start fills, so
 * Start has to run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToPlay : MonoBehaviour
{
    /*
     * Images used to map the current pressed elements of the arcade stick
     */
    public Image[] buttons; // released and pressed image for A,B,C,D
    public Image[] joystick; // one image per stick direction, 1 to 9

    public bool toggle;

    private bool a;
    private bool b;
    private bool c;
    private bool d;

    public enum Button
    {
        A = 0, B = 1, C = 2, D = 3
    }

    public enum Joystick
    {
        TOP_RIGHT =9, TOP = 8, TOP_LEFT = 7, RIGHT = 6, NEUTRAL = 5, LEFT = 4, BOTTOM_RIGHT =3, BOTTOM=2, BOTTOM_LEFT=1
    }

    void Start()
    {
        // Button k owns two adjacent slots: its released image at 2k and its pressed image at
        // 2k+1, which gives eight slots for four buttons.
        buttons = new Image[2 * System.Enum.GetNames(typeof(Button)).Length]; // we need both visual during transition
        joystick = new Image[System.Enum.GetNames(typeof(Joystick)).Length];
        for (int i = 0; i < joystick.Length; i++)
        {
            // Stick images are named 1 to 9 to match the Joystick values, so slot i holds
            // direction i+1; for example, slot 4 holds "Arcade Stick - 5", which is NEUTRAL.
            var childNumber = i + 1;
            var path = "Arcade Stick - " + childNumber;
            try
            {
                // GameObject.Find returns null when no object has that name, so the catch logs the
                // missing path and leaves the slot null.
                joystick[i] = GameObject.Find(path).GetComponent<Image>();
            }
            catch (System.NullReferenceException)
            {
                Debug.LogError("Could not find joystick image [" + path + "] for " + i + " -> " + ((Joystick)childNumber));
            }
        }

        string[] buttonsNames = { "A", "B", "C", "D" };
        int j = 0;
        foreach (var name in buttonsNames)
        {
            var buttonName = "Arcade Button " + name + " - Released";
            try
            {
                buttons[j] = GameObject.Find(buttonName).GetComponent<Image>();
            }
            catch (System.NullReferenceException)
            {
                Debug.LogError("Could not find element [" + buttonName + "] in the scene.");
            }

            var buttonPressedName = "Arcade Button " + name + " - Pressed";
            try
            {
                buttons[j + 1] = GameObject.Find(buttonPressedName).GetComponent<Image>();
            }
            catch (System.NullReferenceException)
            {
                Debug.LogError("Could not find element [" + buttonPressedName + "] in the scene.");
            }
            j += 2; // two images per button
        }
    }

    public void setButton(Button button, bool pressed)
    {
        // For example, C (2) drives slots 4 and 5, and exactly one of the two ends up active.
        var i = 2 * (int) button;
        buttons[i].gameObject.SetActive(!pressed);
        buttons[i+1].gameObject.SetActive(pressed);
    }

    public void setJoystick(Joystick direction)
    {
        // Hiding every direction first leaves exactly one image visible after the next line.
        for (int i = 0; i < joystick.Length; i++)
        {
            joystick[i].gameObject.SetActive(false);
        }
        // offset because Joystick enum starts at 1
        int offset = 1;
        // For example, TOP (8) activates slot 7.
        joystick[((int)direction) - offset].gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // first, joystick
        var up = Input.GetKey(KeyCode.UpArrow);
        var left = Input.GetKey(KeyCode.LeftArrow);
        var right = Input.GetKey(KeyCode.RightArrow);
        var down = Input.GetKey(KeyCode.DownArrow);
        // Later checks override earlier ones, so diagonals beat single directions and no keys held
        // leaves NEUTRAL. Opposite keys resolve to the later check: up plus down gives BOTTOM, and
        // left plus right gives RIGHT.
        Joystick direction = Joystick.NEUTRAL;
        if (up)
            direction = Joystick.TOP;
        if (left)
            direction = Joystick.LEFT;
        if (right)
            direction = Joystick.RIGHT;
        if (down)
            direction = Joystick.BOTTOM;
        if (up && left)
            direction = Joystick.TOP_LEFT;
        if (up && right)
            direction = Joystick.TOP_RIGHT;
        if (down && left)
            direction = Joystick.BOTTOM_LEFT;
        if (down && right)
            direction = Joystick.BOTTOM_RIGHT;
        setJoystick(direction);

        // The home-row keys A, S, D, F stand in for buttons A to D, in that order.
        a = Input.GetKey("a");
        b = Input.GetKey("s");
        c = Input.GetKey("d");
        d = Input.GetKey("f");

        setButton(Button.A, a);
        setButton(Button.B, b);
        setButton(Button.C, c);
        setButton(Button.D, d);
    }
}
