/*
 * Matrix transforms keyed by string for a given parts database version, plus Initialize.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Services
{
    public interface IStudioPartRevisionInfoService
    {
        Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion);
        void Initialize();
    }
}
