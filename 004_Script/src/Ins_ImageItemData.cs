/*
 * Holds the placement and style of one image item: its depth, rectangle, rotation, flips, opacity,
 * image ID and image bytes. Each property setter stores a new value only when it differs from the
 * current one. It then fires one of three callbacks: depth goes to onComponentDepthChanged, image
 * bytes go to onDataChanged, and the other styled properties go to onStyleChanged. InitWithXml
 * reads an element's attributes and looks up the image bytes in the resources of the given
 * Ins_InsData. WriteToXML writes the same attribute names back, so the two match.
 */
using System;
using System.Xml;
using UnityEngine;

public class Ins_ImageItemData : Ins_IContentItemData
{
	public delegate void VoidDelegate();

	private byte[] m_cachedImageData;

	private Rect m_ContentRect;

	private bool m_isFliped_H;

	private bool m_isFliped_V;

	private float m_Rotation;

	public VoidDelegate onComponentDepthChanged;

	public VoidDelegate onDataChanged;

	public VoidDelegate onStyleChanged;

	/// <summary>
	/// Items start at depth -6 unless the XML or a setter changes it.
	/// </summary>
	private int m_Depth = -6;

	private float m_opacity = 1f;

	public int Depth
	{
		get
		{
			return m_Depth;
		}
		set
		{
			if (m_Depth != value)
			{
				m_Depth = value;
				NotifyComponenetDepthChanged();
			}
		}
	}

	public Rect ContentRect
	{
		get
		{
			return m_ContentRect;
		}
		set
		{
			if (m_ContentRect != value)
			{
				m_ContentRect = value;
				NotifyStyleChanged();
			}
		}
	}

	public float Rotation
	{
		get
		{
			return m_Rotation;
		}
		set
		{
			if (m_Rotation != value)
			{
				m_Rotation = value;
				NotifyStyleChanged();
			}
		}
	}

	public bool IsFliped_H
	{
		get
		{
			return m_isFliped_H;
		}
		set
		{
			if (m_isFliped_H != value)
			{
				m_isFliped_H = value;
				NotifyStyleChanged();
			}
		}
	}

	public bool IsFliped_V
	{
		get
		{
			return m_isFliped_V;
		}
		set
		{
			if (m_isFliped_V != value)
			{
				m_isFliped_V = value;
				NotifyStyleChanged();
			}
		}
	}

	public float Opacity
	{
		get
		{
			return m_opacity;
		}
		set
		{
			if (m_opacity != value)
			{
				m_opacity = value;
				NotifyStyleChanged();
			}
		}
	}

	public string ImageId { get; set; }

	public byte[] CachedImageData
	{
		get
		{
			return m_cachedImageData;
		}
		set
		{
			// Arrays are compared by reference, so assigning a different array with equal bytes
			// still fires onDataChanged.
			if (m_cachedImageData != value)
			{
				// A null array is logged as an exception, but it is still stored and announced.
				if (value == null)
				{
					Debug.LogException(new Exception("Setting image data to null on image item data."));
				}
				m_cachedImageData = value;
				NotifyDataChanged();
			}
		}
	}

	public Ins_SlotItemData ParentSlotItemData { get; set; }

	public Ins_ImageItemData()
	{
		m_ContentRect = default(Rect);
	}

	public Ins_ImageItemData(Ins_InsData insData, XmlElement xmlElement)
		: this()
	{
		InitWithXml(insData, xmlElement);
	}

	public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
	{
		int result;
		// Depth goes through its setter, so a parsed value that differs from the current one fires
		// onComponentDepthChanged. The remaining attributes are written straight to fields and
		// fire no style callback.
		if (int.TryParse(xmlElement.GetAttribute("depth"), out result))
		{
			Depth = result;
		}
		string[] array = xmlElement.GetAttribute("rect").Split(' ');
		// The rect needs exactly four space-separated numbers: "10 20 100 50" gives x 10, y 20,
		// width 100 and height 50. Any other count keeps the current rect, and a non-numeric part
		// makes float.Parse throw.
		if (array.Length == 4)
		{
			m_ContentRect = new Rect(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]), float.Parse(array[3]));
		}
		float result2;
		if (float.TryParse(xmlElement.GetAttribute("rotation"), out result2))
		{
			m_Rotation = result2;
		}
		bool result3;
		if (bool.TryParse(xmlElement.GetAttribute("fliped_H"), out result3))
		{
			m_isFliped_H = result3;
		}
		if (bool.TryParse(xmlElement.GetAttribute("fliped_V"), out result3))
		{
			m_isFliped_V = result3;
		}
		if (float.TryParse(xmlElement.GetAttribute("rotation"), out result2))
		{
			m_Rotation = result2;
		}
		if (float.TryParse(xmlElement.GetAttribute("opacity"), out result2))
		{
			m_opacity = result2;
		}
		// A missing imagePath attribute gives an empty ID. If the lookup fails, the error is
		// logged and CachedImageData keeps its previous value.
		ImageId = xmlElement.GetAttribute("imagePath");
		if (insData.ImageResources.TryGetImageData(ImageId, out var data))
		{
			CachedImageData = data;
			return;
		}
		Debug.LogException(new Exception("Image data for ID " + ImageId + " not found in the image resource dictionary."));
	}

	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		// Items without image bytes are skipped, so no Image element is written for them.
		if (CachedImageData != null)
		{
			XmlElement xmlElement = xmlDoc.CreateElement("Image");
			parentNode.AppendChild(xmlElement);
			xmlElement.SetAttribute("depth", Depth.ToString());
			// The values are written in the same space-separated order that InitWithXml splits and
			// parses.
			xmlElement.SetAttribute("rect", $"{ContentRect.x} {ContentRect.y} {ContentRect.width} {ContentRect.height}");
			xmlElement.SetAttribute("rotation", Rotation.ToString());
			xmlElement.SetAttribute("fliped_H", IsFliped_H.ToString());
			xmlElement.SetAttribute("fliped_V", IsFliped_V.ToString());
			xmlElement.SetAttribute("opacity", Opacity.ToString());
			xmlElement.SetAttribute("imagePath", ImageId);
		}
	}

	public void Reset()
	{
		// Depth, ImageId and the image bytes are left unchanged, and one style notification covers
		// all the reset values.
		m_opacity = 1f;
		m_isFliped_H = (m_isFliped_V = false);
		m_Rotation = 0f;
		m_ContentRect = default(Rect);
		NotifyStyleChanged();
	}

	public void NotifyDataChanged()
	{
		if (onDataChanged != null)
		{
			onDataChanged();
		}
	}

	public void NotifyComponenetDepthChanged()
	{
		if (onComponentDepthChanged != null)
		{
			onComponentDepthChanged();
		}
	}

	public void NotifyStyleChanged()
	{
		if (onStyleChanged != null)
		{
			onStyleChanged();
		}
	}

	public Ins_ImageItemData Clone()
	{
		// The object initializer writes private fields, so the copy fires no callbacks. It gets no
		// callbacks and no ParentSlotItemData, and it shares the same byte array. Its depth is one
		// higher, so -6 becomes -5.
		return new Ins_ImageItemData
		{
			ImageId = ImageId,
			m_cachedImageData = m_cachedImageData,
			m_ContentRect = m_ContentRect,
			m_Rotation = m_Rotation,
			m_isFliped_H = m_isFliped_H,
			m_isFliped_V = m_isFliped_V,
			m_opacity = m_opacity,
			m_Depth = m_Depth + 1
		};
	}
}
