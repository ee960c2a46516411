/*
 * Holds the step and camera orientation for one step inside a callout, and keeps it in line with
 * the steps that follow it. InitWithXml reads a Step element and optional Orientation attributes,
 * and WriteToXML writes them back in the same shape; Clone copies the object through that round
 * trip. A step with no camera info of its own falls back to DefaultCameraControlInfo, which
 * PropagateCameraControlInfo passes forward along the parent callout's step list. Changes go
 * through NotifyDataChanged, which marks the parent's texture size invalid before raising
 * onDataChanged, so ParentCalloutItemData must be set first.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Ins_CalloutStepItemData : Ins_IContentItemData
{
	// MARK: Public Types

	public delegate void VoidDelegate();

	// MARK: Public Fields

	public VoidDelegate onDataChanged;
	public VoidDelegate onStyleChanged;

	// MARK: Public Properties

	public Ins_CallOutItemData ParentCalloutItemData { get; set; }
	public Ins_StepItemData StepItemData { get; set; }

	private CameraControlInfo m_cameraControlInfo = null;
	public CameraControlInfo CameraControlInfo
	{
		get => m_cameraControlInfo;

		// Only a different reference counts as a change. A change drops the inherited default and
		// the cached texture size, then notifies, so the parent must already be assigned.
		set
		{
			if (m_cameraControlInfo == value)
			{
				return;
			}

			m_cameraControlInfo = value;

			DefaultCameraControlInfo = null;
			m_textureSize = Vector2.zero;

			NotifyDataChanged();
		}
	}

	public CameraControlInfo DefaultCameraControlInfo { get; set; }

	private Vector2 m_textureSize = Vector2.zero;
	public Vector2 TextureSize
	{
		get => m_textureSize;
		set => m_textureSize = value;
	}

	public Ins_SlotItemData ParentSlotItemData { get; set; }

	// MARK: Public Methods

	public Ins_CalloutStepItemData()
	{
	}

	public Ins_CalloutStepItemData(Ins_InsData insData, XmlElement xmlElement) : this()
	{
		InitWithXml(insData, xmlElement);
	}

	/// <summary>
	/// Parsing is additive: the camera info is created only when a recognised attribute appears, so
	/// a missing Orientation element leaves the step on the default view. Values with the wrong
	/// number of space-separated parts are ignored. For example, TargetPos "1 2 3" gives (1, 2, 3),
	/// but "1 2" leaves the target unchanged.
	/// </summary>
	public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
	{
		XmlElement element;

		element = xmlElement.SelectSingleNode("Step") as XmlElement;
		StepItemData = new Ins_StepItemData(insData, element);
		StepItemData.IsStepInCallOut = true;

		element = xmlElement.SelectSingleNode("Orientation") as XmlElement;
		if (element != null)
		{
			string valueStr = element.GetAttribute("cameraScale");
			if (!string.IsNullOrEmpty(valueStr))
			{
				if (m_cameraControlInfo == null)
				{
					m_cameraControlInfo = new CameraControlInfo();
				}

				float cameraScale = float.Parse(valueStr);

				// When insData reports it is older than this marker, the stored scale is divided
				// by a fixed factor. A null insData, as passed by Clone, skips this step, so a
				// scale that was just written is read back unchanged.
				if (insData != null && insData.IsOlderThan("2.0.1_75"))
				{
					cameraScale /= 1.7647059f;
				}

				m_cameraControlInfo.orthographicScale = cameraScale;
			}

			valueStr = element.GetAttribute("TargetPos");
			if (!string.IsNullOrEmpty(valueStr))
			{
				string[] comps = valueStr.Split(' ');
				if (comps.Length == 3)
				{
					if (m_cameraControlInfo == null)
					{
						m_cameraControlInfo = new CameraControlInfo();
					}

					m_cameraControlInfo.targetPos = new Vector3(
						float.Parse(comps[0]),
						float.Parse(comps[1]),
						float.Parse(comps[2])
					);
				}
			}

			valueStr = element.GetAttribute("cameraAngle");
			if (!string.IsNullOrEmpty(valueStr))
			{
				string[] comps = valueStr.Split(' ');
				if (comps.Length == 2)
				{
					if (m_cameraControlInfo == null)
					{
						m_cameraControlInfo = new CameraControlInfo();
					}

					m_cameraControlInfo.fai = float.Parse(comps[0]);
					m_cameraControlInfo.theta = float.Parse(comps[1]);
				}
			}

			valueStr = element.GetAttribute("modelAngle");
			if (!string.IsNullOrEmpty(valueStr))
			{
				string[] comps = valueStr.Split(' ');
				if (comps.Length == 3)
				{
					if (m_cameraControlInfo == null)
					{
						m_cameraControlInfo = new CameraControlInfo();
					}

					m_cameraControlInfo.rotationForModel_x = float.Parse(comps[0]);
					m_cameraControlInfo.rotationForModel_y = float.Parse(comps[1]);
					m_cameraControlInfo.rotationForModel_z = float.Parse(comps[2]);
				}
			}
		}
	}

	/// <summary>
	/// The four orientation attributes are written only when this step has its own camera info. A
	/// step on the default view is saved without an Orientation element and reloads as using the
	/// default.
	/// </summary>
	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		XmlElement callOutItemDataNode = xmlDoc.CreateElement("CallOutStepItemData");
		parentNode.AppendChild(callOutItemDataNode);

		parentNode = callOutItemDataNode;

		StepItemData.WriteToXML(xmlDoc, callOutItemDataNode);

		if (m_cameraControlInfo != null)
		{
			XmlElement emOrientation = xmlDoc.CreateElement("Orientation");
			callOutItemDataNode.AppendChild(emOrientation);

			emOrientation.SetAttribute("cameraScale", m_cameraControlInfo.orthographicScale.ToString());
			emOrientation.SetAttribute("TargetPos", string.Format("{0} {1} {2}", m_cameraControlInfo.targetPos.x, m_cameraControlInfo.targetPos.y, m_cameraControlInfo.targetPos.z));
			emOrientation.SetAttribute("cameraAngle", string.Format("{0} {1}", m_cameraControlInfo.fai, m_cameraControlInfo.theta));
			emOrientation.SetAttribute("modelAngle", string.Format("{0} {1} {2}", m_cameraControlInfo.rotationForModel_x, m_cameraControlInfo.rotationForModel_y, m_cameraControlInfo.rotationForModel_z));
		}
	}

	public void NotifyDataChanged()
	{
		ParentCalloutItemData.IsValidTextureSize = false;

		if (onDataChanged != null)
		{
			onDataChanged();
		}
	}

	public void Reset()
	{
	}

	public CameraControlInfo GetUsedCameraControlInfo()
	{
		if (m_cameraControlInfo != null)
		{
			return m_cameraControlInfo;
		}
		else
		{
			return DefaultCameraControlInfo;
		}
	}

	public bool IsUseDefaultCameraControlInfo()
	{
		return m_cameraControlInfo == null;
	}

	// 필드가 아닌 개념상의 CameraControlInfo를 사용자가 변경했을 때 같은 페이지에서 별다른 custom view orientation을 사용하지 않은 Ins_CalloutStepItemData에 영향을 줍니다.
	public void PropagateCameraControlInfo()
	{
		CameraControlInfo useCci = GetUsedCameraControlInfo();

		// If there is neither own nor inherited info, the parent's initial info is built and kept
		// as this step's default, so the later steps share the same object.
		if (useCci == null)
		{
			useCci = ParentCalloutItemData.InitialCameraControlInfo();
			DefaultCameraControlInfo = useCci;
		}

		List<Ins_CalloutStepItemData> calloutStepList = ParentCalloutItemData.GetCalloutStepDataList();
		// If this step is not in the list, IndexOf returns -1 and the walk starts at the first
		// step.
		int nextCalloutStepIndex = calloutStepList.IndexOf(this) + 1;
		// Example: with steps A, B, C, D, E where only D has its own camera info, propagating from
		// A updates B and C, stops at D, and leaves E untouched.
		for (int i = nextCalloutStepIndex; i < calloutStepList.Count; ++i)
		{
			Ins_CalloutStepItemData calloutStepItemData = calloutStepList[i];
			if (!calloutStepItemData.IsUseDefaultCameraControlInfo())
			{
				break;
			}

			calloutStepItemData.DefaultCameraControlInfo = useCci;
			calloutStepItemData.NotifyDataChanged();
		}
	}

	/// <summary>
	/// Returns the size shared by the parent callout, not the TextureSize property kept on this
	/// object.
	/// </summary>
	public Vector2 GetTextureSize()
	{
		return ParentCalloutItemData.StepItemTextureSize;
	}

	/// <summary>
	/// Shifts each part with an activated buffer exchange by its displacement when applying, and
	/// back when not, so calls must be paired. For example, a part at (0, 0, 0) with displacement
	/// (0, 8, 0) moves to (0, 8, 0) and then returns.
	/// </summary>
	public static void SetBufferExchangeDisplacementToPart(Ins_CalloutStepItemData callOutStepItemData, bool isApplying)
	{
		if (isApplying)
		{
			var subPrimitives = callOutStepItemData.StepItemData.SerializedStep.LDrawStep.SubPrimitives;
			foreach (var subPrimitive in subPrimitives)
			{
				var part = subPrimitive as LDrawPart;
				var bufferExchangeItemData = callOutStepItemData.StepItemData.GetBufferExchange(part);

				if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
				{
					part.Position += bufferExchangeItemData.Displacement;
				}
			}
		}
		else
		{
			var subPrimitives = callOutStepItemData.StepItemData.SerializedStep.LDrawStep.SubPrimitives;
			foreach (var subPrimitive in subPrimitives)
			{
				var part = subPrimitive as LDrawPart;
				var bufferExchangeItemData = callOutStepItemData.StepItemData.GetBufferExchange(part);

				if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
				{
					part.Position -= bufferExchangeItemData.Displacement;
				}
			}
		}
	}

	public Ins_CalloutStepItemData Clone()
	{
		// 파일로 저장하지 않고 메모리에서 XmlDocument구조 생성.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("root");
		WriteToXML(doc, root);

		return new Ins_CalloutStepItemData(null, root["CallOutStepItemData"]);
	}
}
