/*
 * Small window whose button click raises OpenRequested so a listener can open the assistant.
 */
using System.Windows;

namespace ZendeRia;

public partial class RobotPeekWindow : Window
{
    public event Action? OpenRequested;

    public RobotPeekWindow()
    {
        InitializeComponent();
    }

    private void OpenAssistant_Click(object sender, RoutedEventArgs e) => OpenRequested?.Invoke();
}
