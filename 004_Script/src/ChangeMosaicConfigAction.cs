/*
 * Undo entry that swaps a mosaic configuration between two serialized states. Undo reloads the old
 * string into the target config and redo loads the new one, each followed by NotifyChanged(true,
 * null).
 */
using UnityEngine;

public class ChangeMosaicConfigAction : UndoAction
{
    string m_oldConfigString;
    string m_newConfigString;
    MosaicConfig m_targetConfig;

    public ChangeMosaicConfigAction() : base()
    {
    }

    public ChangeMosaicConfigAction(MosaicConfig targetConfig, string oldConfigString, string newConfigString) : this()
    {
        m_targetConfig = targetConfig;
        m_oldConfigString = oldConfigString;
        m_newConfigString = newConfigString;
    }

    public override void undo()
    {
        m_targetConfig.InitByString(m_oldConfigString);
        m_targetConfig.NotifyChanged(true, null);
    }

    public override void redo()
    {
        m_targetConfig.InitByString(m_newConfigString);
        m_targetConfig.NotifyChanged(true, null);
    }
}
