/*
 * A plain data record for one part, holding its name, color code, a current-page flag and three
 * sizes (item, texture and label), all set by its constructor.
 */
using UnityEngine;

public class ColorGuidePartInfo
{
	// MARK: Public Fields

	public string partName;
	public int colorCode;
	public bool isForCurrentPage;
	public Vector2 itemSize;
	public Vector2 textureSize;
	public Vector2 labelSize;

	// MARK: Public Methods

	public ColorGuidePartInfo(string partName, int colorCode, bool isForCurrentPage, Vector2 itemSize, Vector2 textureSize, Vector2 labelSize)
	{
		this.partName = partName;
		this.colorCode = colorCode;
		this.isForCurrentPage = isForCurrentPage;
		this.itemSize = itemSize;
		this.textureSize = textureSize;
		this.labelSize = labelSize;
	}
}
