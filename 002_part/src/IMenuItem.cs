/// <summary>
/// Menu entry contract for focus and blur, previous and next steps, clicks and attaching an
/// SFPanel.
/// </summary>
public interface IMenuItem {
    void focus();
    void blur();
    void previous();
    void next();
    void clicked();

    void setPanel(SFPanel p);
}
