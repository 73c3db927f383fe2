using System.Diagnostics;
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
        /// Удаление файла с ожиданием, пока он не исчезнет (или не истечет время).
        /// Занятый файл пробует удалить снова, пока не истечет время
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="timeoutMilliseconds">Наибольшее время ожидания в миллисекундах</param>
        public static void DeleteFileAndWait(string path, int timeoutMilliseconds)
        {
            var stopwatch = Stopwatch.StartNew();
            while (File.Exists(path) && stopwatch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                    // файл занят - ждем
                }

                if (File.Exists(path))
                    Thread.Sleep(100);
            }
        }
    }
}
