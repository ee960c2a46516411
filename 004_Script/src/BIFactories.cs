/*
 * Describes rectangular bricks and the state of a search over a grid of them. BrickInfo holds a
 * brick's size, position, rotation and flags, and builds a per-row bitmask of its footprint the
 * first time it is asked. WorkInfo bundles an int-keyed brick map with a start position, a wall
 * total and a depth, packing the x and y of the position into one int. Import3DModelDialog_Factory
 * is an empty Zenject placeholder factory for the dialog type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Object = System.Object;

public class BrickInfo
{
	public BrickInfo() { }

	public BrickInfo(string name, int sizeX, int sizeY, bool isCorner = false)
	{
		partName = name;
		SizeX = sizeX;
		SizeY = sizeY;
		IsCorner = isCorner;
	}
	
	public string partName { get; set; }

	public int Rotation;

	public float posX { get; set; }
	public float posY { get; set; }
	public float posZ { get; set; }

	/// <summary>
	/// Perimeter-style count taken as the sum of both sides; a 2 by 3 brick gives 5.
	/// </summary>
	public int NumOfWall
	{
		get { return SizeX + SizeY; }
	}
    
	public int SizeX { get; set; }
    
	public bool IsCorner { get; set; }
	
	public int SizeY { get; set; }
	
	private int[] signature = null;

	/// <summary>
	/// Each of the SizeY rows gets a mask with the lowest SizeX bits set, so SizeX 3 and SizeY 2
	/// give {7, 7}. The array is built on first read and cached, so it keeps the sizes from that
	/// moment.
	/// </summary>
	public int[] Signature
	{
		get
		{
			if (signature == null)
			{
				signature = new int[SizeY];
				for (int y = 0; y < SizeY; y++)
				{
					for (int x = 0; x < SizeX; x++)
					{
						signature[y] += (1 << x);
					}
				}
			}

			return signature;
		}
	}
	
	public int numOfConnectedBricks = -1;
	
	public bool isConnectedToChunk
	{
		get { return false; }
	}

	public bool isUsed { get; set; }
	
	public bool isInTheSky { get; set; }

	public bool IsRotated
	{
		get { return Rotation != 0; }
	}
	
	public List<Vector3Int> PosesPosList = new List<Vector3Int>();
	/// <summary>
	/// Copies name, sizes, position, rotation and corner flag only; the copy starts with an empty
	/// PosesPosList, false flags and numOfConnectedBricks of -1.
	/// </summary>
	public BrickInfo Clone()
	{
		return new BrickInfo { partName = partName, SizeX = SizeX, SizeY = SizeY, posX = posX, posY = posY, posZ = posZ, Rotation = Rotation, IsCorner = IsCorner };
	}
}

internal class WorkInfo
{
	public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startPosX, int startPosY, int totalNumOfWall, int depth)
	{
		BrickWorld = brickWorld;
		StartPos   = EncodePos(startPosX, startPosY);
		TotalWall  = totalNumOfWall;
		Depth      = depth;
	}

	public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startPos, int totalNumOfWall, int depth)
	{
		BrickWorld = brickWorld;
		StartPos = startPos;
		TotalWall = totalNumOfWall;
		Depth = depth;
	}

	public int Depth { get; set; }
	
	public Dictionary<int, BrickInfo> BrickWorld { get; set; }
	
	public int StartPos { get; set; }
	
	public int TotalWall { get; set; }

	public List<BrickInfo> childBrickInfoList = null;

	public void GetStartPos(out int x, out int z)
	{
		DecodePos(StartPos, out x, out z);
	}
	
	/// <summary>
	/// x goes above the low 10 bits and y fills them, so y must stay within 0..1023 to decode back;
	/// (3, 5) encodes to 3 * 1024 + 5 = 3077.
	/// </summary>
	public static int EncodePos(int x, int y)
	{
		return (x << 10) + y;
	}

	/// <summary>
	/// Reverses EncodePos: 3077 &gt;&gt; 10 gives x = 3 and 3077 &amp; 0x3FF gives y = 5.
	/// </summary>
	public static void DecodePos(int value, out int x, out int y)
	{
		x = value >> 10;
		y = value & 0x3FF;
	}
}

public class Import3DModelDialog_Factory : PlaceholderFactory<Import3DModelDialog>
{
}
