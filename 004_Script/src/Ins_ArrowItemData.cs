/*
 * Holds the data of one arrow item: a polyline of points plus start and end head styles,
 * thickness, color, rotation, depth and visibility. Property setters ignore unchanged values and
 * otherwise raise onDataChanged, or onComponentDepthChanged for depth, so views listen for these
 * events. Any change to the points recomputes ContentRect as their bounding box. The item is read
 * from and written to an XML element named Arrow with culture-independent numbers, and can be
 * cloned one depth step above the source.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Ins_ArrowItemData : Ins_IContentItemData
{
	public const string NodeName = "Arrow";
	public delegate void VoidDelegate();
	public VoidDelegate onDataChanged;
	public VoidDelegate onComponentDepthChanged;
    
	List<Vector2> m_pointList = new List<Vector2>();
    
	private     int   m_Depth        = -40;
	private Rect  m_ContentRect;
	private float m_rotation = 0;
	private     bool  m_IsVisible = true;
	private Ins_StyleHelper.ArrowStyleT m_startStyle;
	private Ins_StyleHelper.ArrowStyleT m_endStyle;
	private int m_thickness;
	private Color m_color;
    
	// Constructor
	public Ins_ArrowItemData()
	{
		m_ContentRect = new Rect();
		m_startStyle      = Ins_StyleHelper.ArrowStyleT.NoHeads;
		m_endStyle        = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
		m_color   = Color.black;
		m_thickness = 4;

		// 기본 2Point
		m_pointList.Add(new Vector2(-100, 50));
		// The two default points give a ContentRect of (-100, -50, 200, 100).
		m_pointList.Add(new Vector2(100, -50));
		RecalcuteContentRect();
	}

	public Ins_ArrowItemData(Ins_InsData insData, System.Xml.XmlElement xmlElement)
	{
		m_ContentRect = new Rect();
		m_startStyle      = Ins_StyleHelper.ArrowStyleT.NoHeads;
		m_endStyle        = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
		m_color   = Color.black;
		m_thickness = 4;

		// Unlike the default constructor this adds no default points, so the point list holds only
		// what the XML provides.
		InitWithXml(insData, xmlElement);
	}

	public Ins_SlotItemData ParentSlotItemData { get; set; }
    
	public void NotifyDataChanged() {
		if (onDataChanged != null)
			onDataChanged();
	}

	public void NotifyComponenetDepthChanged() {
		if (onComponentDepthChanged != null)
			onComponentDepthChanged();
	}
    
	/// <summary>
	/// Changing depth raises the depth event rather than onDataChanged.
	/// </summary>
	public int Depth { get { return m_Depth; } set { if ( m_Depth == value) { return; } m_Depth = value; NotifyComponenetDepthChanged(); } }

	public Rect ContentRect {
		get {
			return m_ContentRect; // Make copy
		}
	}

	public bool IsVisible {
		get {
			return m_IsVisible;
		}
		set {
			if ( m_IsVisible == value ) { return; }
			m_IsVisible = value;
			NotifyDataChanged();
		}
	}

	public float Rotation { get { return m_rotation; } set { if (m_rotation == value) { return; } m_rotation = value; NotifyDataChanged();} } //Unit:Radian
	public Ins_StyleHelper.ArrowStyleT StartStyle { get { return m_startStyle; } set { if (m_startStyle == value) { return; } m_startStyle = value; NotifyDataChanged(); } }
	public Ins_StyleHelper.ArrowStyleT EndStyle { get { return m_endStyle; } set { if (m_endStyle == value) { return; } m_endStyle = value; NotifyDataChanged();} }
	public int Thickness { get { return m_thickness; } set { if (m_thickness == value) { return; } m_thickness = value; NotifyDataChanged();} }
	public Color Color { get { return m_color; } set { if (m_color == value) { return; } m_color = value; NotifyDataChanged(); } }

	public List<Vector2> PointList
	{
		get
		{
			return m_pointList;
		}
		set
		{
			// A list equal by reference, or of the same length with equal points in order, causes
			// no recompute or notification. Otherwise the given list is kept as is, not copied, so
			// later edits to it by the caller bypass both.
			if (m_pointList == value) {
				return;
			}
			if (m_pointList.Count == value.Count) {
				bool ok = true;
				for (int n = 0; n < m_pointList.Count; n++) {
					if (m_pointList[n].Equals(value[n]) == false) {
						ok = false;
						break;
					}
				}
				if (ok) {
					return;
				}
			}
			m_pointList = value;
			RecalcuteContentRect();
			NotifyDataChanged();
		}
	}

	/// <summary>
	/// RemoveAt then Insert at the same index replaces the point in place; an index outside the
	/// list throws before anything changes.
	/// </summary>
	public void ReplacePoint(int index, Vector2 point) {
		m_pointList.RemoveAt(index);
		m_pointList.Insert(index, point);
		RecalcuteContentRect();
		NotifyDataChanged();
	}

	public void MovePoint(int index, Vector2 diff) {
		// Vector2 is a struct, so this reads the element, adds diff and writes it back through the
		// list indexer.
		m_pointList[index] += diff;
		RecalcuteContentRect();
		NotifyDataChanged();
	}

	/// <summary>
	/// Bounding box of all points; for (-100, 50) and (100, -50), minX -100, maxX 100, minY -50,
	/// maxY 50 give Rect(-100, -50, 200, 100). An empty list gives a zero rect.
	/// </summary>
	void RecalcuteContentRect()
	{
		if (m_pointList.Count == 0) {
			m_ContentRect = new Rect();
			return;
		}

		float minX, maxX, minY, maxY;
		minX = maxX = m_pointList[0].x;
		minY = maxY = m_pointList[0].y;

		for (int n = 1; n < m_pointList.Count; n++) {
			minX = Mathf.Min(minX, m_pointList[n].x);
			maxX = Mathf.Max(maxX, m_pointList[n].x);
			minY = Mathf.Min(minY, m_pointList[n].y);
			maxY = Mathf.Max(maxY, m_pointList[n].y);
		}
		m_ContentRect = new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	public List<Vector2> CreateShiftedPointList(Vector2 delta)
	{
		List<Vector2> pointList = new List<Vector2>();
		for (int n = 0; n < m_pointList.Count; n++) {
			pointList.Add( m_pointList[n] + delta);
		}
		return pointList;
	}

	public void ShiftPoints(Vector2 delta)
	{
		// Goes through the PointList setter, so a zero delta yields an equal list and no
		// notification.
		this.PointList = CreateShiftedPointList(delta);
	}

	/// <summary>
	/// The loop body runs exactly once. Each attribute is applied only when present and parsable,
	/// otherwise the constructor default stays. Depth goes through the property and can raise the
	/// depth event.
	/// </summary>
	public void InitWithXml(Ins_InsData insData, System.Xml.XmlElement xmlElement)
	{
		string[] comps;
		for (;;) {
			int depth;
			if (int.TryParse(xmlElement.GetAttribute("Depth"), out depth)) {
				this.Depth = depth;
			}

			comps = xmlElement.GetAttribute("Rect").Split(new char[] {' '});
			if (comps.Length == 4) {
				// This rect is always overwritten by the recompute after the loop, becoming the
				// points' bounding box, or zero when no points were read.
				m_ContentRect = new Rect(ParseFloat(comps[0]), ParseFloat(comps[1]), ParseFloat(comps[2]), ParseFloat(comps[3]));
			}

			float alpha;
			if (float.TryParse(xmlElement.GetAttribute("Rotation").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out alpha)) {
				m_rotation = alpha;
			}

			try {
				// Enum.Parse throws on an empty or unknown name; the catch leaves the default head
				// style.
				m_startStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("StartStyle"));
			} catch {
				// fail to parse/convert
			}

			try {
				m_endStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("EndStyle"));
			} catch {
				// fail to parse/convert
			}

			if (int.TryParse(xmlElement.GetAttribute("Thickness"), out depth)) {
				m_thickness = depth;
			}

			comps = xmlElement.GetAttribute("Color").Split(new char[] {' '});
			if (comps.Length == 3) {
				// The three-component Color constructor sets alpha to 1, so alpha is neither read
				// nor written.
				m_color = new Color(ParseFloat(comps[0]), ParseFloat(comps[1]), ParseFloat(comps[2]));
			}

			comps = xmlElement.GetAttribute("PointList").Split(new char[] {' '});
			// At least four tokens are needed, meaning two points; an odd trailing token is
			// dropped by the integer division, so five tokens give two points. Points are appended
			// to the existing list.
			if (comps.Length >= 4) {
				for (int n = 0; n < (comps.Length / 2); n++) {
					Vector2 point = new Vector2(ParseFloat(comps[n * 2 + 0]), ParseFloat(comps[n * 2 + 1]));
					m_pointList.Add(point);
				}
			}

			break;
		}
		RecalcuteContentRect();
	}

	// Files written on a system with a comma decimal separator hold commas; they are read alike.
	private static float ParseFloat(string s)
	{
		// Throws FormatException on a token that is not a number, which stops InitWithXml partway.
		return float.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
	}
    
	public void WriteToXML(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode parentNode)
	{
		System.Xml.XmlElement xmlEle = xmlDoc.CreateElement(NodeName);

		parentNode.AppendChild(xmlEle);

		xmlEle.SetAttribute("Depth", this.Depth.ToString());
		// Numbers are written with a dot, whatever the system's culture.
		xmlEle.SetAttribute("Rect", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", this.ContentRect.x, this.ContentRect.y, this.ContentRect.width, this.ContentRect.height));
		xmlEle.SetAttribute("Rotation", this.Rotation.ToString(CultureInfo.InvariantCulture));
		xmlEle.SetAttribute("StartStyle", this.StartStyle.ToString());
		xmlEle.SetAttribute("EndStyle", this.EndStyle.ToString());
		xmlEle.SetAttribute("Thickness", this.Thickness.ToString());
		xmlEle.SetAttribute("Color", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", this.Color.r, this.Color.g, this.Color.b));

		{
			// Points are written as space-separated x y pairs, e.g. "-100 50 100 -50", matching
			// what InitWithXml parses.
			string pointListString = "";
			foreach (Vector2 point in this.m_pointList) {
				if (pointListString.Length > 0) { pointListString += " "; }
				pointListString += point.x.ToString(CultureInfo.InvariantCulture) + " " + point.y.ToString(CultureInfo.InvariantCulture);
			}
			xmlEle.SetAttribute("PointList", pointListString);
		}
	}

	public Ins_ArrowItemData Clone()
	{
		// The object initializer runs the default constructor first, then replaces its two default
		// points and rect with copies of this item's. Depth is one more than the source's.
		// IsVisible, ParentSlotItemData and event subscribers are not carried over.
		return new Ins_ArrowItemData {
			m_ContentRect = m_ContentRect,
			m_rotation = m_rotation,
			m_startStyle = m_startStyle,
			m_endStyle = m_endStyle,
			m_thickness = m_thickness,
			m_color = m_color,
			m_pointList = new List<Vector2>(m_pointList),
			m_Depth = m_Depth + 1
		};
	}
}
