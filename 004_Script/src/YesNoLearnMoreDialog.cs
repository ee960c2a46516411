/*
 * Adds a Learn More button to YesNoDialog that raises OnLearnMore without closing the dialog.
 */
using UnityEngine;

public class YesNoLearnMoreDialog : YesNoDialog
{
	public event System.Action OnLearnMore;

	[SerializeField]
	private UIButton _buttonLearnMore;

	private void OnClickLearnMore()
	{
		OnLearnMore?.Invoke();
	}

	protected override void InitEventHandler()
	{
		base.InitEventHandler();
		
		EventDelegate.Add(
			_buttonLearnMore.onClick,
			OnClickLearnMore);
	}
}
