/*
 * Wraps System.IO so that every path is joined onto Application.persistentDataPath, and callers
 * such as SaveService pass only a file name.
 */
using System.IO;
using UnityEngine;

namespace Core.SaveSystem.Impls
{
    /// <summary>
    /// Reads and writes text files; a path is taken relative to Application.persistentDataPath.
    /// </summary>
    public class FileService : IFileService
    {
        public void Write(string path, string content)
        {
            var fullPath = GetFullPath(path);
            // Creates any missing folders first, because File.WriteAllText throws when the
            // directory does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, content);
        }

        public string Read(string path)
        {
            return File.ReadAllText(GetFullPath(path));
        }

        public bool Exists(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public void Delete(string path)
        {
            var fullPath = GetFullPath(path);
            // Deleting a save that is not there does nothing.
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        private static string GetFullPath(string path)
        {
            return Path.Combine(Application.persistentDataPath, path);
        }
    }
}
