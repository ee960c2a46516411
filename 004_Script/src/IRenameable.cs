/// <summary>
/// Something the user can give a name of its own, such as a reference image.
/// </summary>
public interface IRenameable
{
    string CustomName { get; set; }
}
