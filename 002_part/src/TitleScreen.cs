/*
 * Switches the title screen between the logo and the main menu. ShowMenu and HideMenu swap which
 * one is active and record the state for isMenuShown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    // logo
    [SerializeField] GameObject logo;
    // menu with options
    [SerializeField] GameObject mainMenu;

    private bool menuShown;

    //singleton instance
    public static TitleScreen Instance;
    void Start()
    {
        menuShown = false;
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this duplicate component; its GameObject stays, and the
            // first instance remains Instance.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    void Update()
    {

    }

    public bool isMenuShown() { return menuShown; }
    public void ShowMenu()
    {
        menuShown = true;
        logo.SetActive(false);
        mainMenu.SetActive(true);
    }
    public void HideMenu()
    {
        menuShown = false;
        logo.SetActive(true);
        mainMenu.SetActive(false);
    }
}
