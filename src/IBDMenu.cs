using UnityEngine;

/// <summary>
/// A menu that MenuManager shows or hides. A menu with no class of its own takes its value from the scene.
/// </summary>
public class IBDMenu : MonoBehaviour
{
    public MenuManager.Menu menuType;

    public virtual MenuManager.Menu MenuType { get { return menuType; } }

    public virtual void Init()
    {
    }

    public void SetActive(bool active)
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.enabled = active;
        }
    }
}
