/// <summary>
/// A 900-wide vertical window, centred with a bottom-middle pivot and scaled by screen height. It
/// stacks a 2-high top line, a title bar whose dismiss goes through the window manager's
/// DismissSingleWindow, and a CashflowContent panel. UpdateValues and PostDismiss pass straight to
/// that panel. The window reports itself dismissable and not immobile.
/// </summary>
public class CashflowWindow : Layout, IWindow
{
    private CashflowContent cashflow;

    public override void CreateUI()
    {
        base.CreateUI();

        Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.MiddleBottom);

        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Vertical().Width(900)
            .OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopCenter)
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.TitleBar)
                .Add<TitleBar>().Text(SS.Get("cashflow"))
                .OnDismiss(Dismiss)
                .Height(73)
                .Finish()
            .CloseStyle()
            .Add(out cashflow)
            .Finish();
    }


    public override void Style()
    {
        base.Style();
    }

    public override void Dismiss()
    {
        Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable { get { return true; } }
    public bool immobile { get { return false; } }

    public void PostDismiss()
    {
        cashflow.PostDismiss();
    }

    public void UpdateValues()
    {
        cashflow.UpdateValues();
    }

    public void OnOpen()
    {
    }
}
