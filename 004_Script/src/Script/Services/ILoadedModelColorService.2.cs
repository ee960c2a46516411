using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Script.Services
{
	public interface ILoadedModelColorService
	{
		/// <summary>
		/// Has only a getter, so the list can't be replaced through this interface.
		/// </summary>
		List<int> CurrentColors {get;}

	}
}
