using System.IO;
using UnityEngine;

/// <summary>
/// Guards the stored preferences: init makes sure their folder exists before anything is saved.
/// </summary>
public static class SecurityPlayerPrefs
{
    public static void init()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
    }
}
