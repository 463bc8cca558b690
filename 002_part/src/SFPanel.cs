using UnityEngine;

/// <summary>
/// The panel a menu page's items are laid out in (MenuPage.container); items parent their text to it.
/// </summary>
public class SFPanel : MonoBehaviour
{
}
