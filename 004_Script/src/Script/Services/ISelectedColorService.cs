/*
 * Holds the current LDraw color code, changed through SelectColor.
 */
namespace Script.Services
{
	public interface ISelectedColorService
	{		
		int SelectedLDrawColor { get; }

		void SelectColor(int colorCode );

	}
}
