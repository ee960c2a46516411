/*
 * Builds file-name-safe strings by replacing path separators, wildcards and other characters
 * listed as invalid.
 */
using UnityEngine;

namespace Script.Services
{
    public static class FileSystemUtility
    {
        public static readonly char[] InvalidFileNameCharacter = new[]
        {
            '/', '\\', '|', '?', '*', ':', '<', '>', '"',
        };

        public static void SanitizeFileName(string fileName, out string sanitizedFilename, char replacement = '_')
        {
            var invalids = InvalidFileNameCharacter;
            if (System.Array.IndexOf(invalids, replacement) != (-1))
            {
                Debug.LogError(string.Format(
                    "Replacement character: {0}, included one invalid characters.  Using default replacement character: '_'",
                    replacement));
                replacement = '_';
            }

            // Splitting on every invalid character and joining with the replacement swaps each one
            // for a single replacement and keeps the length: "a/b:c" becomes "a_b_c".
            sanitizedFilename = string.Join(replacement, fileName.Split(invalids));
        }
    }
}
