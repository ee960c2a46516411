/*
 * Declares the file-access contract that FileSystemService fulfils with System.IO, so callers can
 * read, write and probe files through an injectable interface. It also defines two plain data
 * structs: one describes a saved file's thumbnail, version and part count, the other a revision's
 * file name, part database version and transform.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Script.Services
{
    public struct StudioFileInfo
    {
        public byte[] ThumbnailBytes { get; set; }

        public VersionInfoForClient Version { get; set; }

        public int PartsDBVersion { get; set; }

        public int PartCount { get; set; }
    }

    public struct RevisionInfo
    {
        public string Filename { get; set; }

        public int PartDBVersion { get; set; }

        public Matrix4x4 Transform { get; set; }
    }

    public partial interface IFileSystemService
    {
        /// <summary>
        /// In FileSystemService the out buffer always holds length bytes, and the return value
        /// tells how many were filled.
        /// </summary>
        public int ReadBytes(string path, out byte[] resultBytes, int length);

        public string ReadAllText(string path);

        public string[] ReadAllLines(string path);

        public byte[] ReadAllBytes(string path);

        public Stream GetFileStream(string path);

        public bool DirectoryExists(string path);

        public bool FileExists(string path);

        public void CreateDirectory(string path);

        public void DeleteFile(string path);

        public IEnumerable<string> EnumerateFiles(string path);

        public void WriteAllText(string path, string contents);

        public void WriteAllLines(string path, IEnumerable<string> contents);
    }
}
