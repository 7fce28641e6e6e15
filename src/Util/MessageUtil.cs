/*
 * Shows the program's fixed messages in WPF message boxes, looked up by MessageId in a table that
 * pairs each text with its buttons. The caption defaults to the executing assembly's name. A
 * message with only an OK button gets the warning icon, and every other message gets the question
 * icon. ShowMessageBox runs the same call through the application dispatcher and returns the
 * user's choice as a task.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace WelmeTor.Util
{
    /// <summary>
    /// メッセージボックス表示
    /// </summary>
    internal static class MessageUtil
    {
        /// <summary>
        /// Read once, when the class is first used, from the assembly that contains this class.
        /// </summary>
        private static readonly string s_caption = Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Each id's text and buttons, as its callers use it.
        /// </summary>
        private static readonly Dictionary<MessageId, KeyValuePair<string, MessageBoxButton>> s_messages = new Dictionary<MessageId, KeyValuePair<string, MessageBoxButton>>
        {
            { MessageId.MSG03010001, new KeyValuePair<string, MessageBoxButton>("Do you want to keep the projectors' passwords in the exported file?", MessageBoxButton.YesNo) },
            { MessageId.MSG03010004, new KeyValuePair<string, MessageBoxButton>("Do you want to delete the operation log?", MessageBoxButton.YesNo) },
            { MessageId.MSG03010007, new KeyValuePair<string, MessageBoxButton>("Do you want to clear the log?", MessageBoxButton.YesNo) },
            { MessageId.MSG03010008, new KeyValuePair<string, MessageBoxButton>("The config file could not be imported.", MessageBoxButton.OK) },
            { MessageId.MSG03010010, new KeyValuePair<string, MessageBoxButton>("The settings file cannot be accessed. The program closes.", MessageBoxButton.OK) },
            { MessageId.MSG03010011, new KeyValuePair<string, MessageBoxButton>("The log file cannot be accessed. The program closes.", MessageBoxButton.OK) },
            { MessageId.MSG03010012, new KeyValuePair<string, MessageBoxButton>("The config file could not be exported.", MessageBoxButton.OK) },
            { MessageId.MSG01010006, new KeyValuePair<string, MessageBoxButton>("An unexpected error occurred. The program closes.", MessageBoxButton.OK) },
        };

        public static MessageBoxResult ShowOsMessageBox(MessageId id)
        {
            return ShowOsMessageBox(id, s_caption);
        }

        public static MessageBoxResult ShowOsMessageBox(MessageId id, string caption)
        {
            // An id that is not in the table throws KeyNotFoundException, and no box is shown.
            var message = s_messages[id];
            // Example: MSG03010008 is OK-only, so it shows a warning icon, while MSG03010004 is
            // YesNo and shows a question icon.
            return MessageBox.Show(message.Key, caption, message.Value, message.Value == MessageBoxButton.OK ? MessageBoxImage.Warning : MessageBoxImage.Question);
        }

        /// <summary>
        /// Shown on the UI thread, so it may be called from any thread.
        /// </summary>
        public static Task<MessageBoxResult> ShowMessageBox(MessageId id)
        {
            // The task completes when the user closes the box, so a worker thread can await the
            // answer.
            return Application.Current.Dispatcher.InvokeAsync(() => ShowOsMessageBox(id)).Task;
        }
    }
}
