/*
 * Tiles are created one at a time by AddColor, which turns a BL colour id into an LDraw code and
 * forwards clicks as onColorSelected. Each change to the search string, to the suggested colour or
 * to the tile list reruns UpdateTiles over all tiles and then lays out the grid again.
 */
using System.Collections.Generic;
using Script.BLObjects;
using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// A grid of colour tiles to pick from; the search string shows only the colours whose name
    /// holds it, and the suggested colour is marked.
    /// </summary>
    public class ColorPickerUIBehaviour : MonoBehaviour
    {
        [SerializeField] private UIGrid grid;
        [SerializeField] private ColorTile colorTilePrefab;

        public event ColorTile.ColorTileDelegate onColorSelected;

        private readonly List<ColorTile> _tiles = new List<ColorTile>();
        private string _searchString = "";
        private int _suggestedColor = -1;

        public string SearchString
        {
            get => _searchString;
            set
            {
                // Null becomes an empty string, which every name contains, so all tiles show.
                _searchString = value ?? "";
                UpdateTiles();
            }
        }

        public void SetSuggestedColor(int ldrawColorCode)
        {
            _suggestedColor = ldrawColorCode;
            UpdateTiles();
        }

        public void AddColor(BLBrickColorInfo colorInfo)
        {
            var tile = Instantiate(colorTilePrefab, grid.transform);
            tile.LDrawColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorInfo.ColorId);
            // The lambda captures this tile, so each click reports its own tile.
            tile.gameObject.AddComponent<UIEventListener>().onClick += _ => onColorSelected?.Invoke(tile);
            _tiles.Add(tile);
            UpdateTiles();
        }

        private void UpdateTiles()
        {
            foreach (var tile in _tiles)
            {
                // A code with no Studio colour gets an empty name, so its tile shows only while
                // the search is empty.
                var colorName = ColorLibrary.Instance.GetStudioColorForLDrawCode(tile.LDrawColorCode)?.ColorName ?? "";
                // The match is a case-insensitive substring test: searching "red" shows both "Red"
                // and "Dark Red".
                tile.gameObject.SetActive(colorName.ToLower().Contains(_searchString.ToLower()));
                if (tile.m_Label_SubText)
                    tile.m_Label_SubText.text = tile.LDrawColorCode == _suggestedColor ? "Suggested" : "";
            }
            grid.Reposition();
        }
    }
}
