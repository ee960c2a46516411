using UnityEngine;

/// <summary>
/// T instance will be created on first-access if there's no instance in the <see cref="Resources.FindObjectsOfTypeAll{T}"/> 
/// The asset is not saved in the Asset database, and will be flushed out when we restart the editor
/// </summary>
public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
{
    /// <summary>
    /// The Unity null check also catches a destroyed instance, which is then looked up again.
    /// </summary>
    static T _instance;
    
    public static T Instance {
        get {
            if (!_instance)
            {
                // Picks up any already-loaded instance, including assets, before creating a new
                // one.
                T[] scriptableObjectList = Resources.FindObjectsOfTypeAll<T>();
                
                if (scriptableObjectList.Length > 0)
                {
                    _instance = scriptableObjectList [0];
                }
            }

            if (!_instance) {
                _instance = CreateInstance<T>();
                // DontSave keeps the created instance out of scenes and assets, so it is not
                // persisted.
                _instance.hideFlags = HideFlags.DontSave;
            }

            return _instance;
        }
    }
}
