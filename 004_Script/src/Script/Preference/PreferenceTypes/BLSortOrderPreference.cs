/*
 * Preference asset holding a BLSortOrderDTO, with its behaviour coming from PreferenceBase; the
 * attribute adds a Create menu entry.
 */
using Script.Preference.Framework;
using Studio.BFF.Model;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(BLSortOrderPreference))]
	public class BLSortOrderPreference : PreferenceBase<BLSortOrderDTO>
	{
	}
}
