/*
 * Loads an optional JSON file that maps original URIs to redirect URIs when the container calls
 * Initialize. Each pair is stored in a dictionary and registered as a host resolver on both the
 * static default request client and the injected one. TryGetRedirectUriString only sees entries
 * loaded by Initialize, so it returns false before that call or when the file is absent.
 */
using System;
using System.Collections.Generic;
using Studio.Common.Client;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    [Serializable]
    internal class MappingEntry
    {
        public string Description;
        public string OriginalUri;
        public string RedirectUri;
    }

    [Serializable]
    internal class EndPointsMappingInfoJson
    {
        public MappingEntry[] EndPoints;
    }

    public class ExternalEndPointsMapService : IExternalEndPointsMapService, IInitializable
    {
        private string _externalEndPointsMappingFilePath;
        private IFileSystemService _fileSystem;
        private Dictionary<string, string> _endPointsDictionary = new();

        IRequestClient _requestClient;
        
        public ExternalEndPointsMapService(IFileSystemService fileSystem, DynamicPathBase externalEndpointsMapFilePath, IRequestClient requestClient)
        {
            _externalEndPointsMappingFilePath = externalEndpointsMapFilePath.Path;
            _fileSystem = fileSystem;
            _requestClient = requestClient;
        }

        public void Initialize()
        {
            // Load the mapping file.
            if (!_fileSystem.FileExists(_externalEndPointsMappingFilePath))
            {
                // With no mapping file the dictionary stays empty, every lookup returns false and
                // no resolvers are added.
                return;
            }

            EndPointsMappingInfoJson mapping = JsonUtility.FromJson<EndPointsMappingInfoJson>(
                _fileSystem.ReadAllText(_externalEndPointsMappingFilePath));

            foreach (MappingEntry entry in mapping.EndPoints)
            {
                // Assigning through the indexer means a duplicate OriginalUri keeps the later
                // entry's redirect in the dictionary.
                _endPointsDictionary[entry.OriginalUri] = entry.RedirectUri;

                Studio.NorveVik.RequestClient.DefaultClient.AddHostResolver(entry.OriginalUri, entry.RedirectUri);
                _requestClient.AddHostResolver(entry.OriginalUri, entry.RedirectUri);
            }
        }

        public bool TryGetRedirectUriString(string originalUriString, out string redirectUri)
        {
            // The match is exact and case-sensitive under the default string comparer.
            return _endPointsDictionary.TryGetValue(originalUriString, out redirectUri);
        }

    }
}
