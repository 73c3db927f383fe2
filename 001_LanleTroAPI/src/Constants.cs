using System.IO;

namespace LanleTroAPI
{
    /// <summary>Папки LanleTro</summary>
    public static class Constants
    {
        /// <summary>Папка установки LanleTro</summary>
        public static string CurrentDirectory => rensaRen.UpdaterSettings.CurDir;

        /// <summary>Папка пользовательских данных (UserData)</summary>
        public static string UserDataDirectory => Path.Combine(CurrentDirectory, "UserData");

        /// <summary>Папка расширений (Extensions)</summary>
        public static string ExtensionsDirectory => Path.Combine(CurrentDirectory, "Extensions");
    }
}
