/*
 * Keeps the instruction-book layout of the loaded model: page setup, global style, the ordered
 * list of pages whose slots hold steps, custom layouts and image resources. Data comes in from
 * saved XML bytes (InitWithByteArray) or from the model's serialized steps, one page per step
 * (InitWithLDrawFile). It goes out through writeToXMLDocument in the same
 * Instruction/GlobalSetting/Pages/CustomLayouts shape. After the model changes,
 * UpdateFromLDrawStep reconciles the pages with a fresh step list, renumbers steps and rebuilds
 * the shared Ins_StepItemDataManager. Template conversion, pull/push reflow and callout conversion
 * edit the page list in place, each paired with a Simulate method that only computes indices,
 * counts or page ranges, and the editing versions end by raising onPageDataChanged.
 */
using System.Xml;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Script;
using Script.Services;
using Script.InstructionMaker;

public class Ins_InsData
{
    /// <summary>
    /// 页面数据变化的回调
    /// </summary>
    public delegate void VoidDelegate();

	/// <summary>
	/// Raised by NotifyPageDataChanged after the page list is reflowed or converted; it is invoked
	/// directly, so subscribers run synchronously inside the editing call.
	/// </summary>
	public VoidDelegate onPageDataChanged;

    /// <summary>
    /// 图片资源管理器
    /// </summary>
    Script.InstructionMaker.Ins_ImageResources _imageResources = new Script.InstructionMaker.Ins_ImageResources();

	/// <summary>
	/// Set by both Init methods; SaveVersion and the version stamping at the end of each Init read
	/// its StudioFileInfo, so SaveVersion needs an Init call first.
	/// </summary>
	private LDrawFile m_ldrawFile;
	/// <summary>
	/// The page setup data.
	/// </summary>
	private Ins_PageSetupData m_pageSetupData;

    /// <summary>
    /// The style setup data.
    /// </summary>
	private Ins_StyleData m_styleData;

	/// <summary>
	/// 子组合物预览图背景色预设集
	/// </summary>
	private List<Color> m_backgroundColorListForSubmodelPreview = new List<Color>();
    /// <summary>
    /// key: custom layout id
    /// value: custom layout data
    /// </summary>
    private Dictionary<string, Ins_CustomLayoutData> m_customLayoutIdToData = new Dictionary<string, Ins_CustomLayoutData>();

    /// <summary>
    /// Page order is step order: UpdateFromLDrawStep numbers steps by walking this list front to
    /// back. Pages added through AddPageData or the PageDataList setter get ParentInsData pointed
    /// at this object.
    /// </summary>
    private List<Ins_PageItemData> m_pageDataList = new List<Ins_PageItemData>();

    /// <summary>
    /// Defaults let paper size, style and writing work before any file data is loaded;
    /// InitWithByteArray replaces each one only when the XML holds exactly one matching element.
    /// </summary>
    public Ins_InsData()
	{
        m_styleData = new Ins_StyleData();
        m_pageSetupData = new Ins_PageSetupData();
	}

	public static Ins_InsData Current
	{
		get
		{
			// Resolves through the loaded-file singleton, so this is null when no file is loaded
			// and callers must check for that.
			if (LoadedFileService.Instance.LoadedFile != null)
			{
				return LoadedFileService.Instance.LoadedFile.InsData;
			}
			return null;
		}
	}

    public Ins_StyleData StyleData
    {
        get
        {
            return m_styleData;
        }
        set
        {
            // Assigning the same instance returns early and raises no change notification; a
            // different instance is stored and then told to notify for all of its values.
            if (m_styleData == value)
            {
                return;
            }
            m_styleData = value;
            m_styleData.NotifyChangedAll();
        }
    }

