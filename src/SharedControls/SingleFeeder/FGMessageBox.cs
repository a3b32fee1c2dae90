using System;
using System.Windows;

namespace SingleFeeder
{
    /// <summary>
    /// A message box that comes to the foreground, also when called from a background thread.
    /// While the main window is visible, the box is owned by it and blocks it.
    /// </summary>
    public static class FGMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return (MessageBoxResult)dispatcher.Invoke(new Func<MessageBoxResult>(
                    () => Show(text, caption, button, image, defaultResult)));
            }
            var owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner.IsVisible)
                return MessageBox.Show(owner, text, caption ?? SharedTextResources.Satellite_ProgramName, button, image, defaultResult);
            return MessageBox.Show(text, caption ?? SharedTextResources.Satellite_ProgramName, button, image, defaultResult,
                MessageBoxOptions.DefaultDesktopOnly);
        }
    }
}
