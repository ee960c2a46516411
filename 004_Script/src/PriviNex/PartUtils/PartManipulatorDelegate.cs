/*
 * Callback type that takes one PartManipulator and returns nothing.
 */
namespace PriviNex.PartUtils
{
    public delegate void PartManipulatorDelegate(PartManipulator partManipulator);
}