    public Ins_PageSetupData PageSetupData
    {
        get
        {
            return m_pageSetupData;
        }
    }
    public int DocumentWidth
    {
        get
        {
            // Paper size converted to pixels and truncated toward zero by the int cast, so 2480.7
            // pixels becomes 2480.
            return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).x;
        }
    }
    public int DocumentHeight
    {
        get
        {
            return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        }
    }

    public List<Ins_PageItemData> PageDataList
    {
        get
        {
            return m_pageDataList;
        }
        set
        {
			// A null value empties the current list instead of storing null, so the getter keeps
			// returning a usable list.
			if (value == null)
			{
				m_pageDataList.Clear();
				return;
			}
            // The given list is adopted as is, not copied, so later edits by the caller show up
            // here; every page in it is re-parented to this object.
            m_pageDataList = value;
			for(int i = 0;i<m_pageDataList.Count;i++)
			{
				m_pageDataList[i].ParentInsData = this;
			}
        }
    }

    /// <summary>
    /// 部件表背景色
    /// </summary>
    public Color BackgroundColorForPartsList { get; set; }

    public List<Color> BackgroundColorListForSubmodelPreview
    {
        get
        {
            return m_backgroundColorListForSubmodelPreview;
        }
    }

    public Script.InstructionMaker.Ins_ImageResources ImageResources
    {
        get
        {
            return _imageResources;
        }
    }

    /// <summary>
    /// 保存文件的时候使用的Studio版本，如果文件是从ldr导入的状态，这个值将为null
    /// </summary>
    public Version_Date SaveVersion
    {
        get
        {
            // Reads the StudioFileInfo of the file passed to an Init method; both Init methods
            // overwrite it with the running version when the repository reports one, so after
            // loading this returns that version rather than the one stored in the file.
            return m_ldrawFile.StudioFileInfo.Version.version;
        }
    }

	public void NotifyPageDataChanged()
	{
		// Skips the call when nothing has subscribed, since invoking a null delegate would throw.
		if(onPageDataChanged != null)
		{
			onPageDataChanged();
		}
	}

	/// <summary>
	/// Empties pages, preview colours and images only; page setup, style and the custom layout
	/// dictionary are left as they are.
	/// </summary>
	private void Clear()
	{
        m_pageDataList.Clear();
        m_backgroundColorListForSubmodelPreview.Clear();

		// 清空图片资源
        _imageResources.Clear();
	}

	public void ReBuildImageResources()
	{
		// Hands this object to the image resource store as the source for its rebuild.
		_imageResources.ReBuildDic(this);
	}

	private void AddPageData(Ins_PageItemData newPageData, int index = -1)
	{
		newPageData.ParentInsData = this;
		// Any index outside 0..Count-1, including the default -1, appends; with three pages, -1 or
		// 3 appends while 1 inserts before the current second page.
		if (index < 0 || index >= m_pageDataList.Count)
		{
			m_pageDataList.Add(newPageData);
		}
		else
		{
			m_pageDataList.Insert(index, newPageData);
		}
	}

	/// <summary>
	/// Unlike InitWithLDrawFile this does not call Clear, so parsed pages are appended to any pages
	/// already present.
	/// </summary>
	public void InitWithByteArray(LDrawFile ldrawFile, byte[] bytes)
	{
		m_ldrawFile = ldrawFile;
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities referenced by the
            // bytes.
            xmlDoc.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                // Any exception while parsing is logged and swallowed; whatever was read before it
                // stays applied. A missing Instruction root also ends up here, as a null reference
                // when SelectNodes is called on it.
                try
                {
                    xmlDoc.Load(ms);
                    XmlElement instruction = xmlDoc.SelectSingleNode("Instruction") as XmlElement;
                    //global setting

                    XmlNodeList globalSettingNodeList = instruction.SelectNodes("GlobalSetting");
                    // Global settings are read only when exactly one GlobalSetting element exists;
                    // zero or several leave the constructor defaults, and the same exactly-one
                    // rule applies to PageSetup, GlobalStyle and Pages.
                    if (globalSettingNodeList.Count == 1)
                    {
                        XmlElement globalSetting = globalSettingNodeList.Item(0) as XmlElement;
                        //page setup
                        XmlNodeList pageSetupNodeList = globalSetting.SelectNodes("PageSetup");
                        if (pageSetupNodeList.Count == 1)
                        {
                            // A single PageSetup element replaces the default page setup object
                            // wholesale; the style below is parsed after it and receives this
                            // object as owner.
                            m_pageSetupData = new Ins_PageSetupData(pageSetupNodeList.Item(0) as XmlElement);
                        }

                        //style temp settings
                        XmlNodeList styleSettingNodeList = globalSetting.SelectNodes("GlobalStyle");
                        if (styleSettingNodeList.Count == 1)
                        {
                            XmlElement styleSetting = styleSettingNodeList.Item(0) as XmlElement;
                            m_styleData = new Ins_StyleData(this, styleSetting);
                        }
                    }
                    // All Page children of the single Pages element are read in document order.
                    XmlNodeList pageNodeList = instruction.SelectNodes("Pages");
                    if (pageNodeList.Count == 1)
                    {
                        XmlElement pages = pageNodeList[0] as XmlElement;
                        XmlNodeList pageDataNodeList = pages.SelectNodes("Page");
                        for (int i = 0; i < pageDataNodeList.Count; i++)
                        {
                            XmlElement pageData = pageDataNodeList.Item(i) as XmlElement;
                            Ins_PageItemData newPageData = new Ins_PageItemData(this, pageData);
                            // Index -1 appends, so pages keep the order they had in the XML.
                            AddPageData(newPageData, -1);
                        }
                    }

                    // Custom layouts are optional; an absent CustomLayouts element just yields an
                    // empty node list and the loop does nothing.
                    XmlNodeList customLayoutDataNodeList = instruction.SelectNodes("CustomLayouts/CustomLayout");
                    for (int i = 0; i < customLayoutDataNodeList.Count; i++)
                    {
                        XmlElement customLayoutXML = customLayoutDataNodeList.Item(i) as XmlElement;
                        Ins_CustomLayoutData customLayout = new Ins_CustomLayoutData(customLayoutXML);
                        // Dictionary.Add throws on a repeated id; that exception reaches the catch
                        // below and the remaining layouts are not read.
                        m_customLayoutIdToData.Add(customLayout.id, customLayout);
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        // After a load the file info is replaced with one carrying the running application
        // version, while the parts database version and part count are carried over; when the
        // repository reports no version the file info stays untouched.
        if (LocalRepository.Instance.getVersionInfo() != null)
        {
            m_ldrawFile.StudioFileInfo = new StudioFileInfo
            {
                Version = LocalRepository.Instance.getVersionInfo(),
                PartsDBVersion = m_ldrawFile.StudioFileInfo.PartsDBVersion,
                PartCount = m_ldrawFile.StudioFileInfo.PartCount
            };
        }
    }

	public void InitWithLDrawFile(LDrawFile ldrawFile)
	{
		// Starts from an empty page list, so the result is exactly one page per serialized step.
		Clear();
		m_ldrawFile = ldrawFile;
        // Steps are serialized for the first submodel of the file currently held by
        // LoadedFileService, with ldrawFile as the first argument.
        List<Ins_SerializedLDrawStep> serializedStepList = Ins_StepItemDataManager.Instance.SerializeSteps2(ldrawFile, LoadedFileService.Instance.LoadedFile.SubModels[0]);
        for (int i = 0; i < serializedStepList.Count; i++)
        {
            Ins_SerializedLDrawStep serializedStep = serializedStepList[i];
            Ins_StepItemData stepData = new Ins_StepItemData();
            stepData.SerializedStep = serializedStep;
            // A step's camera settings, when present, are passed to a new CameraControlInfo for
            // the step data.
            if (serializedStep.LDrawStep.CameraControlInfo != null)
            {
                stepData.CameraControlInfo = new CameraControlInfo(serializedStep.LDrawStep.CameraControlInfo);
            }
            Ins_SlotItemData newSlotData = new Ins_SlotItemData(stepData);
            // Each step gets its own slot and its own page, wrapped in that order and appended.
            Ins_PageItemData newPageData = new Ins_PageItemData(this, newSlotData);
            AddPageData(newPageData, -1);
        }
        if (LocalRepository.Instance.getVersionInfo() != null)
        {
            m_ldrawFile.StudioFileInfo = new StudioFileInfo
            {
                Version = LocalRepository.Instance.getVersionInfo(),
                PartsDBVersion = m_ldrawFile.StudioFileInfo.PartsDBVersion,
                PartCount = m_ldrawFile.StudioFileInfo.PartCount
            };
        }
    }

    public void writeToXMLDocument(XmlDocument xmlDoc)
    {
        // XmlDocument accepts only one root element, so xmlDoc must be empty; Instruction becomes
        // its root.
        XmlElement instructionNode = xmlDoc.CreateElement("Instruction");
        xmlDoc.AppendChild(instructionNode);
        // Children are written in the order GlobalSetting, Pages, CustomLayouts, the same
        // structure InitWithByteArray reads back.
        writeGlobalSettingToXMLDocument(xmlDoc, instructionNode);

        //add new node named Pages
        XmlElement pagesNode = xmlDoc.CreateElement("Pages");
        instructionNode.AppendChild(pagesNode);
        //each page is a child node of Pages node
        foreach (Ins_PageItemData pageData in PageDataList)
        {
            pageData.WriteToXML(xmlDoc, pagesNode);
        }

        // The variable is reused for the CustomLayouts element.
        pagesNode = xmlDoc.CreateElement("CustomLayouts");
        instructionNode.AppendChild(pagesNode);
        // Custom layout ids are gathered from pages using the Custom template; the set makes each
        // layout be written once even when many pages share it.
        HashSet<string> idSet = new HashSet<string>();
        for (int i = 0; i < m_pageDataList.Count; i++)
        {
            if (m_pageDataList[i].Template == Ins_PageDesign_TemplateT.Custom)
            {
                idSet.Add(m_pageDataList[i].CustomLayoutId);
            }
        }
        foreach (string id in idSet)
        {
            Debug.Log(id);
            // The layout stored in preferences wins; the copy loaded with the file is only a
            // fallback, and an id found in neither place is skipped without writing anything.
            Ins_CustomLayoutData data = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(id);
            if (data == null)
            {
                if (!m_customLayoutIdToData.TryGetValue(id, out data))
                {
                    continue;
                }
            }
            data.WriteToXML(xmlDoc, pagesNode);
        }
    }

    /// <summary>
    /// GlobalSetting holds PageSetup then GlobalStyle, each element filled by its data object
    /// before being attached.
    /// </summary>
    private void writeGlobalSettingToXMLDocument(XmlDocument xmlDoc, XmlNode parentNode)
    {
        //add new node named GlobalSetting
        XmlElement globalSettingNode = xmlDoc.CreateElement("GlobalSetting");
        parentNode.AppendChild(globalSettingNode);
        //add new node named PageSetup
        XmlElement pageSetupNode = xmlDoc.CreateElement("PageSetup");
        m_pageSetupData.WriteToXML(xmlDoc, pageSetupNode);
        globalSettingNode.AppendChild(pageSetupNode);
        //add new node named GlobalStyle
        XmlElement globalStyleNode = xmlDoc.CreateElement("GlobalStyle");
        m_styleData.WriteToXML(xmlDoc, globalStyleNode);
        globalSettingNode.AppendChild(globalStyleNode);
    }

    public string write()
    {
        // Builds a fresh document on every call and returns it as one string through OuterXml; no
        // XML declaration node is added here.
        XmlDocument xmlDoc = new XmlDocument();
        //<Instruction>
        writeToXMLDocument(xmlDoc);

        return xmlDoc.OuterXml;
    }

    public Ins_PageItemData AddNewEmptyPage(int index)
	{
		// The new page is built around a slot from the parameterless slot constructor; the index
		// follows AddPageData, so a negative or too large index appends.
		Ins_SlotItemData emptySlotData = new Ins_SlotItemData();
		Ins_PageItemData emopPageData = new Ins_PageItemData(this, emptySlotData);
		AddPageData(emopPageData, index);
		return emopPageData;
	}

	public void InsertEmptyPage(int index, Ins_PageItemData pageData)
	{
		// Any page may be passed; it is re-parented to this object and placed by AddPageData's
		// index rules.
		AddPageData(pageData, index);
	}

	public void RemoveEmptyPage(Ins_PageItemData pageData,bool rebuild = true)
	{
		// Removal is by reference and does nothing if the page is absent; with rebuild set, the
		// remaining pages are reconciled with the loaded file's steps.
		PageDataList.Remove(pageData);
		if (rebuild)
		{
			UpdateFromLDrawStep();
		}
	}

	/// <summary>
	/// 从StepData同步更新PageData。使得参考了StepData的PageData可以更新
	/// </summary>

	public void UpdateFromLDrawStep(LDrawFile ldrawFile = null)
	{
        // Without an argument the loaded file is used. The method keeps old pages whose steps
        // still line up with a freshly serialized step list, inserts pages for new steps, drops
        // pages whose steps no longer match, appends unmatched steps at the end, then renumbers
        // all steps.
        if(ldrawFile == null)
        {
            ldrawFile = LoadedFileService.Instance.LoadedFile;
        }
        // The first submodel's serialized steps are the reference every old page is checked
        // against.
        List<Ins_SerializedLDrawStep> serializedStepList = Ins_StepItemDataManager.Instance.SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);
		// Same list object as the field; it is replaced only at the end through the PageDataList
		// setter, so reads below see the old pages.
		List<Ins_PageItemData> oldPageDataList = PageDataList;

        // Runs first so callouts that no longer fit the model are dissolved and their steps lose
        // IsStepInCallOut before matching, which skips steps still in a callout.
        RegenerateCalloutData(serializedStepList);

		List<Ins_PageItemData> newPageDataList = new List<Ins_PageItemData>();
		
		// Cursor into serializedStepList; it moves past steps only when an old page matched them,
		// so unmatched steps stay available for later pages or the tail.
		int serializedStepIndex = 0;
        int index;
		for(int i = 0;i<oldPageDataList.Count;i++)
        {
			Ins_PageItemData pageData = oldPageDataList[i];
			bool isCreatedNewPage = false;
			// nonStepSlot keeps the page's non-step slots in case the page itself is dropped;
			// newSlotList collects steps found ahead of this page's first step, to be placed
			// before it.
			List<Ins_SlotItemData> nonStepSlot = new List<Ins_SlotItemData>();
			List<Ins_SerializedLDrawStep> newSlotList = new List<Ins_SerializedLDrawStep>();

			//遍历这个PageData里面的每一步，挨个检查并更新同步到StepData
			for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
				// Only the first step slot starts a search: every path through it ends with a
				// break out of this loop, and later slots are handled by the inner walk.
				Ins_SlotItemData slotData = pageData.SlotDataList[j];
				// Slots not for a step that come before the first step slot are kept aside.
				if (!slotData.IsForStep)
				{
					nonStepSlot.Add(slotData);
					continue;
				}
				
                bool isMatch = false;
                // Searches forward from the cursor, skipping callout steps; each non-callout step
                // that differs from the slot's step is treated as a new step preceding this page.
                for (int k = serializedStepIndex;k < serializedStepList.Count; k++)
                {
                    Ins_StepItemData newStepData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepList[k]);
                    if (newStepData.IsStepInCallOut)
                    {
                        continue;
                    }
                    if (slotData.StepItemData.SerializedStep != newStepData.SerializedStep)
                    {
                        //发现新的step
                        newSlotList.Add(serializedStepList[k]);
                        continue;
                    }

                    //匹配到step
                    slotData.StepItemData.SerializedStep = newStepData.SerializedStep;
                    isMatch = true;
                    // Moves past the matched slot, then requires every later step slot on the page
                    // to match the next non-callout step in order; a page holding steps 5 and 6
                    // keeps its place only if 6 is the next non-callout step after 5.
                    j++;
                    for (; j < pageData.SlotDataList.Count; j++)
                    {
                        slotData = pageData.SlotDataList[j];
                        // Non-step slots that are not empty are kept aside; empty slots are
                        // ignored entirely.
                        if (!slotData.IsForStep && !slotData.IsEmptySlot)
                        {
                            //非步骤slot，记入noStepSlot
                            nonStepSlot.Add(slotData);
                        }
                        else if (!slotData.IsEmptySlot)
                        {
                            k++;
                            if (k < serializedStepList.Count)
                            {
                                // Skips callout steps to reach the next step that can occupy a
                                // slot.
                                for (; k < serializedStepList.Count; k++)
                                {
                                    newStepData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepList[k]);
                                    if (!newStepData.IsStepInCallOut)
                                    {
                                        break;
                                    }
                                }

                                // A break in the sequence means the page cannot be kept as is; the
                                // cursor stays where it was, so its steps remain for later pages
                                // or the tail.
                                if (slotData.StepItemData.SerializedStep != newStepData.SerializedStep)
                                {
                                    //遇到没有匹配到的step，需要新建page来存放之前匹配到的这条step和这个step的后继step.
                                    isCreatedNewPage = true;
                                    break;
                                }
                                slotData.StepItemData.SerializedStep = newStepData.SerializedStep;
                            }
                            else
                            {
                                // The page has more step slots than steps left in the list, so it
                                // cannot be kept either.
                                isCreatedNewPage = true;
                                break;
                            }
                        }
                    }
                    if (isCreatedNewPage)
                    {
                        break;
                    }
                    // Moves the cursor past the last step matched on this page.
                    serializedStepIndex = k + 1;
                    break;
                }
				if (isMatch)
				{
					break;
				}
				//经过了全部loadInsVisitor之后仍然没有匹配上
				//需要新建page来存放之前匹配到的这条step和这个step的后继step.
				isCreatedNewPage = true;
				break;
			}

			Ins_PageItemData lastModifyPage = null;
			// New steps found before this page go to the nearest earlier page that is not a
			// non-step page, falling back to the previous page; the first page uses itself.
			if (i != 0)
			{
				for (index = i - 1; index >= 0; index -- )
				{
					if (!oldPageDataList[index].IsNonStepPage)
					{
						lastModifyPage = oldPageDataList[index];
						break;
					}
				}
				if(lastModifyPage == null)
				{
					lastModifyPage = oldPageDataList[i-1];
				}
			}
			else
			{
					lastModifyPage = oldPageDataList[i];
			}

			// A page that could not be kept contributes only its collected non-step slots, each on
			// a new page of its own; its step slots are not carried over.
			if (isCreatedNewPage)
			{
				//新的page，使用nonStepSlot简历所有page
				for (int k = 0; k < nonStepSlot.Count; k++)
				{
					Ins_PageItemData newPageDataNoneStep = new Ins_PageItemData(this, nonStepSlot[k]);
					newPageDataList.Add(newPageDataNoneStep);
				}
			}
			else
			{
				//if the old page has empty slot, first try to put the new slot into it.
				int numSlotList = ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(lastModifyPage.Template, null);
				// Empty slots of that earlier page are filled first, in slot order, from the front
				// of newSlotList, but only when the page already has at least one filled slot.
				if (lastModifyPage.GetNumSlotsNonEmpty != 0 && newSlotList.Count != 0)
				{
					// could add some of new slots to this.
					for (int j = 0; j < numSlotList; j++)
					{
						if (!lastModifyPage.SlotDataList[j].IsEmptySlot)
						{
							continue;
						}
						if (newSlotList.Count == 0)
						{
							break;
						}
						
						Ins_StepItemData newStep = null;
						
						Ins_SerializedLDrawStep serializedStepData = newSlotList[0];
						newStep = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
						newStep.SerializedStep = serializedStepData;
						lastModifyPage.SlotDataList[j].AddContentData(newStep);
						
						newSlotList.Remove(serializedStepData);
					}
					lastModifyPage.NotifyLayoutChanged();
				}

                // create new page if left from above have the enough slot
                int maxStepPerItem = numSlotList;
                // Remaining new steps fill whole pages using the target page's template; with
                // capacity 4 and 6 steps left, one page takes 4 and the other 2 each get a
                // single-slot page below.
                int stepListRound = newSlotList.Count / maxStepPerItem;
                for (int round = 0; round < stepListRound; round++)
                {
                    List<Ins_SlotItemData> newSlotDataList = new List<Ins_SlotItemData>();
                    for (int j = 0; j < maxStepPerItem; j++)
                    {
                        int index1 = round * maxStepPerItem + j;
                        Ins_SerializedLDrawStep serializedStepData = newSlotList[index1];
                        Ins_StepItemData newStep = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
                        newStep.SerializedStep = serializedStepData;

                        Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStep);
                        newSlotDataList.Add(newSlotData);
                    }

                    Ins_PageItemData newPageData = new Ins_PageItemData(this, lastModifyPage.Template, null, newSlotDataList);
                    newPageDataList.Add(newPageData);
                }

                // Skips the steps already placed on full pages.
                numSlotList = stepListRound * numSlotList;
                for (int j = numSlotList; j < newSlotList.Count; j++)
                {
                    Ins_SerializedLDrawStep serializedStepData = newSlotList[j];
                    Ins_StepItemData newStep = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
                    newStep.SerializedStep = serializedStepData;

                    Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStep);
                    Ins_PageItemData newPageData = new Ins_PageItemData(this, newSlotData);
                    newPageDataList.Add(newPageData);
                }

                // The kept page follows the new pages, so the inserted steps appear before it.
                newPageDataList.Add(pageData);
			}
		}

		// Steps beyond the cursor were matched by no page and are appended after all pages.
		if (serializedStepIndex < serializedStepList.Count)
		{
			//to extend
			if (oldPageDataList.Count == 0)
			{
				// With no old pages at all, each non-callout step gets its own page.
				for (int j = serializedStepIndex; j < serializedStepList.Count; j++)
				{
					Ins_SerializedLDrawStep serializedStepData = serializedStepList[j];
					Ins_StepItemData newStep = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
					if (newStep.IsStepInCallOut)
					{
						continue;
					}
					newStep.SerializedStep = serializedStepData;

					Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStep);
					Ins_PageItemData newPageData = new Ins_PageItemData(this, newSlotData);
					newPageDataList.Add(newPageData);
				}
			}
			else
			{
				Ins_PageItemData lastModifyPage = null;
				// Otherwise the last page that is not a non-step page, or failing that the very
				// last page, sets the template for the tail.
				for (int j = oldPageDataList.Count - 1; j >= 0;j-- )
				{
					if (!oldPageDataList[j].IsNonStepPage)
					{
						lastModifyPage = oldPageDataList[j];
						break;
					}
				}
				if (lastModifyPage == null)
				{
					lastModifyPage = oldPageDataList[oldPageDataList.Count - 1];
				}
				//需要先用已经有的page上未填满的部分
				
                for (int j = 0; j < lastModifyPage.GetNumSlotsOfTemplate; j++)
                {
                    // Each of its empty slots takes the next non-callout step, moving the cursor
                    // along.
                    if (lastModifyPage.SlotDataList[j].IsEmptySlot)
                    {
                        Ins_StepItemData newStep = null;
                        for (int k = serializedStepIndex; k < serializedStepList.Count; k++)
                        {
                            Ins_SerializedLDrawStep newSerializedStepData = serializedStepList[k];
                            newStep = Ins_StepItemDataManager.Instance.GetStepItemData(newSerializedStepData);
                            if (newStep.IsStepInCallOut)
                            {
                                continue;
                            }
                            newStep.SerializedStep = newSerializedStepData;
                            serializedStepIndex = k + 1;
                            break;
                        }
                        if (newStep != null)
                        {
                            lastModifyPage.SlotDataList[j].AddContentData(newStep);
                        }
                    }
                }
                lastModifyPage.NotifyLayoutChanged();
                
                //剩下的step，建立新的page
                List<Ins_SlotItemData> currentSlotList = new List<Ins_SlotItemData>();
				// Leftover steps are grouped into pages of the template's size, with a shorter
				// last group; capacity 3 with 7 steps gives pages of 3, 3 and 1.
				for (int j = serializedStepIndex; j < serializedStepList.Count; j++)
				{
					Ins_SerializedLDrawStep serializedStepData = serializedStepList[j];
					Ins_StepItemData stepData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
					if (stepData.IsStepInCallOut)
					{
						continue;
					}
					stepData.SerializedStep = serializedStepData;
					
					Ins_SlotItemData slotData = new Ins_SlotItemData(stepData);
					currentSlotList.Add(slotData);
					
					if (currentSlotList.Count == ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(lastModifyPage.Template, null))
					{
						Ins_PageItemData pageData = new Ins_PageItemData(this, lastModifyPage.Template, null, currentSlotList);
						newPageDataList.Add(pageData);
						currentSlotList = new List<Ins_SlotItemData>();
					}
				}
                if (currentSlotList.Count != 0)
                {
                    Ins_PageItemData pageData = new Ins_PageItemData(this, lastModifyPage.Template, null, currentSlotList);
                    newPageDataList.Add(pageData);
                }

            }	
		}
		
		
		// The setter re-parents every new page; from here on PageDataList is the new list.
		PageDataList = newPageDataList;
		//更新StepNumber
		int globalStepNumber = 0;
		// Numbers steps from 0 in page then slot order, skipping slots whose StepItemData is null;
		// if the middle slot of [a, x, b] has none and [c] follows, a, b and c get 0, 1 and 2.
		for (int i = 0; i < PageDataList.Count; i++)
		{
			Ins_PageItemData pageData = PageDataList[i];
			for (int j = 0; j < pageData.SlotDataList.Count; j++)
			{
				Ins_SlotItemData slotData = pageData.SlotDataList[j];
				if (slotData.StepItemData != null)
				{
					slotData.StepItemData.StepNumber = globalStepNumber;
					globalStepNumber++;
				}
			}
		}


        // The step manager is rebuilt last so it sees the final pages and the same step list used
        // for matching.
        Ins_StepItemDataManager.Instance.Rebuild(ldrawFile, serializedStepList);
    }
	/// <summary>
	/// Dissolves each callout whose contents no longer match the model and returns true if any was
	/// removed. A callout survives only when its step still places the root step's parent model
	/// exactly MultiplierValue times and its steps equal, in order, those filed under its root
	/// below.
	/// </summary>
	public bool RegenerateCalloutData(List<Ins_SerializedLDrawStep> serializedStepList)
	{
		bool modified = false;
		
		//accessPath相同的放进同一个calloutBlock中
		Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>> callourRootStepDataToStepList = new Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>>();

		List<Ins_SerializedLDrawStep> callourRootStepDataList = new List<Ins_SerializedLDrawStep>();

		List<Ins_StepItemData> callOutSteps = null;
		Ins_StepItemData candidateStepData;
        List<Ins_StepItemData> canditateCalloutStepData = new List<Ins_StepItemData>();

        // First pass picks one root per distinct access path: the first serialized step with that
        // path, in list order.
        for (int i = 0; i < serializedStepList.Count; i++)
		{
			Ins_SerializedLDrawStep serializedStepData = serializedStepList[i];
			Ins_SerializedLDrawStep sameAs = null;
			for (int j = 0; j < callourRootStepDataList.Count; j++)
			{
				if (serializedStepData.IsAccessPathSame(callourRootStepDataList[j]))
				{
					sameAs = callourRootStepDataList[j];
					break;
				}
			}
			if (sameAs == null)
			{
				callourRootStepDataToStepList.Add(serializedStepData, new List<Ins_StepItemData>());
				callourRootStepDataList.Add(serializedStepData);
			}
		}
		
		// Second pass files each step's data under every root whose path it contains, so a step
		// can sit in several lists; steps that carry callouts are collected for checking.
		for (int i = 0; i < serializedStepList.Count; i++)
		{
			Ins_SerializedLDrawStep serializedStepData = serializedStepList[i];
			
			candidateStepData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepData);
			for (int j = 0; j < callourRootStepDataList.Count; j++)
			{
				if (serializedStepData.IsAccessPathContain(callourRootStepDataList[j]))
				{
					callourRootStepDataToStepList[callourRootStepDataList[j]].Add(candidateStepData);
				}
			}
            if(candidateStepData.HasCalloutSteps())
            {
                canditateCalloutStepData.Add(candidateStepData);
            }
		}
		
		foreach (var stepItemData in canditateCalloutStepData)
        {
            // Counts how often each user-level submodel is placed by this step; a step that places
            // submodel M twice yields M mapped to 2.
            Dictionary<LDrawModel, int> ldrawModelDistinctCounter = new Dictionary<LDrawModel, int>();
            if (stepItemData.SerializedStep != null)
            {
                if (stepItemData.SerializedStep.LDrawStep != null)
                {
                    List<LDrawPrimitive> allSubPrimitives = stepItemData.SerializedStep.LDrawStep.SubPrimitives;
                    for (int i = 0; i < allSubPrimitives.Count; i++)
                    {
                        if (allSubPrimitives[i] is LDrawPart)
                        {
                            LDrawPart part = allSubPrimitives[i] as LDrawPart;
                            if (part.Model.IsUserLevelSubModel)
                            {
                                int value = 0;
                                if (!ldrawModelDistinctCounter.TryGetValue(part.Model, out value))
                                {
                                    value = 0;
                                }
                                ldrawModelDistinctCounter[part.Model] = value + 1;
                            }
                        }
                    }
                }
            }
			// Iterates over a copy so removing callouts below cannot disturb the loop.
			List<Ins_CallOutItemData> callouts = new List<Ins_CallOutItemData>(stepItemData.GetCallouts());
			foreach (var callout in callouts)
			{
				bool invalid = false;
				List<Ins_StepItemData> callOutStepsNew = callout.GetCalloutSteps();
                int modelCount = 0;
                // Invalid when the root step has no parent model, this step does not place that
                // model, or places it a different number of times than the multiplier, such as 3
                // placements against a multiplier of 2.
                if (callout.RootSerializedLDrawStep.LDrawStep.ParentModel == null || !ldrawModelDistinctCounter.TryGetValue(callout.RootSerializedLDrawStep.LDrawStep.ParentModel, out modelCount)
                    || modelCount != callout.MultiplierValue)
                {
					invalid = true;
				}
				
				//比较子组合是否更改
				if (callourRootStepDataToStepList.TryGetValue(callout.RootSerializedLDrawStep, out callOutSteps))
				{
					if (callOutSteps.Count != callOutStepsNew.Count || invalid)
					{
						invalid = true;
					}
					else
					{
						// Steps are compared pairwise in order, so the same steps in another order
						// still count as a change.
						for (int j = 0; j < callOutSteps.Count;j ++ )
						{
							if (callOutSteps[j] != callOutStepsNew[j])
							{
								invalid = true;
								break;
							}
						}
					}
				}
				else
				{
					// TryGetValue has set callOutSteps to null here, so only the callout's own
					// steps are released below.
					invalid = true;
				}
			
				//有变更，移除旧callout
				if (invalid)
				{
					// Steps from both lists are released from the callout so page matching no
					// longer skips them.
					modified = true;
					
					//记录原来的子组合content，修改引用
					if (callOutSteps != null)
					{
						for (int i = 0; i < callOutSteps.Count; i++)
						{
							callOutSteps[i].IsStepInCallOut = false;
						}
					}
					if (callOutStepsNew != null)
					{
						for (int i = 0; i < callOutStepsNew.Count; i++)
						{
							callOutStepsNew[i].IsStepInCallOut = false;
						}
					}
					
					// The callout is detached from its step and its root is dropped from the step
					// manager.
					stepItemData.RemoveCallout(callout);
					Ins_StepItemDataManager.Instance.RemoveCalloutRoot(callout.RootSerializedLDrawStep);
				}
			}


		}
		
		return modified;
	}


    public void ChangePageDataList(int startIndex, List<Ins_PageItemData> removingPageList, List<Ins_PageItemData> addingPageList, bool notify = true)
    {
        // Works on the loaded file's data, not necessarily this instance; removingPageList is used
        // only for its count, clamped to the pages present, so with 10 pages, start 8 and 5 to
        // remove, only 2 go.
        LoadedFileService.Instance.LoadedFile.InsData.PageDataList.RemoveRange(startIndex, Mathf.Min(removingPageList.Count, LoadedFileService.Instance.LoadedFile.InsData.PageDataList.Count - startIndex));
        // Inserted pages are not re-parented here.
        LoadedFileService.Instance.LoadedFile.InsData.PageDataList.InsertRange(startIndex, addingPageList);

        // The step manager is rebuilt from the loaded file after the edit, and the notification is
        // raised only when notify is set.
        Ins_StepItemDataManager.Instance.Rebuild(LoadedFileService.Instance.LoadedFile);
        if (notify)
        {
            LoadedFileService.Instance.LoadedFile.InsData.NotifyPageDataChanged();
        }
    }

    public void SimulateConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int startIndex, out List<Ins_PageItemData> modifiedPageDataList)
    {
        if(pageList.Count == 0)
        {
            startIndex = -1;
            modifiedPageDataList = null;
            return;
        }
        // The range is the first page's index plus pageList.Count pages, so pageList is treated as
        // a contiguous run; a first page not in the list gives -1, which the worker turns into a
        // null result.
        startIndex = PageDataList.IndexOf(pageList[0]);
        SimulateConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedPageDataList);
    }

    public void SimulateConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, out int startIndex, out List<Ins_PageItemData> modifiedPageDataList)
    {
        startIndex = PageDataList.IndexOf(startPageData);
        // Covers every page from startPageData to the end, with autoPull off.
        SimulateConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out modifiedPageDataList);
    }

	/// <summary>
	/// 转换页面模板
	/// </summary>
	/// <param name="pageList"></param>
	/// <param name="template"></param>
	public void ConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int modifiedLength)
    {
		int startIndex = 0;
        if (pageList.Count == 0)
        {
            modifiedLength = 0;
            return;
        }
        // Same range rule as the simulation; a start of -1 makes the worker report zero modified
        // pages.
        startIndex = PageDataList.IndexOf(pageList[0]);
        ConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedLength);
	}

    public void ConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, out int newModifiedLength)
    {
        int startIndex = PageDataList.IndexOf(startPageData);
        // Converts every page from startPageData to the end, with autoPull off.
        ConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out newModifiedLength);
    }

    public void SimulateConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out List<Ins_PageItemData> modifiedPageDataList)
    {
        if(startIndex < 0)
        {
            modifiedPageDataList = null;
            return;
        }
        // Slots per page of the target template; zero means nothing can be laid out and the result
        // is null.
        int itemStepCount = ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(template, customLayoutId);
		if (itemStepCount == 0)
		{
			modifiedPageDataList = null;
			return;
		}

        // Tracks how many slots the last new page would hold: each convertible page adds its slot
        // count and the total is reduced by the capacity, restarting at zero after a page that
        // cannot take the template. Capacity 3 with pages of 2 and 2 slots gives 2, then 4,
        // reduced to 1.
        int nonEmptySlotCount = 0;
		for(int i = 0;i < length;i++)
		{
			Ins_PageItemData oldPageData = PageDataList[startIndex + i];
            if (!oldPageData.CanApplyTemplate)
            {
                nonEmptySlotCount = 0;
                continue;
            }
            nonEmptySlotCount += oldPageData.SlotDataList.Count;
            if (nonEmptySlotCount >= itemStepCount)
            {
                nonEmptySlotCount = nonEmptySlotCount % itemStepCount;
            }
		}

        int tailIndex = length;
        if (autoPull)
        {
            // With autoPull and a partly filled last page, the preview also covers the following
            // run of convertible pages that would be pulled up; a remainder of 0 adds nothing,
            // since (3 - 0) % 3 is 0.
            if ((itemStepCount - nonEmptySlotCount) % itemStepCount != 0)
            {
                for (int i = startIndex + length; i < m_pageDataList.Count; i++)
                {
                    if (!m_pageDataList[i].CanApplyTemplate)
                    {
                        break;
                    }
                    tailIndex++;
                }
            }
		}
        // tailIndex is a count, so the range runs from startIndex for tailIndex pages.
        modifiedPageDataList = PageDataList.GetRange(startIndex, tailIndex);
    }

	public void ConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int newModifiedLength)
    {
		if (startIndex < 0)
		{
            newModifiedLength = 0;
			return;
		}
		List<Ins_PageItemData> newPageDataList = new List<Ins_PageItemData>();
		int maxStepPerItem = ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(template, customLayoutId);
        List<Ins_SlotItemData> slotDataList = new List<Ins_SlotItemData>();
        
		// Chunks the pending slots into new pages of the target template, up to maxStepPerItem
		// each, leaving the pending list empty.
		var createNewPage =
		new VoidDelegate(
			() =>
			{
				while (slotDataList.Count > 0)
				{
					List<Ins_SlotItemData> newSlotDataList =
						slotDataList.GetRange(0, Mathf.Min(maxStepPerItem, slotDataList.Count));
					Ins_PageItemData newPageData = new Ins_PageItemData(this, template, customLayoutId, newSlotDataList);
					newPageDataList.Add(newPageData);

					slotDataList.RemoveRange(0, newSlotDataList.Count);
				}

				return;
			}
		);
		
		//每个item最多有maxStepPerItem个步骤
        for (int i = 0; i < length; i++)
        {
            Ins_PageItemData page = PageDataList[startIndex + i];
            // A page that cannot take the template flushes pending slots first, so it keeps its
            // place between the regrouped pages; capacity 2 with [A, B, C], then such a page X,
            // then [D] gives [A, B], [C], X, [D].
            if (!page.CanApplyTemplate)
            {
                if (slotDataList.Count > 0)
                {
                    createNewPage();
                }
                newPageDataList.Add(page);
                continue;
            }
            for (int j = 0; j < page.SlotDataList.Count; j++)
            {
                Ins_SlotItemData slotData = page.SlotDataList[j];
                // Empty slots are dropped, so regrouping also closes gaps.
                if (!slotData.IsEmptySlot)
                {
                    slotDataList.Add(slotData);
                }
            }
        }
        // Flushes whatever is still pending after the last page of the range.
        createNewPage();

        // Number of pages now occupying the converted range; the pull-up below may raise it.
        newModifiedLength = newPageDataList.Count;
        PageDataList.RemoveRange(startIndex, length);
        PageDataList.InsertRange(startIndex, newPageDataList);
        foreach (var page in newPageDataList)
        {
            // New pages and carried-over pages alike are re-parented to this object.
            page.ParentInsData = this;
        }
        if (autoPull)
        {
            // Only the last page of the range is topped up from the pages after it.
            Ins_PageItemData lastPageData = newPageDataList[newPageDataList.Count - 1];
            PullSlotsForChangePageLayout(lastPageData, ref newModifiedLength);
		}

        NotifyPageDataChanged();
	}

    /// <summary>
    /// 将页面Slot空缺的地方补齐，长度会变化
    /// </summary>
    /// <param name="lastPageData"></param>
    private void PullSlotsForChangePageLayout(Ins_PageItemData lastPageData, ref int numPageModified)
    {
        // Finds where the trailing run of empty slots on lastPageData begins; with no trailing
        // empty slot nothing changes.
        int emptyIndex = -1;
        //末尾页面pull之后是否有空间
        for (int i = lastPageData.SlotDataList.Count - 1; i >= 0; i--)
        {
            if (!lastPageData.SlotDataList[i].IsEmptySlot)
            {
                break;
            }
            emptyIndex = i;
        }
        //允许pull下slot回来
        if (emptyIndex >= 0)
        {
            if(lastPageData.SlotDataList[emptyIndex].IsEmptySlot)
            {
                List<Ins_SlotItemData> allNonEmptySlots = new List<Ins_SlotItemData>();
                // Keeps the slots before that run, then pulls non-empty slots from the following
                // convertible pages, handing each full batch to a target page that starts as
                // lastPageData.
                allNonEmptySlots.AddRange(lastPageData.SlotDataList.GetRange(0, emptyIndex));
                lastPageData.SlotDataList.Clear();
                List<Ins_PageItemData> modifiedPageItemDataList = new List<Ins_PageItemData>();

                int thisPageIndex = m_pageDataList.IndexOf(lastPageData);
                int currentPageIndex = thisPageIndex;
                // Counts pages consumed, starting with lastPageData; all of them are later
                // replaced by the rewritten pages.
                int pageRemoveCount = 1;
                //pull之前页面的slot
                for (int pageIndex = thisPageIndex + 1; pageIndex < m_pageDataList.Count; pageIndex++)
                {
                    // A page that cannot take the template stops the pull, and the current target
                    // takes whatever is pending.
                    if (!m_pageDataList[pageIndex].CanApplyTemplate)
                    {
                        m_pageDataList[currentPageIndex].SlotDataList.Clear();
                        m_pageDataList[currentPageIndex].AddSlotData(allNonEmptySlots);
                        allNonEmptySlots.Clear();
                        modifiedPageItemDataList.Add(m_pageDataList[currentPageIndex]);

                        break;
                    }

                    for (int slotIndex = 0; slotIndex < m_pageDataList[pageIndex].SlotDataList.Count; slotIndex++)
                    {
                        Ins_SlotItemData slotData = m_pageDataList[pageIndex].SlotDataList[slotIndex];
                        if (!slotData.IsEmptySlot)
                        {
                            allNonEmptySlots.Add(slotData);
                            // When the batch reaches the target's capacity the target is filled;
                            // the next target is the page being read if it still has slots left,
                            // otherwise the page after it. With capacity 3, [A, empty, empty]
                            // followed by [B, C, D] and [E] becomes [A, B, C] and [D, E].
                            if (allNonEmptySlots.Count == ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(m_pageDataList[currentPageIndex].Template, null))
                            {
                                m_pageDataList[currentPageIndex].SlotDataList.Clear();
                                m_pageDataList[currentPageIndex].AddSlotData(allNonEmptySlots);
                                allNonEmptySlots.Clear();
                                modifiedPageItemDataList.Add(m_pageDataList[currentPageIndex]);

                                if (slotIndex < m_pageDataList[pageIndex].SlotDataList.Count - 1)
                                {
                                    currentPageIndex = pageIndex;
                                }
                                else
                                {
                                    currentPageIndex = pageIndex + 1;
                                }
                            }
                        }
                    }
                    pageRemoveCount++;
                    // Stops once a page has been read with nothing left pending.
                    if (allNonEmptySlots.Count == 0)
                    {
                        break;
                    }
                }

                //if last page doesn't finished filled recently, add it to pageWillModified
                if (allNonEmptySlots.Count > 0)
                {
                    // Leftover slots go to the current target; when lastPageData is the last page
                    // this only drops its trailing empty slots.
                    m_pageDataList[currentPageIndex].SlotDataList.Clear();
                    m_pageDataList[currentPageIndex].AddSlotData(allNonEmptySlots);
                    allNonEmptySlots.Clear();
                    modifiedPageItemDataList.Add(m_pageDataList[currentPageIndex]);
                }

                foreach (var page in modifiedPageItemDataList)
                {
                    page.UpdateSlotLayout(true);
                }

                // Replaces every consumed page with the rewritten ones, so pages emptied by the
                // pull disappear from the list.
                m_pageDataList.RemoveRange(thisPageIndex, pageRemoveCount);
                m_pageDataList.InsertRange(thisPageIndex, modifiedPageItemDataList);

                // Adds one less than the number of rewritten pages, which is 1 in the example
                // above.
                numPageModified += (modifiedPageItemDataList.Count - 1);
            }
        }

    }

    /// <summary>
    /// Counts the following run of pages that can take a template, which PullSlots would rewrite; a
    /// slot with content adds nothing to the count.
    /// </summary>
    public void SimulatePullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        int thisPageIndex = m_pageDataList.IndexOf(pageData);
        int emptyIndex = pageData.GetSlotIndex(slotData);
        if (!slotData.IsEmptySlot)
        {
            //do nothing to the slot having content
            return;
        }

        for (int pageIndex = thisPageIndex + 1; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            if (!m_pageDataList[pageIndex].CanApplyTemplate)
            {
                //next page can't apply new template
                break;
            }

            numPageModified++;
        }
    }

    /// <summary>
    /// 拉起选中slot之后所有页面的slot
    /// </summary>
    /// <param name="pageData"></param>
    /// <param name="slotData"></param>
    public void PullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        // Removes the chosen slot from the page and moves every later slot of the following
        // convertible pages up by one position.
        int thisPageIndex = m_pageDataList.IndexOf(pageData);
        int emptyIndex = pageData.GetSlotIndex(slotData);

        List<Ins_SlotItemData> allNonEmptySlots = new List<Ins_SlotItemData>();
        Ins_PageItemData currentPageData = pageData;
        //pull之前页面的slot
        allNonEmptySlots.AddRange(currentPageData.SlotDataList);
        // The slot at emptyIndex is removed whether or not it is empty; only SimulatePullSlots
        // checks that.
        allNonEmptySlots.RemoveAt(emptyIndex);
        currentPageData.SlotDataList.Clear();
        for (int pageIndex = thisPageIndex + 1; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            if (!m_pageDataList[pageIndex].CanApplyTemplate)
            {
                break;
            }
            // Empty slots of later pages are gathered too, so they move up along with the rest.
            allNonEmptySlots.AddRange(m_pageDataList[pageIndex].SlotDataList);
            m_pageDataList[pageIndex].SlotDataList.Clear();
        }
        int step = Mathf.Min(allNonEmptySlots.Count, ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(currentPageData.Template, currentPageData.CustomLayoutId));

        int removePageIndexStart = -1;
        int removePageCount = 0;
        // Refills the same run of pages in order, each up to its own template capacity; with
        // capacity 2, [A, gap] pulled at the gap followed by [B, C] and [D] gives [A, B], [C, D]
        // and a third page left with nothing.
        for (int pageIndex = thisPageIndex; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            currentPageData = m_pageDataList[pageIndex];
            if(!currentPageData.CanApplyTemplate)
            {
                break;
            }
            if (allNonEmptySlots.Count > 0)
            {
                step = Mathf.Min(allNonEmptySlots.Count, ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(currentPageData.Template, currentPageData.CustomLayoutId));
                currentPageData.AddSlotData(allNonEmptySlots.GetRange(0, step));
                allNonEmptySlots.RemoveRange(0, step);
                currentPageData.UpdateSlotLayout(true);

                numPageModified++;
            }
            else
            {
                //need to remove empty pages
                if (removePageIndexStart == -1)
                {
                    removePageIndexStart = pageIndex;
                }
                removePageCount++;
            }
        }
        //remove empty pages
        if (removePageIndexStart != -1)
        {
            // Pages left without slots form one block at the end of the run, since slots run out
            // in order, and are removed together.
            m_pageDataList.RemoveRange(removePageIndexStart, removePageCount);
        }
        NotifyPageDataChanged();
    }

    /// <summary>
    /// Counts the run of convertible pages starting at nextPageIndex, each of which PushSlots would
    /// refill.
    /// </summary>
    public void SimulatePushSlots(int nextPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        for (int pageIndex = nextPageIndex; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            if (!m_pageDataList[pageIndex].CanApplyTemplate)
            {
                break;
            }
            numPageModified++;
        }
    }

    /// <summary>
    /// Inserts an empty slot at slotIndex on lastPageData and moves all later slots of the
    /// following convertible pages down by one, adding a page when they overflow.
    /// </summary>
    public void PushSlots(int nexPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        List<Ins_SlotItemData> allNonEmptySlotList = new List<Ins_SlotItemData>();
        allNonEmptySlotList.AddRange(lastPageData.SlotDataList);
        //把末尾slot后面开始的slot全部后退一个
        Ins_SlotItemData emptySlot = new Ins_SlotItemData();
        // The new empty slot shifts everything from slotIndex onward one position later.
        allNonEmptySlotList.Insert(slotIndex, emptySlot);

        lastPageData.SlotDataList.Clear();

        for (int pageIndex = nexPageIndex; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            if (!m_pageDataList[pageIndex].CanApplyTemplate)
            {
                break;
            }
            allNonEmptySlotList.AddRange(m_pageDataList[pageIndex].SlotDataList);
            //empty the old page
            m_pageDataList[pageIndex].SlotDataList.Clear();
        }

        // lastPageData is refilled first and is not counted in numPageModified; each following
        // page refilled below is counted.
        int step = Mathf.Min(allNonEmptySlotList.Count, ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(lastPageData.Template, lastPageData.CustomLayoutId));
        lastPageData.AddSlotData(allNonEmptySlotList.GetRange(0, step));
        allNonEmptySlotList.RemoveRange(0, step);
        lastPageData.UpdateSlotLayout(true);

        for (int pageIndex = nexPageIndex; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            lastPageData = m_pageDataList[pageIndex];
            if (!lastPageData.CanApplyTemplate)
            {
                break;
            }
            step = Mathf.Min(allNonEmptySlotList.Count, ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(lastPageData.Template, lastPageData.CustomLayoutId));
            lastPageData.AddSlotData(allNonEmptySlotList.GetRange(0, step));
            allNonEmptySlotList.RemoveRange(0, step);
            lastPageData.UpdateSlotLayout(true);
            numPageModified++;
        }
        // Overflow slots get a new OneByOne page right after the refilled run, or appended when
        // the run reached the end; the position adds numPageModified to nexPageIndex, so it lands
        // after the run when the counter arrived at zero. Capacity 2, pushing at slot 1 of [A, B]
        // followed by [C, D], yields [A, empty], [B, C] and a new page [D].
        if (allNonEmptySlotList.Count > 0)
        {
            if (m_pageDataList.Count > nexPageIndex + numPageModified)
            {
                //插入一页，但不包括最后一页
                m_pageDataList.Insert(nexPageIndex + numPageModified, new Ins_PageItemData(this, Ins_PageDesign_TemplateT.OneByOne, "", allNonEmptySlotList));
            }
            else
            {
                //最后一页之后新开一页
                m_pageDataList.Add(new Ins_PageItemData(this, Ins_PageDesign_TemplateT.OneByOne, "", allNonEmptySlotList));
            }
            allNonEmptySlotList.Clear();
            numPageModified++;
        }

        NotifyPageDataChanged();
    }

    /// <summary>
    /// 把当前步骤的所有submodel子步骤都转换成callout
    /// </summary>
    /// <param name="stepData"></param>
    public void SimulateConvertSubmodelStepsToCallout(Ins_StepItemData stepData, out Ins_SerializedLDrawStep calloutRoot, out int startPageIndex, out int startSlotIndex)
    {
        // Walking back through the serialized steps, the earliest step in the unbroken run sharing
        // stepData's access path becomes the step the callout starts from.
        List<Ins_SerializedLDrawStep> serializedStepList = Ins_StepItemDataManager.Instance.SerializedStepList;
        int stepIndex = serializedStepList.IndexOf(stepData.SerializedStep);
        Ins_SerializedLDrawStep firstSubStep = null;
        for (int i = stepIndex - 1; i >= 0; i--)
        {
            if (!serializedStepList[i].IsAccessPathSame(stepData.SerializedStep))
            {
                break;
            }
            else
            {
                firstSubStep = serializedStepList[i];
            }
        }
        if(firstSubStep != null)
        {
            stepData = Ins_StepItemDataManager.Instance.GetStepItemData(firstSubStep);
        }
        
        /* convert backwards to valid start point */
            Ins_SlotItemData currentSlot = stepData.ParentSlotItemData;
            Ins_PageItemData currentPage = currentSlot.ParentPageItemData;
            int pageIndex = m_pageDataList.IndexOf(currentPage);
            int slotIndex = currentPage.GetSlotIndex(currentSlot);

        //向前逐个判断每个slot是不是可以转换callout。从已选slot，逐个slot向前判断
        bool haveStepBefore = false;
        // From that step's slot the start moves back slot by slot over steps whose path contains
        // that step's path, stopping at the first step that does not; slots without step data are
        // passed over.
        for (int i = pageIndex; i >= 0; i--)
        {
            Ins_PageItemData pageItemData = m_pageDataList[i];
            for (int j = (i == pageIndex ? slotIndex - 1 : pageItemData.SlotDataList.Count - 1); j >= 0; j--)
            {
                Ins_SlotItemData slotItemData = pageItemData.SlotDataList[j];
                if (slotItemData.StepItemData == null)
                {
                    continue;
                }
                if (slotItemData.StepItemData.SerializedStep.IsAccessPathContain(stepData.SerializedStep))
                {
                    slotIndex = j;
                    pageIndex = i;
                }
                else
                {
                    haveStepBefore = true;
                    break;
                }
            }
            if(haveStepBefore)
            {
                break;
            }
        }

        //向后逐个判断每个slot
            startSlotIndex = slotIndex;
            int lastPageIndex = pageIndex;
            int lastSlotIndex = slotIndex;
 
        // All outputs are assigned before the forward scan, so the early return below still leaves
        // them set.
        startPageIndex = pageIndex;

            calloutRoot = stepData.SerializedStep;
            bool hitSubmodelBegin = false;
            bool hitSubmodelAtLastPage = false;
            List<Ins_StepItemData> callOutSubmodels = new List<Ins_StepItemData>();

            List<Ins_SlotItemData> preStepSlotsToBeRemoved = new List<Ins_SlotItemData>(); //仅slotIndex之前的zero step slot会被移除
            for(int i = 0; i < slotIndex; i++)
            {
                preStepSlotsToBeRemoved.Add(currentPage.SlotDataList[i]);
            }

            List<Ins_SlotItemData> subStepSlotsToBeRemoved = new List<Ins_SlotItemData>();  //包语有subcallout的zero step slot
        List<Ins_SlotItemData> notSubStepSlotsToBeRemoved = new List<Ins_SlotItemData>();//从子callout出现后的zero step slot

            // Scans forward from the start, stopping at a page that cannot take a template or at
            // the first step whose access path is null or shorter than the root's.
            for (int i = lastPageIndex; i < m_pageDataList.Count; i++)// 从选中的零件开始向下搜索
            {
            
            Ins_PageItemData lastPageItemData = m_pageDataList[i];
                if (!lastPageItemData.CanApplyTemplate)
                {
                    return;
                }
                for (int j = lastSlotIndex; j < lastPageItemData.SlotDataList.Count; j++)
                {
                    Ins_SlotItemData slotItemData = lastPageItemData.SlotDataList[j];
                    if (!slotItemData.IsForStep)
                    {
                    continue;
                    }
                    if (!hitSubmodelBegin && slotItemData.StepItemData.SerializedStep.IsAccessPathContain(calloutRoot))
                     {
                        callOutSubmodels.Add(slotItemData.StepItemData);
                     }
                    else
                    {
                        hitSubmodelBegin = true;
                        preStepSlotsToBeRemoved.Add(slotItemData);

                        if (slotItemData.StepItemData.SerializedStep.AccessPath == null || slotItemData.StepItemData.SerializedStep.AccessPath.Count < calloutRoot.AccessPath.Count)
                        {
                            hitSubmodelAtLastPage = true;
                            Ins_StepItemData endStepItemData = slotItemData.StepItemData;
                            lastPageIndex = i;

                            for (int k = j + 1; k < lastPageItemData.SlotDataList.Count; k++)
                            {
                                notSubStepSlotsToBeRemoved.Add(lastPageItemData.SlotDataList[k]);
                            }
                            break;
                        }
                    }
                }
                if(hitSubmodelAtLastPage)
                {
                    break;
                }
                lastSlotIndex = 0;
            }
        }

    /// <summary>
    /// Moves the run of steps that begins at the given slot and whose paths contain submodelRoot's
    /// into a new callout on the end step that follows, then lays the remaining slots out again in
    /// pages.
    /// </summary>
    public Ins_CallOutItemData ConvertSubmodelStepsToCallout(Ins_SerializedLDrawStep submodelRoot, int startPageIndex, int startSlotIndex)
    {
        Ins_PageItemData startPage = m_pageDataList[startPageIndex];
        Ins_SlotItemData startSlot = startPage.SlotDataList[startSlotIndex];

        int lastPageIndex = startPageIndex;
        int lastSlotIndex = startSlotIndex;

        int pageIndex = startPageIndex;
        int slotIndex = startSlotIndex;
        bool hitSubmodelBegin = false;
        bool hitSubmodelAtLastPage = false;
        List<Ins_StepItemData> stepListInCallout = new List<Ins_StepItemData>();
        Ins_PageItemData lateHitPageData = null;
        List<Ins_SlotItemData> lastSlotNonEmptyAfterStepSlotList = new List<Ins_SlotItemData>();
        List<Ins_SlotItemData> lastSlotNonEmptyAfterLastStepSlotList = new List<Ins_SlotItemData>();
        Ins_StepItemData endStepItemData = null;

        //startSlotIndex之前的slot保留
        for (int i = 0; i < startSlotIndex; i++)
        {
            // Slots before the start slot on the start page stay on pages.
            lastSlotNonEmptyAfterStepSlotList.Add(startPage.SlotDataList[i]);
        }

        List<Ins_PageItemData> cantConvertPageList = new List<Ins_PageItemData>();
        int emptyStepPageCount = 0;
        //遍历所有Slot。提取出Submodel Step，提取出Submodel步骤后的slot，重新组成Page
        for (; pageIndex < m_pageDataList.Count; pageIndex++)
        {
            Ins_PageItemData pageItemData = m_pageDataList[pageIndex];
            // Pages that cannot hold steps are set aside and reinserted where the walked pages
            // were; every walked page is counted for removal.
            if (!pageItemData.CanHaveStep)
            {
                cantConvertPageList.Add(pageItemData);
                emptyStepPageCount++;
                continue;
            }
            for (; slotIndex < pageItemData.SlotDataList.Count; slotIndex++)
            {

                Ins_SlotItemData slotItemData = pageItemData.SlotDataList[slotIndex];
                if (!slotItemData.IsForStep)
                {
                    continue;
                }
                // Until the first non-contained step, steps join the callout; callouts they
                // already carried are flattened into it and cleared.
                if (!hitSubmodelBegin && slotItemData.StepItemData.SerializedStep.IsAccessPathContain(submodelRoot))
                {
                    if (slotItemData.StepItemData.HasCalloutSteps())
                    {
                        foreach (Ins_CallOutItemData callout in slotItemData.StepItemData.GetCallouts())
                        {
                            stepListInCallout.AddRange(callout.GetCalloutSteps());
                        }

                        slotItemData.StepItemData.ClearCallout(true);
                    }
                    stepListInCallout.Add(slotItemData.StepItemData);
                }
                else
                {
                    // From the first non-contained step on, step slots are kept for the new pages;
                    // slots not for a step are passed over and only those after the end step on
                    // its page are carried.
                    hitSubmodelBegin = true;
                    lastSlotNonEmptyAfterStepSlotList.Add(slotItemData);
                    // The end step, which receives the callout, has no access path or is one for
                    // which submodelRoot.IsAccessPathContainAndNotEq holds; the rest of its page
                    // is carried over as is.
                    if (slotItemData.StepItemData.SerializedStep.AccessPath == null || submodelRoot.IsAccessPathContainAndNotEq(slotItemData.StepItemData.SerializedStep))
                    {
                        hitSubmodelAtLastPage = true;
                        endStepItemData = slotItemData.StepItemData;
                        lateHitPageData = pageItemData;
                        for (int k = slotIndex + 1; k < pageItemData.SlotDataList.Count; k++)
                        {
                            lastSlotNonEmptyAfterLastStepSlotList.Add(pageItemData.SlotDataList[k]);
                        }
                        
                        break;
                    }
                }
            }
            emptyStepPageCount++;
            if (hitSubmodelAtLastPage)
            {
                break;
            }

            slotIndex = 0;
        }

        //用可以转换的页面替换已经不能转换的页面
        m_pageDataList.RemoveRange(startPageIndex, emptyStepPageCount);
        // All walked pages are removed and only the pages that cannot hold steps go back in at the
        // start index.
        m_pageDataList.InsertRange(startPageIndex, cantConvertPageList);

        //convert steps in between these two steps to callout
        foreach (var stepItemData in stepListInCallout)
        {
            stepItemData.IsStepInCallOut = true;
        }
        // The callout's multiplier comes from the root step's SubModelPreviewMultiplier.
        Ins_CallOutItemData newCalloutData = endStepItemData.AddCalloutSteps(stepListInCallout, submodelRoot.SubModelPreviewMultiplier, -1);

        //重新生成submodel step的起始page
        int remainSLot = startPage.GetNumSlotsOfTemplate;
        List<Ins_SlotItemData> newSlotDataList = new List<Ins_SlotItemData>();
        newSlotDataList.AddRange(lastSlotNonEmptyAfterStepSlotList);
        newSlotDataList.AddRange(lastSlotNonEmptyAfterLastStepSlotList);
        int newSlotNum = Mathf.Min(remainSLot, newSlotDataList.Count);
        Ins_PageItemData newPageData = new Ins_PageItemData(this, startPage.Template, startPage.CustomLayoutId, newSlotDataList.GetRange(0, newSlotNum));
        // The first rebuilt page uses the start page's template and layout id; passing
        // startPageIndex++ inserts at the current index and then advances, so rebuilt pages keep
        // their order.
        AddPageData(newPageData, startPageIndex++);
        // An underfilled page pulls slots up from the pages after it.
        if (newSlotDataList.Count < newPageData.GetNumSlotsOfTemplate)
        {
            int fakeInt = 0;
            PullSlotsForChangePageLayout(newPageData, ref fakeInt);
        }
        newSlotDataList.RemoveRange(0, newSlotNum);

        //重新生成其他pages
        while (newSlotDataList.Count > 0)
        {
            // Later pages take their capacity, template and layout id from the page where the end
            // step was found.
            newSlotNum = Mathf.Min(lateHitPageData.GetNumSlotsOfTemplate, newSlotDataList.Count);

            // 用第一个page中的信息构造一个新的page，template和customLayout应该与第一个page保持一致
            // 改动这里需要注意PullSlotsForChangePageLayout函数的逻辑需要修改
            newPageData = new Ins_PageItemData(this, lateHitPageData.Template, lateHitPageData.CustomLayoutId, newSlotDataList.GetRange(0, newSlotNum));
            AddPageData(newPageData, startPageIndex++);
            if (newSlotDataList.Count < newPageData.GetNumSlotsOfTemplate)
            {
                int fakeInt = 0;
                PullSlotsForChangePageLayout(newPageData, ref fakeInt);
            }
            newSlotDataList.RemoveRange(0, newSlotNum);
        }

        NotifyPageDataChanged();
        return newCalloutData;
    }

    /// <summary>
    /// The callout's steps go back in front of the first step slot whose serialized index is
    /// greater than the callout's first step's; with a callout step at 7 and slots for 6 and 9, the
    /// start is the slot holding 9. With no such slot both outputs stay 0.
    /// </summary>
    public void SimulateConvertCalloutToSteps(Ins_CallOutItemData callOutData, out int startPageIndex, out int startSlotIndex)
    {
        // The callout must hold at least one step.
        Ins_StepItemData calloutStep = callOutData.GetCalloutSteps()[0];
        int pageIndex = 0;
        int slotIndex = 0;
        Ins_PageItemData pageData = null;
        bool found = false;
        for (int i = 0; i < PageDataList.Count; i++)
        {
            pageData = PageDataList[i];
            for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
                Ins_SlotItemData slotData = pageData.SlotDataList[j];
                if (slotData.IsForStep && slotData.StepItemData.SerializedStepIndex > calloutStep.SerializedStepIndex)
                {
                    pageIndex = i;
                    slotIndex = j;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                break;
            }
        }
        startPageIndex = pageIndex;
        startSlotIndex = slotIndex;
    }

    /// <summary>
    /// Turns the callout's steps back into slots, inserts them at the start position, and moves the
    /// start page's later slots after them.
    /// </summary>
    public void ConvertCalloutToSteps(Ins_CallOutItemData callOutData, int startPageIndex, int startSlotIndex)
    {
        List<Ins_SlotItemData> newSlotData = new List<Ins_SlotItemData>();
        foreach(var step in callOutData.GetCalloutSteps())
        {
            newSlotData.Add(new Ins_SlotItemData(step));
            step.IsStepInCallOut = false;
        }

        int pageIndex = startPageIndex;
        int slotIndex = startSlotIndex;

        Ins_PageItemData pageData = PageDataList[startPageIndex];
        int slotRemoveCount = pageData.SlotDataList.Count - slotIndex;
        // Non-empty slots from the start position to the end of the page follow the callout steps;
        // empty ones are dropped.
        foreach (var slot in pageData.SlotDataList.GetRange(slotIndex, slotRemoveCount))
        {
            if (!slot.IsEmptySlot)
            {
                newSlotData.Add(slot);
            }
        }
        pageData.SlotDataList.RemoveRange(slotIndex, slotRemoveCount);

        int slotNumPerPage = pageData.GetNumSlotsOfTemplate;

        Ins_PageItemData newPageData = pageData;
        // 填满startPage的最后一个Slot
        if (slotRemoveCount > 0)
        {
            // The freed positions of the start page are refilled first; with capacity 3, [X, Y,
            // Z], start slot 1 and callout steps c1 and c2 give [X, c1, c2], then a new page [Y,
            // Z] that later pulls slots from the pages after it.
            int newSlotNum = Mathf.Min(slotRemoveCount, newSlotData.Count);
            newPageData.AddSlotData(newSlotData.GetRange(0, newSlotNum));
            newPageData.UpdateSlotLayout(true);
            newSlotData.RemoveRange(0, newSlotNum);
            pageIndex++;
        }

        // 根据剩下的Slot重新生成Page
        while (newSlotData.Count > 0)
        {
            int newSlotNum = Mathf.Min(slotNumPerPage, newSlotData.Count);
            List<Ins_SlotItemData> realAddSLots = newSlotData.GetRange(0, newSlotNum);
            // 用第一个page中的信息构造一个新的page，template和customLayout应该与第一个page保持一致
            // 改动这里需要注意PullSlotsForChangePageLayout函数的逻辑需要修改
            newPageData = new Ins_PageItemData(this, pageData.Template, pageData.CustomLayoutId, realAddSLots);
            // Further pages use the start page's template and layout id and go right after it.
            AddPageData(newPageData, pageIndex++);
            
            newSlotData.RemoveRange(0, newSlotNum);
        }
        if (newPageData != null)
        {
            // Only the last page written is topped up when it has free capacity.
            if (newPageData.GetNumSlotsOfTemplate > newPageData.GetNumSlotsNonEmpty)
            {
                //需要重新把slot pull上来
                int fakeInt = 0;
                PullSlotsForChangePageLayout(newPageData, ref fakeInt);
            }
        }
        // The callout is detached from its step and its root removed from the step manager.
        callOutData.RemoveFromParentStep();
        Ins_StepItemDataManager.Instance.RemoveCalloutRoot(callOutData.RootSerializedLDrawStep);
        NotifyPageDataChanged();
    }

    public void ChangeParentSlot(Ins_IPageDesign_ContentItemMeta itemMeta, Ins_PageDesign_SlotItemMeta newParent)
	{
		// No-op when the parent is unchanged; otherwise the item leaves its old slot before
		// joining the new one.
		if (itemMeta.ParentSlotMeta == newParent)
		{
			return;
		}
		itemMeta.ParentSlotMeta.RemoveContent(itemMeta, false, true);
		newParent.AddContent(itemMeta);
	}

	/// <summary>
	/// Copies pages by writing them under a temporary Pages element and reading each Page back, so
	/// only what WriteToXML stores is carried; the copies are new page objects built with this
	/// object as parent.
	/// </summary>
	public List<Ins_PageItemData> ClonePageItemDataList(List<Ins_PageItemData> originalDataList)
	{
		XmlDocument xmlDoc = new XmlDocument();
		XmlElement pagesNode = xmlDoc.CreateElement("Pages");
		xmlDoc.AppendChild(pagesNode);
		//each page is a child node of Pages node
		foreach (var pageData in originalDataList)
		{
			pageData.WriteToXML(xmlDoc, pagesNode);
		}
		List<Ins_PageItemData> cloneData = new List<Ins_PageItemData>();
		XmlNodeList pageDataNodeList = pagesNode.SelectNodes("Page");
		for (int i = 0; i < pageDataNodeList.Count; i++)
		{
			XmlElement pageDataXML = pageDataNodeList.Item(i) as XmlElement;
			Ins_PageItemData newPageData = new Ins_PageItemData(this, pageDataXML);
			cloneData.Add(newPageData);
		}
		return cloneData;
	}

	/// <summary>
	/// False when the file has no save version or its version string is "Editor"; otherwise true
	/// when VersionChecker ranks the save version below the given one.
	/// </summary>
	public bool IsOlderThan(string version)
	{
		Version_Date saveVersion = SaveVersion;
		return saveVersion != null && saveVersion.VersionString != "Editor" && VersionChecker.Compare(SaveVersion, version) < 0;
	}
}
