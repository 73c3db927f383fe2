using System;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Metadata for one file available on the server. The updater filters these by Extension, so
    /// the value has to keep its leading dot, for example ".dll".
    /// </summary>
    public class RemoteFileInfoDto
    {
        /// <summary>
        /// Имя файла с расширением (но без пути)
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Расширение (включая точку в начале)
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Имя файла без расширения (и без пути)
        /// </summary>
        public string NameWithoutExtension { get; set; }
    }
}
