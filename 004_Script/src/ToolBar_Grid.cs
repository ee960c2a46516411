/*
 * Keeps a toolbar grid button and icon in step with the grid type stored in the preferences
 * config. Start fetches the button and collider, subscribes handleEvent to onChangedGridType, then
 * runs it once so the icon matches the current setting. OnDestroy removes the subscription. A
 * click writes the grid type back, and which type it writes depends on whether the plate label is
 * showing.
 */
using UnityEngine;

public class ToolBar_Grid : MonoBehaviour
{
	private BoxCollider boxCollider;

	private SBButton button;

	public GameObject m_plateLabelGo;

	public UISprite m_Sprite;

	/// <summary>
	/// Only Disabled turns the collider off, so the button stops receiving clicks. Every other
	/// state turns the collider back on before the button's look is updated.
	/// </summary>
	private void SetState(SBButtonColor.State state, bool immediate)
	{
		if (state == SBButtonColor.State.Disabled)
		{
			boxCollider.enabled = false;
		}
		else
		{
			boxCollider.enabled = true;
		}
		button.SetState(state, immediate);
	}

	private void getComponents()
	{
		button = GetComponent<SBButton>();
		boxCollider = GetComponent<BoxCollider>();
	}

	/// <summary>
	/// The plate label's visibility stands for the current variant. A visible label writes
	/// Medium_Plate and a hidden one writes Medium.
	/// </summary>
	private void OnClickItem()
	{
		if (m_plateLabelGo.activeSelf)
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
		}
		else
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
		}
	}

	/// <summary>
	/// Runs on every grid type change and always leaves the button Pressed. Medium_Plate shares the
	/// "grid-medium" sprite with Medium; only the plate label tells them apart. A type outside the
	/// four listed keeps the previous sprite.
	/// </summary>
	private void handleEvent()
	{
		SetState(SBButtonColor.State.Pressed, false);
		if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium_Plate)
		{
			m_plateLabelGo.SetActive(true);
			m_Sprite.spriteName = "grid-medium";
		}
		else
		{
			m_plateLabelGo.SetActive(false);
			if (Preferences.Instance.BelleMexConfig.GridType == GridType.Coarse)
			{
				m_Sprite.spriteName = "grid-coarse";
			}
			else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium)
			{
				m_Sprite.spriteName = "grid-medium";
			}
			else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Fine)
			{
				m_Sprite.spriteName = "grid-fine";
			}
		}
	}

	private void initEventHandler()
	{
		Preferences.Instance.BelleMexConfig.onChangedGridType += handleEvent;
	}

	private void OnDestroy()
	{
		Preferences.Instance.BelleMexConfig.onChangedGridType -= handleEvent;
	}

	/// <summary>
	/// getComponents must run first, because handleEvent reaches SetState, which uses boxCollider
	/// and button.
	/// </summary>
	private void Start()
	{
		getComponents();
		initEventHandler();
		handleEvent();
	}
}
