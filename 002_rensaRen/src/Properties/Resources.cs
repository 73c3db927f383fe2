using System.Drawing;
using System.IO;

namespace rensaRen.Properties
{
    /// <summary>
    /// Ресурсы модуля: иконки в трее и встроенный updHelper (вложены в сборку как EmbeddedResource, см. rensaRen.csproj)
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Иконка: обновления доступны
        /// </summary>
        internal static Icon iconOn => new Icon(GetStream("rensaRen.Resources.iconOn.ico"));

        /// <summary>
        /// Иконка: обновления недоступны (открыты зависимые программы или нет связи)
        /// </summary>
        internal static Icon iconOff => new Icon(GetStream("rensaRen.Resources.iconOff.ico"));

        /// <summary>
        /// updHelper.exe
        /// </summary>
        internal static byte[] updHelper => GetBytes("rensaRen.Resources.updHelper.exe");

        /// <summary>
        /// updHelper.exe.config
        /// </summary>
        internal static byte[] updHelper_exe => GetBytes("rensaRen.Resources.updHelper.exe.config");

        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }

        private static byte[] GetBytes(string name)
        {
            using (var stream = GetStream(name))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
