/*
 * Keeps four popup filter menus on the home screen gallery in step with the injected gallery
 * preferences. When one item is picked in a popup, its text is mapped to an enum value and written
 * to the matching preference. At start, the stored preferences are mapped back to label text, so
 * the strings in the handlers and in InitComponent must match for the round trip to work. Each
 * time the preferences raise FiltersChanged, the popups are laid out again right to left by the
 * printed width of their text. Init must run before Start, because Start and every handler read
 * _homeScreenGalleryPreferences.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Script.Preference.Framework;
using Script.Preference;
using Studio.NorveVik.Enums.Gallery;


public class HomeScreen_Filters : MonoBehaviour {



	/// <summary>
	/// Set only by Init and read by every handler, by InitComponent and by Start, so it must be
	/// assigned before Start runs.
	/// </summary>
	IHomeScreenGalleryPreferences _homeScreenGalleryPreferences;

	
	/// <summary>
	/// Click sources for the popup roots below; each one toggles only its own popup.
	/// </summary>
	public UIEventListener m_Listener_Category;
	public UIEventListener m_Listener_Sort;
	public UIEventListener m_Listener_Period;
	public UIEventListener m_Listener_DisplayFilter;

	/// <summary>
	/// Each popup root also carries the UILabel that InitComponent fills and HandleAlignFilters
	/// measures and moves.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Category;
	public SBPopupListRoot m_PopUpRoot_Sort;
	public SBPopupListRoot m_PopUpRoot_Period;
	public SBPopupListRoot m_PopUpRoot_DisplayFilter;

	

	/// <summary>
	/// Empty and multiple selections are ignored, so only a single item is mapped. Matching uses
	/// OriginalText, so a menu entry whose text differs from these cases falls to the default
	/// branch. The category is stored as the enum name string; for example, "Mecha" stores
	/// "Machine".
	/// </summary>
	void HandleSelectingCategoryItem( List<SBMenuItem> selectingItems ){
		if( selectingItems.Count != 1 )
			return;
		SBMenuItem item = selectingItems[0];

		IPreference<string> gcategoryfilter = _homeScreenGalleryPreferences.CategoryFilter;

		switch( item.OriginalText ){
		case "Staff picks":
			gcategoryfilter.Value = CategoryFilter.FeatureDesign.ToString();
			break;
					
		case "Popular":
			gcategoryfilter.Value = CategoryFilter.TotalPopular.ToString();
			break;
			
		case "Vehicle":
			gcategoryfilter.Value = CategoryFilter.Vehicle.ToString();
			break;
			
		case "Military":
			gcategoryfilter.Value = CategoryFilter.Military.ToString();
			break;
			
		case "Space":
			gcategoryfilter.Value = CategoryFilter.Space.ToString();
			break;

		case "Mecha":
			gcategoryfilter.Value = CategoryFilter.Machine.ToString();
			break;
					
		case "Building":
			gcategoryfilter.Value = CategoryFilter.Building.ToString();
			break;
			
		case "Animal":
			gcategoryfilter.Value = CategoryFilter.Animal.ToString();
			break;
			
		case "Character":
			gcategoryfilter.Value = CategoryFilter.Character.ToString();
			break;
			
		case "Seasonal":
			gcategoryfilter.Value = CategoryFilter.Seasonal.ToString();
			break;
			
		case "Life":
			gcategoryfilter.Value = CategoryFilter.Life.ToString();
			break;
			
		case "Misc":
			gcategoryfilter.Value = CategoryFilter.Misc.ToString();
			break;

			case "AFOL Designer Program":
			gcategoryfilter.Value = CategoryFilter.OfficialDesigner.ToString();
			break;

		default:
			// Writes back the value already stored, so the preference keeps its current category.
			gcategoryfilter.Value = _homeScreenGalleryPreferences.CategoryFilter.Value;
			break;
		}
	}
	/// <summary>
	/// Follows the same single-item rule as the category handler, but stores the SortType enum
	/// value itself rather than its name.
	/// </summary>
	void HandleSelectingSortTypeItem( List<SBMenuItem> selectingItems ){
		if( selectingItems.Count != 1 )
			return;
		SBMenuItem item = selectingItems[0];

		IPreference<SortType> sortTypeFilter = _homeScreenGalleryPreferences.SortType;

		switch( item.OriginalText ){
		case "Total likes":
			sortTypeFilter.Value = SortType.TotalLikes;
			break;
			
		case "Views":
			sortTypeFilter.Value = SortType.Views;
			break;
			
		case "Downloads":
			sortTypeFilter.Value = SortType.Downloads;
			break;
			
		case "Recently liked":
			sortTypeFilter.Value = SortType.RecentlyLiked;
			break;
			
		case "Publish date":
			sortTypeFilter.Value = SortType.PublishDate;
			break;
			
		default:
			sortTypeFilter.Value = _homeScreenGalleryPreferences.SortType.Value;
			break;
		}
	}
	/// <summary>
	/// "Any time" maps to PublishedFilter.NotSet; the other entries select Day, Week or Month.
	/// </summary>
	void HandleSelectingPeriodItem( List<SBMenuItem> selectingItems ){
		if( selectingItems.Count != 1 )
			return;
		SBMenuItem item = selectingItems[0];

		IPreference<PublishedFilter> publishedFilter = _homeScreenGalleryPreferences.PublishDateFilter;

		switch( item.OriginalText ){
		case "Any time":
			publishedFilter.Value = PublishedFilter.NotSet;
			break;
			
		case "Past 24 hours":
			publishedFilter.Value = PublishedFilter.Day;
			break;
			
		case "Past week":
			publishedFilter.Value = PublishedFilter.Week;
			break;
			
		case "Past month":
			publishedFilter.Value = PublishedFilter.Month;
			break;
			
		default:
			publishedFilter.Value = _homeScreenGalleryPreferences.PublishDateFilter.Value;
			break;
		}
	}
	/// <summary>
	/// "All designs" maps to VisibilityFilter.NotSet; the other two entries select ForDisplay or
	/// Downloadable.
	/// </summary>
	void HandleSelectingDisplayItem( List<SBMenuItem> selectingItems ){
		if( selectingItems.Count != 1 )
			return;
		SBMenuItem item = selectingItems[0];

		IPreference<VisibilityFilter> visibleFilter = _homeScreenGalleryPreferences.VisibilityFilter;

		switch( item.OriginalText ){
		case "All designs":
			visibleFilter.Value = VisibilityFilter.NotSet;
			break;
			
		case "For display only":
			visibleFilter.Value = VisibilityFilter.ForDisplay;
			break;
			
		case "Downloadable":
			visibleFilter.Value = VisibilityFilter.Downloadable;
			break;

		default:
			visibleFilter.Value = _homeScreenGalleryPreferences.VisibilityFilter.Value;
			break;
		}


	}
	/// <summary>
	/// Sets each popup label to the text for the stored preference, the reverse of the four
	/// handlers. An enum value that has no case here, such as CategoryFilter.All, leaves the
	/// label's existing text unchanged.
	/// </summary>
	void InitComponent(){
		UILabel l = null;
		// A stored string that is not a CategoryFilter name falls back to All, which has no case
		// below, so the category label keeps whatever text it already shows.
		switch( System.Enum.TryParse(_homeScreenGalleryPreferences.CategoryFilter.Value, out CategoryFilter categoryFilter) ? categoryFilter : CategoryFilter.All ){
		case CategoryFilter.TotalPopular:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Popular";
			break;
			
		case CategoryFilter.Vehicle:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Vehicle";
			break;
			
		case CategoryFilter.Military:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Military";
			break;
			
		case CategoryFilter.Space:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Space";
			break;

		case CategoryFilter.Machine:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Mecha";
			break;
					
		case CategoryFilter.Building:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Building";
			break;
			
		case CategoryFilter.Animal:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Animal";
			break;
			
		case CategoryFilter.Character:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Character";
			break;
			
		case CategoryFilter.Seasonal:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Seasonal";
			break;
			
		case CategoryFilter.Life:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Life";
			break;
			
		case CategoryFilter.Misc:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Misc";
			break;


		case CategoryFilter.FeatureDesign:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "Staff picks";
			break;

			case CategoryFilter.OfficialDesigner:
			l = m_PopUpRoot_Category.GetComponent<UILabel>();
			l.text = "AFOL Designer Program";
			break;

		default:
			break;

		}
		//=================================
		l = m_PopUpRoot_Sort.GetComponent<UILabel>();
		// For sort, period and display, the label is fetched before the switch, but the default
		// branches still leave its text unchanged.
		switch( _homeScreenGalleryPreferences.SortType.Value ){
		case SortType.TotalLikes:
			l.text = "Total likes";
			break;
			
		case SortType.Views:
			l.text = "Views";
			break;
			
		case SortType.Downloads:
			l.text = "Downloads";
			break;
			
		case SortType.RecentlyLiked:
			l.text = "Recently liked";
			break;
			
		case SortType.PublishDate:
			l.text = "Publish date";
			break;
			
		default:
			break;
		}
		//=================================
		l = m_PopUpRoot_Period.GetComponent<UILabel>();
		switch( _homeScreenGalleryPreferences.PublishDateFilter.Value ){
		case PublishedFilter.NotSet:
			l.text = "Any time";
			break;
			
		case PublishedFilter.Day:
			l.text = "Past 24 hours";
			break;
			
		case PublishedFilter.Week:
			l.text = "Past week";
			break;
			
		case PublishedFilter.Month:
			l.text = "Past month";
			break;
			
		default:
			break;
		}
		//=================================
		l = m_PopUpRoot_DisplayFilter.GetComponent<UILabel>();
		switch( _homeScreenGalleryPreferences.VisibilityFilter.Value ){
		case VisibilityFilter.NotSet:
			l.text = "All designs";
			break;
			
		case VisibilityFilter.ForDisplay:
			l.text = "For display only";
			break;
			
		case VisibilityFilter.Downloadable:
			l.text = "Downloadable";
			break;
			
		default:
			break;
		}
	}
	/// <summary>
	/// Lays the popups out in a row that grows leftwards. The display filter stays in place, and
	/// each next popup's x is the previous x minus that label's printed width minus 40, rounded.
	/// With xx starting at -20 and a display label 60 wide, Period goes to -120; if Period is 80
	/// wide, Sort goes to -240. Each label's BoxCollider is sized to its text width plus 20, 12
	/// high, and centred 10 to the right of the label centre.
	/// </summary>
	void HandleAlignFilters(){
		
		int xx = -20;
		UILabel l = m_PopUpRoot_DisplayFilter.GetComponent<UILabel>();
		// ProcessText runs only for this first label. UpdateNGUIText loads the label's settings
		// into the shared NGUIText state that CalculatePrintedSize reads, so it must come before
		// each measurement.
		l.ProcessText();
		l.UpdateNGUIText();
		Vector2 v = NGUIText.CalculatePrintedSize( l.text );
		l.GetComponent<BoxCollider>().center = l.localCenter + new Vector3(10,0,0);
		l.GetComponent<BoxCollider>().size = new Vector3( v.x + 20, 12, 0);
		
		// xx carries the running left edge; only the x of each moved transform changes, and its y
		// and z are kept.
		xx = Mathf.RoundToInt( xx - v.x - 40 );
		m_PopUpRoot_Period.transform.localPosition = new Vector3(xx,m_PopUpRoot_Period.transform.localPosition.y,m_PopUpRoot_Period.transform.localPosition.z );
		l = m_PopUpRoot_Period.GetComponent<UILabel>();
		l.UpdateNGUIText();
		v = NGUIText.CalculatePrintedSize( l.text );
		l.GetComponent<BoxCollider>().center = l.localCenter + new Vector3(10,0,0);
		l.GetComponent<BoxCollider>().size = new Vector3( v.x + 20, 12, 0);
		
		xx = Mathf.RoundToInt( xx - v.x - 40 );
		m_PopUpRoot_Sort.transform.localPosition = new Vector3(xx,m_PopUpRoot_Sort.transform.localPosition.y,m_PopUpRoot_Sort.transform.localPosition.z );
		l = m_PopUpRoot_Sort.GetComponent<UILabel>();
		l.UpdateNGUIText();
		v = NGUIText.CalculatePrintedSize( l.text );
		l.GetComponent<BoxCollider>().center = l.localCenter + new Vector3(10,0,0);
		l.GetComponent<BoxCollider>().size = new Vector3( v.x + 20, 12, 0);
		
		xx = Mathf.RoundToInt( xx - v.x - 40 );
		m_PopUpRoot_Category.transform.localPosition = new Vector3(xx,m_PopUpRoot_Category.transform.localPosition.y,m_PopUpRoot_Category.transform.localPosition.z );
		l = m_PopUpRoot_Category.GetComponent<UILabel>();
		l.UpdateNGUIText();
		v = NGUIText.CalculatePrintedSize( l.text );
		l.GetComponent<BoxCollider>().center = l.localCenter + new Vector3(10,0,0);
		l.GetComponent<BoxCollider>().size = new Vector3( v.x + 20, 12, 0);
		
	}
	//========================about init event========================
	void Start(){
		// Selection events write the preferences, while the listener clicks below only show or
		// hide the popups.
		m_PopUpRoot_Category.onSelectMenuItemWithHistory += HandleSelectingCategoryItem;
		m_PopUpRoot_Sort.onSelectMenuItemWithHistory += HandleSelectingSortTypeItem;
		m_PopUpRoot_Period.onSelectMenuItemWithHistory += HandleSelectingPeriodItem;
		m_PopUpRoot_DisplayFilter.onSelectMenuItemWithHistory  += HandleSelectingDisplayItem;

		// Each click toggles the popup: an open popup hides and a closed one shows.
		m_Listener_Category.onClick +=  ( GameObject obj )=>{ 
				if( m_PopUpRoot_Category.isOpen )
					m_PopUpRoot_Category.Hide();
				else
					m_PopUpRoot_Category.Show();
			};
		m_Listener_Sort.onClick += (GameObject obj )=>{ 
				if( m_PopUpRoot_Sort.isOpen )
					m_PopUpRoot_Sort.Hide();
				else
					m_PopUpRoot_Sort.Show();
			};
		m_Listener_Period.onClick += (GameObject obj )=>{ 
				if( m_PopUpRoot_Period.isOpen )
					m_PopUpRoot_Period.Hide();
				else
					m_PopUpRoot_Period.Show();
			};
		m_Listener_DisplayFilter.onClick += (GameObject obj )=>{ 
				if( m_PopUpRoot_DisplayFilter.isOpen )
					m_PopUpRoot_DisplayFilter.Hide();
				else
					m_PopUpRoot_DisplayFilter.Show();
			};

		// Only the layout reruns on FiltersChanged; label text is not reread from the preferences
		// here.
		_homeScreenGalleryPreferences.FiltersChanged += HandleAlignFilters;

		// InitComponent must run before HandleAlignFilters, because the layout measures the text
		// it sets.
		InitComponent();
		HandleAlignFilters();
	}

	private void OnDestroy()
	{
		// Removes the subscription held by the preferences object, so it no longer calls into this
		// destroyed component.
		_homeScreenGalleryPreferences.FiltersChanged -= HandleAlignFilters;
	}

	

	/// <summary>
	/// Zenject calls this injection method with the bound IHomeScreenGalleryPreferences; Start
	/// depends on it having run.
	/// </summary>
	[Inject]
	public void Init( IHomeScreenGalleryPreferences homeScreenGalleryPreferences)
	{
		_homeScreenGalleryPreferences = homeScreenGalleryPreferences;
	}
}
