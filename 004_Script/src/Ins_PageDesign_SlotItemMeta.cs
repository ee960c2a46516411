/*
 * Holds the content metas of one slot and keeps them in step with the slot's data. Data events
 * from the Ins_SlotItemData are forwarded, and NotifyChanged first adds or removes metas to match
 * the data's content list, then raises onChanged and tells the parent page. Adding or removing
 * content through the two routed methods changes the metas directly and sends the data change
 * through the wrapper with undo options.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Ins_PageDesign_SlotItemMeta
{
    #region delegates
    public delegate void VoidDelegate();
    #endregion

    #region members

    /// <summary>
    /// Listeners are called with no arguments; the slot view listens here and raises its own dirty
    /// flags.
    /// </summary>
    public VoidDelegate	onChanged;
    public VoidDelegate	onStepLayoutChanged;
    public VoidDelegate	onSelectionStateChanged;
    Ins_SlotItemData m_slotData;

    Ins_PageDesign_ContentMetas m_contents;

    bool m_IsSelected = false;

    Ins_PageDesign_PageItemMeta m_parentPageMeta;

    #endregion members
    #region properties

    /// <summary>
    /// Created on first read and linked back to this slot, so callers never see null.
    /// </summary>
    public Ins_PageDesign_ContentMetas Contents
    {
        get
        {
            if (m_contents == null)
            {
                m_contents = new Ins_PageDesign_ContentMetas();
                m_contents.ParentSlotMeta = this;
            }
            return m_contents;
        }
        set
        {
            // Assigning a new contents object resyncs it with the slot data through NotifyChanged.
            if (m_contents == value) return;
            m_contents = value;
            NotifyChanged();
        }
    }

    public Ins_SlotItemData SlotData
    {
        get{ return m_slotData; }
        set
        {
            
            // Moves the data event subscriptions from the old data to the new, skipping null on
            // either side.
            if (m_slotData == value) return;
            if (m_slotData != null)
            {
                RemoveEventHandler();
            }

            m_slotData = value;
            if (m_slotData != null)
            {
                AddEventHandler();
            }
        }
    }

    public bool IsSelected{
        get{return m_IsSelected;}
        set
        {
            // Notifies even when the value does not change.
            m_IsSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public bool IsForStep
    {
        get
        {
            if(Contents == null)
            {
                return false;
            }
            return Contents.IsForStep;

        }
        set
        {
            if(Contents != null)
            {
                Contents.IsForStep = value;
            }
        }
    }

    public Ins_PageDesign_PageItemMeta ParentPageMeta{
        get{ return m_parentPageMeta;}
        set{ m_parentPageMeta = value; }
    }


    #endregion properties

    #region methods

    /// <summary>
    /// Add this eventHandler to SlotItemMeta class.
    /// </summary>
    void AddEventHandler()
    {
        m_slotData.onDataChanged += NotifyChanged;
        m_slotData.onStepLayoutChanged += NotifyStepLayoutChanged;
    }

    void RemoveEventHandler()
    {
        m_slotData.onDataChanged -= NotifyChanged;
        m_slotData.onStepLayoutChanged -= NotifyStepLayoutChanged;
    }

    /// <summary>
    /// Syncs metas with the data before telling listeners. If the data holds [A, B, C] and the
    /// metas hold [A, D], D's meta is removed, the copy shrinks to [B, C], and metas for B and C
    /// are added. m_slotData must be set.
    /// </summary>
    public void NotifyChanged()
    {
        //remove not-existed meta
        List<Ins_IContentItemData> contentDataList = new List<Ins_IContentItemData>(m_slotData.ContentDataList);
        if(m_contents != null)
        {
            // Drops metas whose data item is no longer in the slot data.
            m_contents.ContentsList.RemoveAll(x => { return !m_slotData.ContentDataList.Contains(x.ContentsItemData);});
            foreach(var contentMeta in m_contents.ContentsList)
            {
                // Whatever is left in the copy has no meta yet.
                contentDataList.Remove(contentMeta.ContentsItemData);
            }
        }

        foreach(var contentData in contentDataList)
        {
            // Goes through the Contents getter, so a missing contents object is created here.
            Contents.AddContent(contentData);
        }

        if (onChanged != null)
        {
            onChanged();
        }

        // Lets the parent page react after this slot's own listeners have run.
        if (ParentPageMeta != null)
        {
            ParentPageMeta.NotifyChildStateChanged();
        }
    }


    public void NotifyStepLayoutChanged()
    {
        if (onStepLayoutChanged != null)
        {
            onStepLayoutChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {

        if (onSelectionStateChanged != null)
        {
            onSelectionStateChanged();
        }
    }

    public Ins_PageDesign_SlotItemMeta()
    {

    }

    public Ins_PageDesign_SlotItemMeta(Ins_SlotItemData slotData)
    {
        // Subscribing first means later data events reach this meta; no change notification is
        // raised while the initial metas are built.
        SlotData = slotData;
        for(int i = 0;i < slotData.ContentDataList.Count; i++)
        {
            Contents.AddContent(slotData.ContentDataList[i]);
        }
    }

    /// <summary>
    /// Builds a slot around a single step meta with no slot data attached.
    /// </summary>
    public Ins_PageDesign_SlotItemMeta(Ins_PageDesign_StepItemMeta stepItemMeta) : this()
    {
        Contents.ContentsList.Add(stepItemMeta);
        stepItemMeta.ParentSlotMeta = this;
    }

    public void UpdateContents(Ins_PageDesign_ContentMetas contents)
    {
        // Passing the current contents object does nothing.
        if (contents == Contents) return;
        Contents = contents;
        Contents.ParentSlotMeta = this;
        foreach (Ins_IPageDesign_ContentItemMeta meta in Contents.ContentsList)
        {
            // Each meta is pointed back at this slot so later lookups from a meta reach the new
            // owner.
            meta.ParentSlotMeta = this;
        }
        NotifyChanged();
    }

    /// <summary>
    /// Why this is valid.
    /// Because the extra content(ex: StepImage, ArrowItem, Text) is slotMeta's property.
    /// So that there is no difference between deserializing data or creating data.
    /// </summary>
    /// <param name="contentMeta"></param>
    public void AddContent(Ins_IPageDesign_ContentItemMeta contentMeta)
    {
        // Updates the meta list and the slot data directly, with no undo or wrapper call.
        Contents.AddContent(contentMeta);
        SlotData.AddContentData(contentMeta.ContentsItemData);
    }

    public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData, bool useUndo = true, bool isUserAction = true)
    {
        Ins_IPageDesign_ContentItemMeta contentMeta = Contents.AddContent(contentData);
        // Sends the data addition through the wrapper singleton, which receives the undo and
        // user-action flags.
        BelleMexWrapper.Instance.Ins_PageDesign_AddContentItem(m_slotData, contentData, useUndo, isUserAction);
        return contentMeta;
    }

    public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta, bool notifyChange = true, bool useUndo = true)
    {
        // Removes the meta locally, then lets the wrapper delete the data item; notifyChange and
        // useUndo are passed through.
        m_contents.RemoveContent(contentMeta);
        BelleMexWrapper.Instance.Ins_PageDesign_DeleteContentItem(m_slotData, contentMeta.ContentsItemData, notifyChange, useUndo);
        if (ParentPageMeta != null)
        {
            ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void Destroy()
    {
        // Detaches from the slot data before each content meta is told to destroy itself.
        RemoveEventHandler();

        foreach (Ins_IPageDesign_ContentItemMeta contentItem in Contents.ContentsList)
        {
            contentItem.Destroy();
        }
    }



    #endregion methods
}
