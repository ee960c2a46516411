/*
 * A floating window you can move and resize, showing the recent palette's bucket items as a grid
 * of rendered brick thumbnails. Update checks dirty flags each frame in a fixed order. A container
 * size change makes ReConfigTexture add or remove cells and their textures. That marks UpdateList
 * to hand bucket items to cells, which marks RenderList to draw them. Event handlers only set
 * flags or keep the window on screen. Position and size are read from and saved to
 * IRecentWidgetPreferences, and Current refers to the live instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Script.Preference;

#pragma warning disable 0168
#pragma warning disable 0219
namespace Script.UI_Script.RecentWidget
{
    public class RecentWidget : MonoBehaviour
    {
        /// <summary>
        /// Set by container resizes and the UpdateAnchors message; Update clears it and rebuilds
        /// the cell count.
        /// </summary>
        bool _isNeedReConfigTexture = true;

        /// <summary>
        /// Side in pixels of each cell and its texture, and the step used to count rows and
        /// columns.
        /// </summary>
        const int k_itemWidth = 80;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static RecentWidget Current;
        BelleMex _belleMex;

        BrickTexture_Recent_Factory _brickTextureRecentFactory;
        [SerializeField] UIEventListener _closeListener;
        [SerializeField] UIPanel _containerPanel;
        [SerializeField] UIDragObject _dragObject;

        [SerializeField] UIGrid _grid;
        [SerializeField] UIWidget _mainWidget;

        ModelLibrary _modelLibrary;
        int _numberOfItemsPerColumn;
        int _numberOfItemsPerRow;
        /// <summary>
        /// Number of cells and textures built; ReConfigTexture keeps it equal to rows times
        /// columns.
        /// </summary>
        int _numOfItem;
        PaletteDataBase _paletteDataBase;

        Preferences _preferences;
        /// <summary>
        /// Stays true until a RenderList pass finds every needed model optimized, so drawing is
        /// retried each frame.
        /// </summary>
        bool m_isNeedRenderList = true;
        /// <summary>
        /// Makes RenderList redraw every cell, not only those marked IsNeedReDraw.
        /// </summary>
        bool m_isNeedReRenderList;
        /// <summary>
        /// Set when the cell count or the recent palette changes; Update then reassigns bucket
        /// items.
        /// </summary>
        bool m_isNeedUpdateList = true;
        /// <summary>
        /// Last container size seen by Update, compared each frame to detect resizing.
        /// </summary>
        int m_PrevPanelWidth;
        int m_PrevPanelHeight;
        IRecentWidgetPreferences _preferencesData;

        [SerializeField] UIDragResize _resizeCorner;
        [SerializeField] UIDragResize _resizeHorizontal;
        [SerializeField] UIDragResize _resizeVertical;

        /// <summary>
        /// One render target per cell, in the same order as the grid's children.
        /// </summary>
        List<Texture2D> _texture2dList;

        [SerializeField] GameObject _texturePrefab;

        void Awake()
        {
            // Moves the widget under the first NGUI root and resets the scale after reparenting.
            transform.SetParent(UIRoot.list[0].transform);
            transform.localScale = Vector3.one;
            InitComponents();
            Current = this;
        }

        void InitComponents()
        {
            // If the stored data equals the defaults, the window goes to the left screen edge near
            // the top, 190 pixels down on Windows players and 160 elsewhere. Example: screen
            // 1920x1080, width 300, height 400 on Windows gives x = -960 + 150 = -810 and y = 540
            // - 190 - 200 = 150. Otherwise the saved position is reused.
            if(_preferencesData.Data.Equals(_preferencesData.DefaultData))
            {
                if(Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    transform.localPosition = new Vector3(-Screen.width / 2 + _preferencesData.Width.Value / 2,
                        Screen.height / 2 - 190 - _preferencesData.Height.Value / 2, 0);
                }
                else
                {
                    transform.localPosition = new Vector3(-Screen.width / 2 + _preferencesData.Width.Value / 2,
                        Screen.height / 2 - 160 - _preferencesData.Height.Value / 2, 0);
                }
            }
            else
            {
                transform.localPosition = new Vector3(_preferencesData.PosX.Value, _preferencesData.PosY.Value, 0);
            }

            // Size is raised to at least 100 by 140 even if smaller values were saved.
            _mainWidget.width = Mathf.Max(_preferencesData.Width.Value, 100);
            _mainWidget.height = Mathf.Max(_preferencesData.Height.Value, 140);

            // Marks the widget shown and writes back the position and clamped size, so the
            // preferences match the display.
            _preferencesData.IsHidden.Value = false;
            SavePosition();
        }

        void ReConfigTexture()
        {
            // Cells per row and column are the container size divided by 80, floored, with at
            // least one each. Example: a 250 by 170 panel gives 3 by 2 = 6 cells.
            _numberOfItemsPerRow = Mathf.Max(Mathf.FloorToInt(_containerPanel.width / k_itemWidth), 1);
            _grid.maxPerLine = _numberOfItemsPerRow;
            _numberOfItemsPerColumn = Mathf.Max(Mathf.FloorToInt(_containerPanel.height / k_itemWidth), 1);
            int requireNumTextures = _numberOfItemsPerRow * _numberOfItemsPerColumn;

            // A resize that keeps the same cell count rebuilds nothing.
            if(_numOfItem == requireNumTextures)
            {
                return;
            }

            // A changed count means cells must get bucket items again on the next Update.
            m_isNeedUpdateList = true;

            int i;
            if(_numOfItem > requireNumTextures)
            {
                //destroy
                for(i = requireNumTextures; i < _numOfItem; i++)
                {
                    // Always removes index requireNumTextures, so each pass deletes the next
                    // surplus cell as the lists shrink. DestroyImmediate makes sure the grid child
                    // is gone before the next GetChild and Reposition.
                    Destroy(_texture2dList[requireNumTextures]);
                    _texture2dList.RemoveAt(requireNumTextures);
                    DestroyImmediate(_grid.GetChild(requireNumTextures).gameObject);
                } //i
            }
            else
            {
                //create new
                for(i = _numOfItem; i < requireNumTextures; i++)
                {
                    // Each new cell comes from the prefab through the factory, sized 80 by 80 with
                    // no texture. A matching 80 by 80 Texture2D is appended so list index i serves
                    // cell i.
                    GameObject textureAsset = _brickTextureRecentFactory.Create(_texturePrefab).gameObject;
                    textureAsset.transform.SetParent(_grid.transform);
                    textureAsset.name = i.ToString();
                    var texture = textureAsset.GetComponent<UITexture>();
                    texture.mainTexture = null;
                    textureAsset.transform.localScale = Vector3.one;
                    textureAsset.transform.position = Vector3.zero;
                    texture.depth = 1;
                    var textureWidget = texture.GetComponent<UIWidget>();
                    textureWidget.width = k_itemWidth;
                    textureWidget.height = k_itemWidth;
                    textureWidget.BroadcastMessage("UpdateAnchors");
                    _texture2dList.Add(new Texture2D(k_itemWidth, k_itemWidth));
                } //i
            }

            // Lays out the grid with the new maxPerLine, then records the new count.
            _grid.Reposition();
            _numOfItem = requireNumTextures;
        }

        void UpdateList()
        {
            // Pairs items with cells by index; only the first min(items, cells) cells are assigned
            // here.
            List<BucketItem> bucketItems = _paletteDataBase.Recent.AllBucketItemList;
            List<Transform> brickTextures = _grid.GetChildList();
            for(int i = 0; i < bucketItems.Count && i < _numOfItem; i++)
            {
                brickTextures[i].GetComponent<BrickTexture_Recent>().BucketItem = bucketItems[i];
            } //for
        }

        /// <summary>
        /// Draws each cell's bucket item into that cell's texture. Returns false when any item's
        /// model is not yet optimized, so Update calls it again next frame.
        /// </summary>
        bool RenderList()
        {
            GameObject cb;
            UITexture texture;
            BucketItem brickItemKey;
            BrickTexture_Recent btu;
            DragDropBrick dragDropBrick;
            Texture2D tex;

            List<Transform> brickTextures = _grid.GetChildList();

            bool isLoadingOptimizedModel = true;
            for(int i = 0; i < _numOfItem; i++)
            {
                cb = brickTextures[i].gameObject;

                btu = cb.GetComponent<BrickTexture_Recent>();
                texture = cb.GetComponent<UITexture>();
                brickItemKey = btu.BucketItem;
                dragDropBrick = cb.GetComponent<DragDropBrick>();
                tex = _texture2dList[i];

                // An empty cell shows nothing and carries no item to drag.
                if(brickItemKey == null)
                {
                    texture.mainTexture = null;
                    dragDropBrick.BucketItem = null;
                    continue;
                }

                // Cells already drawn are skipped unless a full redraw was requested.
                if(!btu.IsNeedReDraw && !m_isNeedReRenderList)
                {
                    continue;
                }

                // The cell can't be dragged until its thumbnail is rendered.
                dragDropBrick.BucketItem = null;

                // An unoptimized model is skipped and reported through the return value.
                if(!_modelLibrary.IsModelOptimized(brickItemKey.ModelFileName))
                {
                    isLoadingOptimizedModel = false;
                    continue;
                }

                if(dragDropBrick.BucketItem == null)
                {
                    // LDraw colour code 16 is the current colour, so it is swapped for the
                    // building palette's colour before rendering.
                    var part = new LDrawPart
                    {
                        PartName = brickItemKey.ModelFileName,
                        ColorCode = brickItemKey.ColorCode == 16
                            ? _belleMex.BuildingPaletteColor.LDrawColorCode
                            : brickItemKey.ColorCode,
                        Model = _modelLibrary.getModelForFileName(brickItemKey.ModelFileName)
                    };
                    RenderTextureWorld.Current.RenderGameWorldToRenderTexture(part, null, tex, true);
                }

                // Once drawn, the cell shows its texture, can be dragged with its item, and is
                // marked clean.
                texture.mainTexture = tex;
                cb.name = brickItemKey.ModelFileName;
                dragDropBrick.BucketItem = brickItemKey;
                btu.BucketItem = brickItemKey;
                btu.IsNeedReDraw = false;
            }

            // The full-redraw request is cleared after one pass, even when the pass returns false.
            m_isNeedReRenderList = false;

            return isLoadingOptimizedModel;
        }

        void Update()
        {
            // Comparing the integer container size each frame catches resizes from the handles and
            // from anchors alike.
            if(m_PrevPanelWidth != (int)_containerPanel.width || m_PrevPanelHeight != (int)_containerPanel.height)
            {
                m_PrevPanelWidth = (int)_containerPanel.width;
                m_PrevPanelHeight = (int)_containerPanel.height;
                _isNeedReConfigTexture = true;
            }

            if(_isNeedReConfigTexture)
            {
                _isNeedReConfigTexture = false;

                // Each handle is capped so the window grows at most to the screen's bottom and
                // right edges from its current top-left corner. Example: screen height 1080, y =
                // 100, height 400 gives maxHeight 540 + 100 + 200 = 840.
                foreach(UIDragResize resize in GetComponentsInChildren<UIDragResize>())
                {
                    resize.maxHeight = (int)(Screen.height / 2 + transform.localPosition.y +
                                             GetComponent<UIWidget>().height / 2);
                    resize.maxWidth = (int)(Screen.width / 2 - transform.localPosition.x +
                                            GetComponent<UIWidget>().width / 2);
                }

                ReConfigTexture();
            }

            // Order matters: reconfiguring can set m_isNeedUpdateList, and updating sets
            // m_isNeedRenderList, so a resize is handled within one frame.
            if(m_isNeedUpdateList)
            {
                m_isNeedUpdateList = false;
                UpdateList();
                m_isNeedRenderList = true;
            }

            // The flag stays set while RenderList reports unoptimized models.
            if(m_isNeedRenderList && RenderList())
            {
                m_isNeedRenderList = false;
            }
        }

        /// <summary>
        /// A palette change only reassigns items; the render follows from UpdateList setting
        /// m_isNeedRenderList.
        /// </summary>
        void HandleRecentPaletteChanged()
        {
            m_isNeedUpdateList = true;
        }

        /// <summary>
        /// Outline and rendering-quality changes alter every thumbnail's look, so all cells are
        /// redrawn.
        /// </summary>
        void HandleOutlineEdgeChanged(bool prevValue, bool newValue)
        {
            m_isNeedReRenderList = true;
            m_isNeedRenderList = true;
        }

        void HandleRenderQualityChanged(int prevValue, int newValue)
        {
            m_isNeedReRenderList = true;
            m_isNeedRenderList = true;
        }

        void HandleScreenSizeChanged()
        {
            // Shrinks the window to the screen, then shifts it back if an edge is off screen.
            // Example: screen width 1000, x = -400, width 300 puts the left edge at -550 < -500,
            // so adjustX = -500 + 550 = 50.
            int width = Mathf.Min(Screen.width, _mainWidget.width);
            int height = Mathf.Min(Screen.height, _mainWidget.height);
            _mainWidget.width = width;
            _mainWidget.height = height;

            int adjustX = 0, adjustY = 0;
            Vector3 localPosition = transform.localPosition;
            if(localPosition.x - width / 2 < -Screen.width / 2)
            {
                adjustX = -Screen.width / 2 - (int)(localPosition.x - width / 2);
            } // left off-screen
            else if(localPosition.x + width / 2 > Screen.width / 2)
            {
                adjustX = Screen.width / 2 - (int)(localPosition.x + width / 2);
            } // right off-screen

            if(localPosition.y - height / 2 < -Screen.height / 2)
            {
                adjustY = -Screen.height / 2 - (int)(localPosition.y - height / 2);
            } // bottom off-screen
            else if(localPosition.y + height / 2 > Screen.height / 2)
            {
                adjustY = Screen.height / 2 - (int)(localPosition.y + height / 2);
            } // top off-screen

            if(adjustX != 0 || adjustY != 0)
            {
                transform.localPosition += new Vector3(adjustX, adjustY, 0);
            }

            // Handle limits are reset to the full screen size here, not to the position-based
            // values Update sets.
            foreach(UIDragResize resize in GetComponentsInChildren<UIDragResize>())
            {
                resize.maxHeight = Screen.height;
                resize.maxWidth = Screen.width;
            }

            // Receivers are optional, so children without an UpdateAnchors method are skipped.
            transform.Find("Panel").BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        public void Close()
        {
            // The hidden state is recorded before destroying; OnDestroy then unsubscribes and
            // clears Current.
            _preferencesData.IsHidden.Value = true;
            Destroy(gameObject);
        }

        void initEventHandler()
        {
            // OnDestroy removes the preference and palette subscriptions made here.
            _closeListener.onClick += delegate { Close(); };

            _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
            _preferences.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
            _preferences.Appearance.RenderingQuality.ValueChanged += HandleRenderQualityChanged;


            _paletteDataBase.Recent.onChanged += HandleRecentPaletteChanged;

            _resizeCorner.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;
            _resizeVertical.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;
            _resizeHorizontal.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;

            _dragObject.GetComponent<UIEventListener>().onDragEnd += OnMoveDragEnd;
        }

        /// <summary>
        /// Receives the UpdateAnchors message and schedules a grid rebuild on the next Update.
        /// </summary>
        void UpdateAnchors()
        {
            _isNeedReConfigTexture = true;
        }

        /// <summary>
        /// The list must exist before the first Update reaches ReConfigTexture, which adds to it;
        /// Start runs before that Update.
        /// </summary>
        void init()
        {
            _texture2dList = new List<Texture2D>();

            HandleScreenSizeChanged();
        }

        /// <summary>
        /// Stores the centre position and size as integers; called after setup, moves and resizes.
        /// </summary>
        void SavePosition()
        {
            _preferencesData.PosX.Value = (int)transform.localPosition.x;
            _preferencesData.PosY.Value = (int)transform.localPosition.y;
            _preferencesData.Width.Value = transform.GetComponent<UIWidget>().width;
            _preferencesData.Height.Value = transform.GetComponent<UIWidget>().height;
        }

        void OnDestroy()
        {
            // Unhooks from shared objects so they no longer call into the destroyed widget.
            if(_paletteDataBase != null)
            {
                _paletteDataBase.Recent.onChanged -= HandleRecentPaletteChanged;
            }

            _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
            _preferences.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
            _preferences.Appearance.RenderingQuality.ValueChanged -= HandleRenderQualityChanged;

            Current = null;
        }

        /// <summary>
        /// Runs after Awake, so the restored position and size are already set when init fits them
        /// to the screen.
        /// </summary>
        void Start()
        {
            initEventHandler();
            init();
        }

        void OnMoveDragEnd(GameObject go)
        {
            SavePosition();
        }

        /// <summary>
        /// Snaps the window to whole cells using the counts from the last ReConfigTexture, plus a
        /// fixed 20 horizontal and 60 vertical pixels and 2 spare. Example: 3 by 2 cells gives 20 +
        /// 240 + 2 = 262 by 60 + 160 + 2 = 222.
        /// </summary>
        void OnResizeDragEnd(GameObject go)
        {
            UIWidget widget = GetComponent<UIWidget>();
            const int additionalSpace = 2;
            int prevWidth = widget.width;
            int prevHeight = widget.height;
            int newWidth = 20 + k_itemWidth * _numberOfItemsPerRow + additionalSpace;
            int newHeight = 60 + k_itemWidth * _numberOfItemsPerColumn + additionalSpace;
            widget.width = newWidth;
            widget.height = newHeight;
            // Moves the window by the width change times pivotOffset.x and the negated height
            // change times pivotOffset.y. Example: pivot (0.5, 0.5) and a window 20 pixels wider
            // moves it 10 pixels right.
            widget.transform.localPosition += new Vector3((newWidth - prevWidth) * widget.pivotOffset.x,
                -(newHeight - prevHeight) * widget.pivotOffset.y, 0);
            widget.BroadcastMessage("UpdateAnchors");
            SavePosition();
        }

        /// <summary>
        /// Called by Zenject injection, and must run before Awake, because InitComponents reads
        /// _preferencesData. ModelLibrary comes from its static Instance rather than from
        /// injection.
        /// </summary>
        [Zenject.Inject]
        public void Init(Preferences preferences, BrickTexture_Recent_Factory brickTextureRecentFactory,
            PaletteDataBase paletteDataBase, BelleMex belleMex, IRecentWidgetPreferences recentWidgetPreferences)
        {
            _preferences = preferences;
            _brickTextureRecentFactory = brickTextureRecentFactory;
            _paletteDataBase = paletteDataBase;
            _modelLibrary = ModelLibrary.Instance;
            _belleMex = belleMex;
            _preferencesData = recentWidgetPreferences;
        }
    }
}
