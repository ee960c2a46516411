using System.Collections.Generic;
using System.IO;

namespace Script.Services
{
    public interface IFileSystemService
    {
        /// <summary>
        /// length caps how many bytes are requested. resultBytes is an out parameter, so it is
        /// always assigned.
        /// </summary>
        int ReadBytes(string path, out byte[] resultBytes, int length);
        string ReadAllText(string path);
        string[] ReadAllLines(string path);
        byte[] ReadAllBytes(string path);
        System.IO.Stream GetFileStream(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        bool FileExists(string path);
        IEnumerable<string> EnumerateFiles(string path);
        public void WriteAllText(string path, string contents);
        void WriteAllLines(string path, IEnumerable<string> contents);
    }
}
