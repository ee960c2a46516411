/// <summary>
/// A face or an edge of a texture mesh, kept as indices into a shared vertex list.
/// </summary>
public interface IMesh
{
    void ChangeVertexIndex(int index, int newValue);

    void Invert();
}
