/*
 * ScriptableObject asset with Inspector-editable suggestion settings, exposed read-only through
 * the settings interface. The defaults give 2 collection, 2 wanted and 6 total items, so popular
 * sets fill at least 2 slots. The Range attribute only limits the ratio in the Inspector.
 */
using UnityEngine;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetSuggestionServiceSettings : ScriptableObject, ILEGOSetSuggestionServiceSettings
    {
        public int ChunkSize => _chunkSize;
        public int WantedItemsToShow => _wantedItemsToShow;
        public int CollectionItemsToShow => _collectionItemsToShow;
        public int TotalItemsToShow => _totalItemsToShow;
        public float MinPartNotMissingRatio => _minPartNotMissingRatio;

        [SerializeField] private int _chunkSize = 20;
        [SerializeField] private int _wantedItemsToShow = 2;
        [SerializeField] private int _collectionItemsToShow = 2;
        [SerializeField] private int _totalItemsToShow = 6;
        [SerializeField, Range(0.0f, 1.0f)] private float _minPartNotMissingRatio = 0.95f;
    }
}
