/*
 * Parameterless callback type, distinct from the global VoidDelegate of the same shape.
 */
namespace PriviNex.PartUtils
{
    public delegate void VoidDelegate();
}
