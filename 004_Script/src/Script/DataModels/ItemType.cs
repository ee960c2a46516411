/*
 * Item kinds, implicitly numbered from Minifig at 0 to OriginalBox at 8.
 */
using UnityEngine;


namespace Script.DataModels
{
	public enum ItemType
	{
		Minifig,
		Part,
		Set, 
		Book, 
		Gear, 
		Catalog, 
		Instruction, 
		UnsortedLot,
		OriginalBox
	}
}
