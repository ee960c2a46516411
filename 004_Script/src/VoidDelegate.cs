/// <summary>
/// A global delegate that is distinct from PriviNex.PartUtils.VoidDelegate, even though both take
/// no arguments.
/// </summary>
public delegate void VoidDelegate();
