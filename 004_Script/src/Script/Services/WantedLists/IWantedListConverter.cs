/*
 * Builds a named wanted list from a whole LDraw model, from a list of parts, or from parts paired
 * with explicit quantities.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using DM=Script.DataModels;
using Zenject;
using ItemType = Script.DataModels.ItemType;

namespace Script.Services.WantedLists
{
	public interface IWantedListConverter
	{
		public DataModels.WantedList ConvertToWantedList(LDrawModel model, string name);
		public DataModels.WantedList ConvertToWantedList( List<LDrawPart> parts, string name );
		public DataModels.WantedList ConvertToWantedList(Dictionary<LDrawPart,int> partQuantities, string name );
	}
}
