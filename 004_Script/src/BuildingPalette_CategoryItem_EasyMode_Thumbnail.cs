/*
 * Shows one shape bucket as an easy-mode thumbnail tile. The label shows the bucket name, the main
 * sprite is picked from that name, and a favourite button adds or removes the bucket in the owning
 * palette's Shape-mode favourites. Instantiate loads the prefab and stores the BrickPalette, which
 * the Bucket setter, renaming and the favourite toggle use. Start looks up the children,
 * subscribes to the config's active-palette-for-insert event and the favourite button, and
 * refreshes the tile; OnDestroy removes that event subscription. Clicks on the tile call onClick
 * with no arguments.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_EasyMode_Thumbnail : MonoBehaviour {
    public delegate void VoidDelegate();
    public VoidDelegate onClick = null;

    private Bucket mBucket = null;

    private SBButtonColor buttonColor = null;
    UILabel textLabel = null;
	SBButton m_favoriteButton;
	UISprite m_favoriteSprite;
	UISprite m_Sprite;
    
    /// <summary>
    /// _brickPaletteInstance is set only by Instantiate and is read by the Bucket setter,
    /// OnSubmitRenameFolder and the favourite toggle.
    /// </summary>
    BrickPalette _brickPaletteInstance;
    
    public static BuildingPalette_CategoryItem_EasyMode_Thumbnail Instantiate(BrickPalette brickPalette)
    {
        GameObject gameObject = GameObject.Instantiate(Resources.Load("BuildingPalette_CategoryItem_EasyMode_Thumbnail")) as GameObject;
        BuildingPalette_CategoryItem_EasyMode_Thumbnail buildingPaletteInstance = gameObject.GetComponent<BuildingPalette_CategoryItem_EasyMode_Thumbnail>();

        buildingPaletteInstance._brickPaletteInstance = brickPalette;

		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;

        return buildingPaletteInstance;
    }

    public string Text {
        get { 
            if (textLabel == null)
            {
                getComponents();
            }
            return textLabel.text;
        }
        set {
            if (textLabel == null)
            {
                getComponents();
            }
            textLabel.text = value;
			// The sprite name is the text with every '/' turned into ':'. For example,
			// "Bricks/2x4" selects the sprite "Bricks:2x4". A null value would throw here.
			m_Sprite.spriteName = value.Replace('/', ':');
        }
    }

    public Bucket Bucket
    {
        get {
            return mBucket;
        }
        set {
            mBucket = value;

            if (mBucket != null)
            {
                // Setting Text first does the lazy component lookup and picks the sprite from the
                // plain bucket name. The label text may then be replaced with a result count,
                // while the sprite keeps the plain name.
                this.Text = mBucket.BucketName;

                // CategoryView of SearchResult
                if (string.IsNullOrEmpty(_brickPaletteInstance.LastSearchKeyword) == true)
                {
                    this.textLabel.text = this.Bucket.BucketName;
                }
                else
                {
                    this.textLabel.text = this.Bucket.BucketName + " ( " + this.Bucket.CachedBucketItemList.Count + " results )";
                }
            }

            // This runs even when the new bucket is null; updateState then returns early.
            OnCurrentBucketChanged();
        }
    }

    /// <summary>
    /// OnSubmitRenameFolder renames the owning palette only when the new name is not taken, then
    /// refreshes the text from the bucket name. A taken name changes nothing.
    /// </summary>
    void OnSubmitRenameFolder(string text)
    {
		if (PaletteDataBase.Instance.IsNewPaletteName(text) == true)
		{
			PaletteDataBase.Instance.RenamePalette(_brickPaletteInstance, text);
			this.Text = mBucket.BucketName;
		}
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick();
        }
    }

    /// <summary>
    /// Unlike the colour row, this tile always returns to the normal look when the pointer leaves.
    /// </summary>
    void OnHover(bool isOver)
    {
        if (isOver)
        {
            buttonColor.SetState(SBButtonColor.State.Hover, false);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
        }
    }

    void OnCurrentBucketChanged()
    {
        updateState();
    }

    /// <summary>
    /// updateState enables the favourite sprite only for favourite buckets that are not meta
    /// categories. Every refresh also turns off the star sprite's BoxCollider and sets the button's
    /// disabled colour from the favourite flag.
    /// </summary>
    void updateState()
    {
        if (!isStarted) return;

        if (this.Bucket == null) return;

        if (!this.Bucket.IsMetaCategory && this.Bucket.IsFavoriteBucket)
        {
			// The null checks cover refreshes that arrive before getComponents has run.
			if (m_favoriteSprite != null)
			{
				m_favoriteSprite.enabled = true;
			}
        }
        else
        {
			if (m_favoriteSprite != null)
			{
				m_favoriteSprite.enabled = false;
			}
		}

        buttonColor.SetState(SBButtonColor.State.Normal, false);

		if (m_favoriteSprite != null)
		{
			m_favoriteSprite.GetComponent<BoxCollider>().enabled = false;
		}

		if (this.Bucket.IsFavoriteBucket == true)
		{
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		}
		else
		{
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
		}
    }

    /// <summary>
    /// Removes the subscription made in initEventHandler, so the config event does not reach a
    /// destroyed tile.
    /// </summary>
    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= this.OnCurrentBucketChanged;
    }

    void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        textLabel = transform.Find("Label").GetComponent<UILabel>();
		m_favoriteButton = transform.Find ("FavoriteSprite").GetComponent<SBButton> ();
		m_favoriteSprite = m_favoriteButton.GetComponent<UISprite> ();
		m_Sprite = transform.Find ("Sprite").GetComponent<UISprite>();
    }

    void initEventHandler()
    {
        // Any change of the active building palette for insert refreshes this tile through
        // updateState.
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += this.OnCurrentBucketChanged;

		// Each click flips the checked state, stores it in the bucket, and adds or removes the
		// bucket in the palette's Shape-mode favourites.
		EventDelegate.Add(m_favoriteButton.onClick, ()=>
		                  {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			this.Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if (this.Bucket.IsFavoriteBucket)
			{
				_brickPaletteInstance.AddToFavorite(mBucket, BuildingPaletteMode.Shape);
			}
			else
			{
				_brickPaletteInstance.RemoveFromFavorite(mBucket, BuildingPaletteMode.Shape);
			}
		});
    }

    bool isStarted = false;
    void Start()
    {
        isStarted = true;

        getComponents();
		initEventHandler();

        if (this.Bucket != null)
        {
            // The button starts with the bucket's flag so that the first click flips it the right
            // way.
            this.m_favoriteButton.IsChecked = this.Bucket.IsFavoriteBucket;
        }

        OnCurrentBucketChanged();
    }
}
