/*
 * Applies a pending update. It stops every running process named rensaRen, then takes each .mpif
 * file in the Temp folder beside this executable whose name contains AutoUpdater, opens it as a
 * zip archive and extracts it over that folder, replacing existing files. Only when every archive
 * extracts does it create an empty updMsg.txt and delete Temp. Whatever happens, the finally block
 * relaunches rensaRen.exe if it exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace updHelper
{
  class Program
  {
    /// <summary>
    /// Directory holding this executable; archives are read from its Temp subfolder and extracted
    /// into it.
    /// </summary>
    private static readonly string CurDir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
    static void Main(string[] args)
    {
      try
      {
        Process[] processes = Process.GetProcessesByName("rensaRen");
        if (processes.Any())
        {
          foreach (Process t in processes)
            t.Kill();
          // Gives the killed processes time to exit and release their files before they are
          // overwritten.
          Thread.Sleep(2000);
        }

        if (!Directory.Exists(Path.Combine(CurDir, "Temp")))
          return;

        var files = Directory.GetFiles(Path.Combine(CurDir, "Temp"), "*.mpif", SearchOption.TopDirectoryOnly).Where(file => new FileInfo(file).Name.Contains("AutoUpdater")).ToList();

        if (!files.Any())
          return;

        // On false, Temp and its archives stay in place, so the next run tries them again.
        if (InstallFunctionsNoCatch(files))
        {
          string infoFilePath = Path.Combine(CurDir, "updMsg.txt");
          File.Create(infoFilePath).Dispose();
          Directory.Delete(Path.Combine(CurDir, "Temp"), true);
        }
      }
      catch (Exception)
      { }
      finally
      {
        if (File.Exists(Path.Combine(CurDir, "rensaRen.exe")))
        {
          Process proc = new Process
                         {
                           StartInfo = { FileName = Path.Combine(CurDir, "rensaRen.exe") }
                         };
          proc.Start();
        }
      }
    }

    /// <summary>
    /// Returns false at the first archive that fails; archives before it stay extracted and later
    /// ones are not tried.
    /// </summary>
    public static bool InstallFunctionsNoCatch(IEnumerable<string> files)
    {
      try
      {
        foreach (string file in files)
          using (ZipArchive archive = ZipFile.Open(file, ZipArchiveMode.Update))
            ExtractToDirectory(archive, CurDir, true);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static void ExtractToDirectory(ZipArchive archive, string destinationDirectoryName, bool overwrite)
    {
      if (!overwrite)
      {
        archive.ExtractToDirectory(destinationDirectoryName);
      }
      else
      {
        // The trailing separator makes the prefix check below reject a sibling such as C:\App2
        // when the root is C:\App.
        string destinationRoot = Path.GetFullPath(destinationDirectoryName.TrimEnd('\\') + "\\");
        foreach (ZipArchiveEntry file in archive.Entries)
        {
          string fullName = destinationDirectoryName.TrimEnd('\\') + "\\" + file.FullName.Replace('/', '\\');
          if (!Path.GetFullPath(fullName).StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Archive entry '" + file.FullName + "' would be extracted outside the target directory.");


          // An empty Name marks a directory entry such as "data/", which only needs its folder
          // created.
          if (file.Name == "")
          {
            Directory.CreateDirectory(Path.GetDirectoryName(fullName));
          }
          else
          {
            string[] folders = file.FullName.Replace('/', '\\').Split('\\');
            var currentDir = destinationDirectoryName;
            // Creates each parent folder of the entry in turn; the last element is the file name
            // and is skipped.
            for (int i = 0; i < (folders.Length - 1); i++)
            {
              var folder = folders[i];
              currentDir = currentDir + "\\" + folder;
              if (!Directory.Exists(currentDir))
                Directory.CreateDirectory(currentDir);
            }

            file.ExtractToFile(fullName, true);
          }
        }
      }
    }
  }
}
