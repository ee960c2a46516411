/*
 * Callback type that takes one DrawableElement and returns nothing.
 */
namespace PriviNex.PartUtils
{
    public delegate void DrawableElementDelegate(DrawableElement drawableElement);
}
