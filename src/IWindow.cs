using UnityEngine;

/// <summary>
/// A game window the WindowManager opens, refreshes, moves and dismisses. Immobile windows keep
/// their own place; windows that are not dismissable stay open when all windows are closed.
/// </summary>
public interface IWindow
{
    GameObject gameObject { get; }
    bool dismissable { get; }
    bool immobile { get; }
    void UpdateValues();
    void PostDismiss();
    void OnOpen();
}
