// Stands in for WPF's PresentationFramework (System.Windows.MessageBox), which Mono lacks, so that
// library code calling the message box runs in the tests: the message goes to standard error and
// OK is returned.
namespace System.Windows
{
    public enum MessageBoxButton { OK = 0 }
    public enum MessageBoxImage { Warning = 48 }
    public enum MessageBoxResult { OK = 1 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", icon, caption, text);
            return MessageBoxResult.OK;
        }
    }
}
