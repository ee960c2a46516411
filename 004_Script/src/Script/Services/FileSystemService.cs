/*
 * Implements IFileSystemService as direct calls to the System.IO File and Directory methods, with
 * no caching or path changes. Exceptions from those methods reach the caller unchanged. A static
 * Instance points at the latest constructed object until Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Script.Services
{
    public class FileSystemService : IFileSystemService, IDisposable
    {
        public static FileSystemService Instance { get; private set; }

        public FileSystemService()
        {
            Instance = this;
        }

        /// <summary>
        /// Allocates a buffer of exactly length bytes and performs one Read. The return value is
        /// how many bytes arrived, which can be fewer than length for a short file; the rest of the
        /// buffer stays zero.
        /// </summary>
        public int ReadBytes(string path, out byte[] resultBytes, int length)
        {
            using (var stream = GetFileStream(path))
            {
                resultBytes = new byte[length];
                return stream.Read(resultBytes, 0, length);
            }
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Opens an existing file read-only, and the caller owns the returned stream and must
        /// dispose it. A missing file throws rather than being created.
        /// </summary>
        public Stream GetFileStream(string path)
        {
            return File.Open(path, FileMode.Open, FileAccess.Read);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public IEnumerable<string> EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public void WriteAllLines(string path, IEnumerable<string> contents)
        {
            File.WriteAllLines(path, contents);
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
