/*
 * Keeps favourite colour codes, read from and written back to a comma-joined string; callers edit
 * MyFavoriteColors directly, then call Notify to raise the change event.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The colour palette's favourite colours, as LDraw colour codes joined by ','.
/// </summary>
public class ColorPalettePref
{
    public delegate void VoidDelegate();

    public event VoidDelegate onMyFavoriteColorsChanged;

    public List<int> MyFavoriteColors { get; } = new List<int>();

    public ColorPalettePref() { }

    public ColorPalettePref(string contents)
    {
        // Null or empty leaves the list empty; "4,15" gives 4 and 15.
        if (!string.IsNullOrEmpty(contents))
            MyFavoriteColors.AddRange(contents.Split(',').Select(int.Parse));
    }

    public void Notify() => onMyFavoriteColorsChanged?.Invoke();

    public override string ToString() => string.Join(",", MyFavoriteColors);
}
