/*
 * Each run downloads the list text, keeps only the usable names, deletes local files missing from
 * them, then downloads each listed file not yet on disk, one after another. If the list cannot be
 * read, a warning is logged and the folder stays as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Patcher;
using UnityEngine;

/// <summary>
/// Keeps the local contest palettes in step with the contest server's list: the list names one
/// palette file a line, beside it on the server; palettes no longer listed are removed.
/// </summary>
public class ContestPaletteUpdater
{
    private readonly string _contestInfoServerURL;
    private readonly string _localContestInfoFolderPath;
    private readonly INetworkRepository _networkRepository;

    public ContestPaletteUpdater(string contestInfoServerURL, string localContestInfoFolderPath, INetworkRepository networkRepository)
    {
        _contestInfoServerURL = contestInfoServerURL;
        _localContestInfoFolderPath = localContestInfoFolderPath;
        _networkRepository = networkRepository;
    }

    public async UniTask UpdateContestPaletteAsync()
    {
        string list;
        try
        {
            list = await _networkRepository.GetStringFromURLAsync(_contestInfoServerURL, CancellationToken.None);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to read the contest palettes: " + e.Message);
            return;
        }

        // Drops blank lines, lines starting with "//" and any line with a directory part:
        // "a/b.pal" has the file name "b.pal", so it is skipped. The set also merges duplicate
        // names.
        var names = new HashSet<string>(list.Split('\n').Select(l => l.Trim())
            .Where(l => l.Length > 0 && !l.StartsWith("//") && l == Path.GetFileName(l)));
        Directory.CreateDirectory(_localContestInfoFolderPath);
        foreach (var file in Directory.GetFiles(_localContestInfoFolderPath))
        {
            if (!names.Contains(Path.GetFileName(file)))
                File.Delete(file);
        }

        // Keeps the list URL up to and including its last slash, so a list ending in "/c/list.txt"
        // gives a base ending in "/c/". Each name is escaped before it is appended.
        var baseURL = _contestInfoServerURL.Substring(0, _contestInfoServerURL.LastIndexOf('/') + 1);
        foreach (var name in names)
        {
            var path = Path.Combine(_localContestInfoFolderPath, name);
            // A file already on disk is kept as it is and is not fetched again.
            if (!File.Exists(path))
                await _networkRepository.DownloadFileASync(baseURL + Uri.EscapeDataString(name), path, CancellationToken.None);
        }
    }
}
