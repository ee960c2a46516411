/*
 * Swaps a sprite between two frames each time more than one second of frame time builds up while
 * the component is enabled.
 */
using UnityEngine;

public class HomeScreen_LoadingImage : MonoBehaviour {

	public UISprite m_Sprite;

	float dt;
	const int TimeDuration = 1;


	void OnEnable(){
		// Resetting here gives each enable a full second before the first swap.
		dt = 0f;
	}

	// Update is called once per frame
	void Update () {
		dt += Time.deltaTime;
		if( dt > TimeDuration  ){
			// Resetting to zero drops any time beyond the second; any sprite name other than these
			// two switches to the first frame.
			dt = 0f;
			if( m_Sprite.spriteName == "search_minifig_1_200x160-px"){
				m_Sprite.spriteName = "search_minifig_2_200x160-px";
			}else{
				m_Sprite.spriteName = "search_minifig_1_200x160-px";
			}
		}
	}
}
