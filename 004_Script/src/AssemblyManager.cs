using Script.FlexibleElement;

/// <summary>
/// Knows which assembly part is being edited. Editing works on a copy of the assembly that the part
/// owns, made as for a flexible element.
/// </summary>
public class AssemblyManager : IAssemblyManager
{
    private LDrawPart _editingPart;

    public static AssemblyManager Instance { get; private set; }

    public AssemblyManager()
    {
        Instance = this;
    }

    public LDrawPart EditingPart
    {
        get => _editingPart;
        set {
            if (_editingPart == value)
                return;
            _editingPart = value;
            SubModelEditingManager.Instance?.NotifyEditingSubModelChanged();
        }
    }

    public LDrawPart generateNewAssemblyLDrawPart(LDrawPart part)
    {
        return FlexibleBrickManager.Instance.generateNewFlexibleLDrawPart(part);
    }
}
