/*
 * Text file access by path: write, read, check existence and delete.
 */
namespace Core.SaveSystem
{
    public interface IFileService
    {
        void Write(string path, string content);
        string Read(string path);
        bool Exists(string path);
        void Delete(string path);
    }
}
