/*
 * Adds an ExtractToDirectory overload that can overwrite existing files. It extracts entry by
 * entry and rejects any entry whose resolved path falls outside the destination folder.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace rensaRen
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // The trailing backslash keeps the prefix check exact, so "C:\out\" does not match a
            // path under "C:\outside".
            var destinationFullPath = Path.GetFullPath(destinationDirectoryName.TrimEnd('\\') + "\\");

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                var completeFileName = Path.GetFullPath(destinationDirectoryName.TrimEnd('\\') + "\\" + file.FullName.Replace('/', '\\'));

                // Example: with destination C:\out, the entry "../x.dll" resolves to C:\x.dll,
                // which lacks the C:\out\ prefix and throws before anything is written.
                if (!completeFileName.StartsWith(destinationFullPath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Zip entry is outside the destination directory: " + file.FullName);
                
                // Entries with an empty Name are folder entries whose full name ends in '/'. Only
                // the folder is created.
                if (file.Name == "")
                {// Assuming Empty for Directory
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    continue;
                }

                var dirPathAssemble = Path.GetDirectoryName(completeFileName);
                if (!string.IsNullOrEmpty(dirPathAssemble) && !Directory.Exists(dirPathAssemble))
                    Directory.CreateDirectory(dirPathAssemble);

                file.ExtractToFile(completeFileName, true);
            }
        }
    }
}
