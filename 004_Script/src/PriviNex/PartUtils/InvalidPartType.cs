/*
 * Two invalid part reasons: Undetermined is 0 and InvalidMoldColor is 1.
 */
namespace PriviNex.PartUtils
{
    public enum InvalidPartType
    {
        Undetermined,
        InvalidMoldColor    
    }
}
