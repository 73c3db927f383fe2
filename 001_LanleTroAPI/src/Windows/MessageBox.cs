namespace LanleTroAPI.Windows
{
    using System.Windows;

    /// <summary>Значок окна сообщения</summary>
    public enum MessageBoxIcon
    {
        /// <summary>Предупреждение</summary>
        Warning
    }

    /// <summary>Окно сообщения</summary>
    public static class MessageBox
    {
        /// <summary>Показать сообщение</summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="title">Заголовок</param>
        /// <param name="icon">Значок</param>
        public static void Show(string message, string title, MessageBoxIcon icon)
        {
            System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
