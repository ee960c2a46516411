/*
 * Keeps the shared list of viewports, tracks which one is current and hovered, and edits the saved
 * viewport layout in Preferences. The layout is an array of slot positions with a matching camera
 * orientation array. A Single slot splits into Left and Right, and either side splits again into
 * top and bottom, up to four slots. AddNewViewport and removeViewport rewrite the arrays and the
 * count and then call NotifyViewportLayoutChanged, while changes of the current viewport raise
 * onViewportChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.Preference;
using Script.PriviNex.Analytics;
using Script.UI_Script.Viewport;

public class ViewportsManager
{
    /// <summary>
    /// Lock object guarding the lazy creation of the singleton in Instance.
    /// </summary>
    private static readonly object syncRoot = new object();
    private static ViewportsManager _instance;

    private bool m_isHoverViewport = false;

    private Viewport mCurrentViewport;

    public delegate void VoidDelegate();

    public VoidDelegate onViewportChanged;

    private UIWidget uiWidget;

    private readonly List<Viewport> viewportList;

    private ViewportsManager()
    {
        viewportList = new List<Viewport>();
    }

    public bool IsHoverViewport
    {
        get
        {
            return m_isHoverViewport;
        }
        set
        {
            // Setting the flag also tells the cursor manager, when one exists, whether this
            // manager wants the dedicated viewport cursor.
            m_isHoverViewport = value;
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.SubscribeToUseDedicatedCursor(m_isHoverViewport, this);
            }
        }
    }

    public static ViewportsManager Instance
    {
        get
        {
            // Creation happens inside the lock so that two threads cannot both construct an
            // instance.
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new ViewportsManager();
            }

            return _instance;
        }
    }


    public Viewport HoverViewport
    {
        get;
        set;
    }

    public Viewport CurrentViewport
    {
        get
        {
            // With no current viewport, the first listed one is chosen through the setter, so it
            // is marked selected and listeners are told; an empty list yields null.
            if (mCurrentViewport == null)                
                if (viewportList.Count > 0) 
                    CurrentViewport = viewportList[0];

            return mCurrentViewport;
        }

        set
        {
            // Assigning the same viewport does nothing; otherwise the old one is deselected, the
            // new one selected and the change announced.
            if (mCurrentViewport != value)
            {
                if (mCurrentViewport != null)
                    mCurrentViewport.setSelected(false);

                mCurrentViewport = value;

                if (mCurrentViewport != null)
                    mCurrentViewport.setSelected(true);

                NotifyViewportChanged();
            }
        }
    }

    public CameraOrientationT CurrentViewportCameraOrientation
    {
        get
        {
            // Requires a current viewport, so the viewport list must not be empty.
            return CurrentViewport.ViewportCameraRig.OrbitControl.ViewportCameraOrientation;
        }
    }

    public List<Viewport> ViewportList
    {
        get { return viewportList; }
    }

    
    public bool IsPossibleToAddNewViewport()
    {
        ViewportsLayoutInfo info = Preferences.Instance.ViewportsLayoutInfo;
        // Only an undivided slot (Single, Left or Right) of the current viewport can be split;
        // quarter slots cannot.
        ViewportsLayoutInfo.ViewportLayoutT layout = info.Positions[ViewportsManager.Instance.CurrentViewport.LocalIndex];
        if (layout == ViewportsLayoutInfo.ViewportLayoutT.Single || layout == ViewportsLayoutInfo.ViewportLayoutT.Left || layout == ViewportsLayoutInfo.ViewportLayoutT.Right)
            return true;
        else
            return false;
    }

    public bool IsPossibleToRemoveViewport()
    {
        // Removal is refused only when exactly one viewport remains.
        if (Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 1)            
            return false;            
        else            
            return true;            
    }
    
    public void AddNewViewport(int selectingViewportIndex)
    {
        ViewportsLayoutInfo info = Preferences.Instance.ViewportsLayoutInfo;

        ViewportsLayoutInfo.ViewportLayoutT layout = info.Positions[selectingViewportIndex];
        // Quarter slots are rejected, as in IsPossibleToAddNewViewport, but the check uses the
        // given index instead of the current viewport's.
        if (layout != ViewportsLayoutInfo.ViewportLayoutT.Single && 
            layout != ViewportsLayoutInfo.ViewportLayoutT.Left && 
            layout != ViewportsLayoutInfo.ViewportLayoutT.Right)
        {
            return;
        }

        // At most four viewports exist, and the new one always goes at the end of the arrays.
        if (info.NumOfViewport < 4 && layout != ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
        {
            // New arrays one entry longer are built and filled from the old ones; the added
            // orientation is set to Free below.
            ViewportsLayoutInfo.ViewportLayoutT[] newPositions = new ViewportsLayoutInfo.ViewportLayoutT[info.NumOfViewport + 1];
            CameraOrientationT[] newCameraOrientations = new CameraOrientationT[info.NumOfViewport + 1];

            for (int index = 0; index < info.NumOfViewport; index++)
            {
                newPositions[index] = info.Positions[index];
                newCameraOrientations[index] = info.CameraOrientations[index];
            }

            // Example: with one Single viewport at index 0 the result is [Left, Right]; splitting
            // that Left then gives [LeftTop, Right, LeftBottom].
            switch (layout)
            {
                case ViewportsLayoutInfo.ViewportLayoutT.Single:
                    newPositions[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    newPositions[info.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    break;

                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                    newPositions[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.LeftTop;
                    newPositions[info.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.LeftBottom;
                    break;

                case ViewportsLayoutInfo.ViewportLayoutT.Right:
                    newPositions[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.RightTop;
                    newPositions[info.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.RightBottom;
                    break;
            }

            // Both split lines are reset to the middle of the area left between the side panels;
            // the height calculation also subtracts a fixed 100.
            info.SplitPosX = (Screen.width - Preferences.Instance.LayoutInfo.RightWidth - Preferences.Instance.LayoutInfo.LeftWidth) / 2;
            info.SplitPosY = (Screen.height - Preferences.Instance.LayoutInfo.BottomHeight - 100) / 2;

            newCameraOrientations[info.NumOfViewport] = CameraOrientationT.Free;

            info.Positions = newPositions;
            info.CameraOrientations = newCameraOrientations;

            // The count is raised only after the new arrays are stored, and then the layout change
            // is announced.
            info.NumOfViewport++;

            Preferences.Instance.NotifyViewportLayoutChanged();
        }
    }

    
    public void removeViewport(int selectingViewportIndex)
    {
        ViewportsLayoutInfo info = Preferences.Instance.ViewportsLayoutInfo;

        // A lone viewport is never removed; a Single slot also returns below without any change.
        if (info.NumOfViewport == 1)
            return;

        ViewportsLayoutInfo.ViewportLayoutT layout = info.Positions[selectingViewportIndex];

        // The sibling of the removed slot takes over its space. Example: removing index 2 from
        // [LeftTop, Right, LeftBottom] turns LeftTop into Left, and compaction then gives [Left,
        // Right] with a count of 2.
        switch (layout)
        {
            case ViewportsLayoutInfo.ViewportLayoutT.Single:
                return;

            case ViewportsLayoutInfo.ViewportLayoutT.Left:
                // When the whole left half goes, the right side slides over: Right becomes Single,
                // RightTop becomes Left and RightBottom becomes Right.
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    switch (info.Positions[i])
                    {
                        case ViewportsLayoutInfo.ViewportLayoutT.Right:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
                            break;

                        case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                            break;

                        case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                            break;
                    }
                }
                break;

            // Removing one quarter makes its partner in the same column take the full half.
            case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    if (info.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom)
                    {
                        info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    }
                }
                break;

            case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    if (info.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.LeftTop)
                    {
                        info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    }
                }
                break;

            // Mirror of the Left case: the left side takes the freed space when the right half is
            // removed.
            case ViewportsLayoutInfo.ViewportLayoutT.Right:
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    switch (info.Positions[i])
                    {
                        case ViewportsLayoutInfo.ViewportLayoutT.Left:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
                            break;

                        case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                            break;

                        case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                            info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                            break;
                    }
                }

                break;

            case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    if (info.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
                    {
                        info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    }
                }

                break;

            case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                for (int i = 0; i < info.NumOfViewport; i++)
                {
                    if (info.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.RightTop)
                    {
                        info.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    }
                }

                break;
        }

        // Positions and CameraOrientations are compacted in place; both keep their old length.
        for (int i = selectingViewportIndex; i < info.NumOfViewport - 1; i++)
        {
            info.Positions[i] = info.Positions[i + 1];
            info.CameraOrientations[i] = info.CameraOrientations[i + 1];
        }

        // Only the count shrinks; entries past the new count keep their old values, and loops here
        // are bounded by NumOfViewport.
        info.NumOfViewport--;

        Preferences.Instance.NotifyViewportLayoutChanged();
    }

    public void NotifyViewportChanged()
    {
        // Invokes onViewportChanged only when something has subscribed.
        if (onViewportChanged != null)
            onViewportChanged();
    }
}
