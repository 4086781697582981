using System.Windows.Forms;

namespace ZendeRia;

/// <summary>
/// The notification-area icon: the system's stock application icon, a tooltip, double-click and
/// "Open assistant" to show the window, "Exit" to quit.
/// </summary>
public sealed class TrayIconManager : IDisposable
{
    private readonly NotifyIcon _icon;

    public TrayIconManager(Action onShow, Action onExit)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Open assistant", null, (_, _) => onShow());
        menu.Items.Add("Exit", null, (_, _) => onExit());
        _icon = new NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "Zentemex AI Assistant",
            ContextMenuStrip = menu,
            Visible = true
        };
        _icon.DoubleClick += (_, _) => onShow();
    }

    public void UpdateTooltip(string text) => _icon.Text = text;

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.ContextMenuStrip?.Dispose();
        _icon.Dispose();
    }
}
