/*
 * Adds a "don't show again" toggle to YesNoDialog: each click flips the checkbox and reports its
 * new state through OnClickDontShowAgain, leaving the dialog open.
 */
using UnityEngine;

public class YesNoDialogWithDontShowAgainCheckBox : YesNoDialog
{
	public event System.Action<bool> OnClickDontShowAgain;

	[SerializeField]
	private SBButton _buttonDontShowAgain;
	
	private void HandleClickDontShowAgain()
	{
		_buttonDontShowAgain.IsChecked = !_buttonDontShowAgain.IsChecked;

		OnClickDontShowAgain?.Invoke(_buttonDontShowAgain.IsChecked);
	}

	protected override void InitEventHandler()
	{
		base.InitEventHandler();

		EventDelegate.Add(_buttonDontShowAgain.onClick,
			HandleClickDontShowAgain);

	}
}
