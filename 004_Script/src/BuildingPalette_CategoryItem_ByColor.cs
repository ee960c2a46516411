/*
 * Shows one colour bucket as a palette row, with the bucket's name, a colour tile, an optional
 * material overlay and a favourite star, and passes clicks on the row to onClick along with its
 * bucket. Instantiate loads the prefab and stores the owning BrickPalette, which the Bucket setter
 * and the favourite toggle both use. getComponents looks up the child components lazily, so Text
 * and Color work even before Start runs. Start wires the favourite button, copies the bucket's
 * favourite flag into it, and then refreshes the state and the material tile; until then
 * updateState does nothing.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_ByColor : MonoBehaviour {
    /// <summary>
    /// onClick receives the row's bucket, which may be null. While onClick is left null, clicks on
    /// the row are ignored.
    /// </summary>
    public delegate void BucketDelegate(Bucket bucket);
    public BucketDelegate onClick = null;

    private Bucket mBucket = null;

    private SBButtonColor buttonColor = null;
    UILabel textLabel = null;
    UISprite colorTile = null;
	/// <summary>
	/// m_favoriteButton is looked up from m_favoriteGo in getComponents, so m_favoriteGo must be
	/// assigned on the prefab.
	/// </summary>
	SBButton m_favoriteButton;
	public GameObject m_favoriteGo;
    GameObject material_GO = null;

    /// <summary>
    /// _brickPaletteInstance is set only by Instantiate. The Bucket setter reads LastSearchKeyword
    /// from it, and the favourite toggle adds or removes entries through it.
    /// </summary>
    BrickPalette _brickPaletteInstance; 

    public static BuildingPalette_CategoryItem_ByColor Instantiate(BrickPalette brickPalette)
    {
        GameObject gameObject = GameObject.Instantiate(Resources.Load("BuildingPalette_CategoryItem_ByColor")) as GameObject;
        BuildingPalette_CategoryItem_ByColor buildingPaletteInstance = gameObject.GetComponent<BuildingPalette_CategoryItem_ByColor>();
        buildingPaletteInstance._brickPaletteInstance = brickPalette;

		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;

        return buildingPaletteInstance;
    }

    /// <summary>
    /// Both accessors fetch the child components on first use, so the label can be read or written
    /// before Start.
    /// </summary>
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
		}
    }

    /// <summary>
    /// Color tints the colour tile directly. updateTile never sets it, so callers must set it
    /// themselves.
    /// </summary>
    public Color Color {
        set {
            if (colorTile == null)
            {
                getComponents();
            }
            colorTile.color = value;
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
                // Setting Text first also runs the lazy component lookup, which makes textLabel
                // safe to use in the lines below.
                this.Text = mBucket.BucketName;

                // CategoryView of SearchResult
                if (string.IsNullOrEmpty(_brickPaletteInstance.LastSearchKeyword) == true)
                {
                    this.textLabel.text = this.Bucket.BucketName;
                }
                else
                {
                    // While a search keyword is set, the result count is appended. For example, a
                    // bucket "Red" with 12 cached items shows "Red ( 12 results )".
                    this.textLabel.text = this.Bucket.BucketName + " ( " + this.Bucket.CachedBucketItemList.Count + " results )";
                }
            }
        }
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this.Bucket);
        }
    }

    /// <summary>
    /// NGUI calls OnHover both for the row and, through the listener added in initEventHandler, for
    /// the favourite star. Hovering in shows the star and the hover look.
    /// </summary>
    void OnHover(bool isOver)
    {
        if (isOver)
        {
            buttonColor.SetState(SBButtonColor.State.Hover, false);

			m_favoriteGo.SetActive(true);
        }
        else
        {
			// When the pointer leaves, the normal look is restored only if no touch is active or
			// the touch is not on the favourite object. This keeps the row highlighted while the
			// pointer moves onto the star.
			if (UICamera.currentTouch == null || (UICamera.currentTouch.current != this && UICamera.currentTouch.current != m_favoriteGo))
			{
                buttonColor.SetState(SBButtonColor.State.Normal, false);
				// A favourite bucket keeps its star visible after hover ends.
				if (!mBucket.IsFavoriteBucket)
				{
					m_favoriteGo.SetActive(false);
				}
			}
        }
    }

    void updateState()
    {
        // Before Start the components and handlers are not ready, so the call is skipped; Start
        // calls updateState again.
        if (!isStarted) return;

        if (this.Bucket == null) return;

        // The star is shown only for favourite buckets that are not meta categories.
        if (!this.Bucket.IsMetaCategory && this.Bucket.IsFavoriteBucket)
        {
            this.m_favoriteGo.SetActive(true);
        }
        else
        {
            this.m_favoriteGo.SetActive(false);
        }

        this.buttonColor.SetState(SBButtonColor.State.Normal, false);

		// The button's disabled colour follows the favourite flag: favourites use the pressed
		// colour, and other buckets use the default colour.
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
    /// updateTile shows the material overlay only when ColorTile.MaterialSpriteName returns a
    /// sprite name for the bucket's StudioColor, and hides it when the result is null. It leaves
    /// everything unchanged when the bucket or its colour is null.
    /// </summary>
    void updateTile()
    {
        if (material_GO == null)
        {
            getComponents();
        }

        if (this.Bucket == null) return;

        StudioColor color = this.Bucket.StudioColor;
        if (color == null) return;

        // ColorPalette
        if (material_GO != null)
        {
            string materialSpriteName = ColorTile.MaterialSpriteName(color);
            if (materialSpriteName == null)
            {
                material_GO.SetActive(false);
            }
            else
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = materialSpriteName;
            }
        }
    }

    void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        textLabel = transform.Find("Label").GetComponent<UILabel>();
        colorTile = transform.Find("Sprite").GetComponent<UISprite>();
        material_GO = transform.Find("Material").gameObject;
		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
    }

    /// <summary>
    /// initEventHandler needs m_favoriteButton, so it must run after getComponents. Each click
    /// flips the checked state, copies it into the bucket, and adds the bucket to or removes it
    /// from the palette's favourites in Color mode.
    /// </summary>
    void initEventHandler()
    {
		EventDelegate.Add(m_favoriteButton.onClick, ()=>
		                   {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			this.Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if (this.Bucket.IsFavoriteBucket)
			{
				_brickPaletteInstance.AddToFavorite(mBucket, BuildingPaletteMode.Color);
			}
			else
			{
				_brickPaletteInstance.RemoveFromFavorite(mBucket, BuildingPaletteMode.Color);
			}
		});
		// Hovering the star is routed to OnHover, so the row keeps its hover look while the
		// pointer is over the star.
		m_favoriteGo.GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver)=>
		{
			OnHover(isOver);
		};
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

        updateState();
        updateTile();
    }
}
