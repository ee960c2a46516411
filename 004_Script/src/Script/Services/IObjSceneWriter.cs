/*
 * Contract for writing the scene to an OBJ file at a path, with a transform matrix and optional
 * progress reporting.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using Script.Supports;

namespace Script.Services
{
	public interface IObjSceneWriter
	{
		UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform, IProgress<BasicProgressData> progress = null);
	}
}
