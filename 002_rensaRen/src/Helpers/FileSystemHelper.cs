using System;
using System.IO;
using System.Threading;

namespace rensaRen.Helpers
{
    /// <summary>
    /// Работа с файловой системой
    /// </summary>
    public static class FileSystemHelper
    {
        /// <summary>
        /// Удаление файла с ожиданием, пока он не исчезнет (или не истечет время)
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="timeoutMilliseconds">Наибольшее время ожидания в миллисекундах</param>
        public static void DeleteFileAndWait(string path, int timeoutMilliseconds)
        {
            throw new NotImplementedException();
        }
    }
}
