/*
 * Shows the parts that failed an LXF export in a draggable window and can save the same rows as a
 * tab-separated file. A caller creates it with Instantiate and then calls initContents with five
 * lists of failed parts. initContents drops entries already reported in a higher-priority list,
 * collapses the rest into per-part counts in five dictionaries, sizes the window and hands the
 * dictionaries to the result table. Start wires the buttons, and the TSV export reads those same
 * dictionaries, so the file matches the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ExportAsLxfResultWindow : MonoBehaviour
{
  public UIButton m_CloseButton;

  public UIButton m_OkayButton;

  public UIButton m_ExportAsTSV;

  public ExportAsLxfResult_ResultError m_resultTable;

  public UILabel m_resultError;

  /// <summary>
  /// Each dictionary maps one representative PartInfo per LDraw number to how many times that
  /// number occurred in its list.
  /// </summary>
  Dictionary<PartInfo, int> nonexistingPartInfoDic = new Dictionary<PartInfo, int>();

  Dictionary<PartInfo, int> missingPartInfoDic = new Dictionary<PartInfo, int>();

  Dictionary<PartInfo, int> missingAssemblyInfoDic = new Dictionary<PartInfo, int>();
  
  Dictionary<PartInfo, int> missingDecorationsInfoDic = new Dictionary<PartInfo, int>();

  Dictionary<PartInfo, int> missingStickersInfoDic = new Dictionary<PartInfo, int>();


  public static ExportAsLxfResultWindow Instantiate(int depth = 0)
  {
    var go = (GameObject)GameObject.Instantiate(Resources.Load("ExportAsLxfResultWindow"));
    Transform root = null;

    // A depth of 0 parents the window under PanelForOverlay; any other value uses
    // PanelForOverlayDepth1.
    if (depth == 0)
    {
      root = GameObject.Find("PanelForOverlay").transform;
    }
    else
    {
      root = GameObject.Find("PanelForOverlayDepth1").transform;
    }

    go.transform.SetParent(root);
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;

    // Only the Title child is the drag handle, while the whole widget is what stays inside the
    // first UIRoot's panel.
    var dragger = go.transform.Find("Title").GetComponent<UIDragObject>();
    dragger.restrictWithinPanel = true;
    dragger.contentRect = go.GetComponent<UIWidget>();
    dragger.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

    return go.GetComponent<ExportAsLxfResultWindow>();
  }

  private void Start()
  {
    // Each button is optional; a missing reference just leaves that action unwired.
    if (m_CloseButton != null)
    {
      EventDelegate.Add(m_CloseButton.onClick, () =>
      {
        Destroy(gameObject);
      });
    }
    if (m_OkayButton != null)
    {
      EventDelegate.Add(m_OkayButton.onClick, () =>
      {
        Destroy(gameObject);
      });
    }
    if (m_ExportAsTSV != null)
    {
      EventDelegate.Add(m_ExportAsTSV.onClick, () =>
      {
        // After a header, rows are written in the same order and with the same error labels as
        // ExportAsLxfResult_ResultError.updateTable, one CRLF-terminated line per dictionary
        // entry; missing parts and missing assemblies both appear as ID Unknown.
        FileBrowserHelper.Current.ExportAsTSV(path =>
        {
          StringBuilder _strBuilder = new StringBuilder();
          _strBuilder.AppendFormat("LDrawID\tLEGO ID\tDescription\tQty.\tErrorType\r\n");
          foreach (var nonexistingPartInfo in nonexistingPartInfoDic)
          {
            _strBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
              nonexistingPartInfo.Key.ldrawItemNo, nonexistingPartInfo.Key.lddItemNo, nonexistingPartInfo.Key.description,
              nonexistingPartInfo.Value, "No LEGO Mesh");
          }
          foreach (var missingPartInfo in missingPartInfoDic)
          {
            _strBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
              missingPartInfo.Key.ldrawItemNo, missingPartInfo.Key.lddItemNo, missingPartInfo.Key.description,
              missingPartInfo.Value, "ID Unknown");
          }
          foreach (var missingAssemblyInfo in missingAssemblyInfoDic)
          {
            _strBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
              missingAssemblyInfo.Key.ldrawItemNo, missingAssemblyInfo.Key.lddItemNo, missingAssemblyInfo.Key.description,
              missingAssemblyInfo.Value, "ID Unknown");
          }
          foreach (var missingDecorationsInfo in missingDecorationsInfoDic)
          {
            _strBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
              missingDecorationsInfo.Key.ldrawItemNo, missingDecorationsInfo.Key.lddItemNo, missingDecorationsInfo.Key.description,
              missingDecorationsInfo.Value, "Decorations");
          }
          foreach (var missingStickersInfo in missingStickersInfoDic)
          {
            _strBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
              missingStickersInfo.Key.ldrawItemNo, missingStickersInfo.Key.lddItemNo, missingStickersInfo.Key.description,
              missingStickersInfo.Value, "Stickers");
          }
          // WriteAllText replaces any file already at the chosen path.
          File.WriteAllText(path, _strBuilder.ToString());
        });
      });
    }
  }

  public void initContents(List<PartInfo> nonexistingPartList, List<PartInfo> missingPartList
    , List<PartInfo> missingAssemblyList, List<PartInfo> missingDecorationsList, List<PartInfo> missingStickersList)
  {
    // 서로 다른 list에 중복된게 존재하는 경우 희귀하게 있으므로 체크한다.
    Dictionary<string, PartInfo> cachedDic = new Dictionary<string, PartInfo>();
    int count = 0;
    PartInfo cachedPartInfo = null;

    // The set gathers LDraw numbers list by list, in the order missing parts, assemblies,
    // decorations, stickers, so each later list loses entries whose number appeared in an earlier
    // one; nonexisting parts are checked last, against all four. For example, 3001 in both
    // missingPartList and missingStickersList is kept only as ID Unknown. The RemoveAll calls
    // change the caller's lists.
    HashSet<String> hashSet = new HashSet<String>();
    List<PartInfo> duplicatedPartInfoList = new List<PartInfo>();
    foreach (var item in missingPartList)
    {
      hashSet.Add(item.ldrawItemNo);
    }
    foreach(var item in missingAssemblyList)
    {
      if(hashSet.Contains(item.ldrawItemNo))
      {
        duplicatedPartInfoList.Add(item);
      }
    }
    // Items are matched against the collected duplicates with List.Contains, so removal follows
    // PartInfo's equality.
    missingAssemblyList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
    duplicatedPartInfoList.Clear();

    foreach (var item in missingAssemblyList)
    {
      // The surviving assembly numbers are added only now, so assemblies are never compared
      // against themselves.
      hashSet.Add(item.ldrawItemNo);
    }
    foreach (var item in missingDecorationsList)
    {
      if (hashSet.Contains(item.ldrawItemNo))
      {
        duplicatedPartInfoList.Add(item);
      }
    }
    missingDecorationsList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
    duplicatedPartInfoList.Clear();

    foreach (var item in missingDecorationsList)
    {
      hashSet.Add(item.ldrawItemNo);
    }
    foreach (var item in missingStickersList)
    {
      if (hashSet.Contains(item.ldrawItemNo))
      {
        duplicatedPartInfoList.Add(item);
      }
    }
    missingStickersList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
    duplicatedPartInfoList.Clear();

    foreach (var item in missingStickersList)
    {
      hashSet.Add(item.ldrawItemNo);
    }
    foreach (var item in nonexistingPartList)
    {
      if (hashSet.Contains(item.ldrawItemNo))
      {
        duplicatedPartInfoList.Add(item);
      }
    }
    nonexistingPartList.RemoveAll(item => duplicatedPartInfoList.Contains(item));

    // nonexisting, unknown, missingAssembly 별로 개수 파악,
    foreach (var nonexistingPart in nonexistingPartList)
    {
      // cachedDic is shared by all five loops, so one PartInfo instance stands for a given LDraw
      // number in every dictionary and repeats add to one key. For example, three entries numbered
      // 3001 in missingPartList give missingPartInfoDic[first 3001 entry] = 3.
      if (!cachedDic.TryGetValue(nonexistingPart.ldrawItemNo, out cachedPartInfo))
      {
        cachedDic[nonexistingPart.ldrawItemNo] = nonexistingPart;
        cachedPartInfo = nonexistingPart;
      }
      if (!nonexistingPartInfoDic.TryGetValue(cachedPartInfo, out count))
      {
        count = 0;
      }
      nonexistingPartInfoDic[cachedPartInfo] = count + 1;
    }
    foreach (var unknownPart in missingPartList)
    {
      if (!cachedDic.TryGetValue(unknownPart.ldrawItemNo, out cachedPartInfo))
      {
        cachedDic[unknownPart.ldrawItemNo] = unknownPart;
        cachedPartInfo = unknownPart;
      }
      if (!missingPartInfoDic.TryGetValue(cachedPartInfo, out count))
      {
        count = 0;
      }
      missingPartInfoDic[cachedPartInfo] = count + 1;
    }
    foreach (var missingAssemblyPart in missingAssemblyList)
    {
      if (!cachedDic.TryGetValue(missingAssemblyPart.ldrawItemNo, out cachedPartInfo))
      {
        cachedDic[missingAssemblyPart.ldrawItemNo] = missingAssemblyPart;
        cachedPartInfo = missingAssemblyPart;
      }
      if (!missingAssemblyInfoDic.TryGetValue(cachedPartInfo, out count))
      {
        count = 0;
      }
      missingAssemblyInfoDic[cachedPartInfo] = count + 1;
    }
    foreach (var decorationPart in missingDecorationsList)
    {
      if (!cachedDic.TryGetValue(decorationPart.ldrawItemNo, out cachedPartInfo))
      {
        cachedDic[decorationPart.ldrawItemNo] = decorationPart;
        cachedPartInfo = decorationPart;
      }
      if (!missingDecorationsInfoDic.TryGetValue(cachedPartInfo, out count))
      {
        count = 0;
      }
      missingDecorationsInfoDic[cachedPartInfo] = count + 1;
    }
    foreach (var stickerPart in missingStickersList)
    {
      if (!cachedDic.TryGetValue(stickerPart.ldrawItemNo, out cachedPartInfo))
      {
        cachedDic[stickerPart.ldrawItemNo] = stickerPart;
        cachedPartInfo = stickerPart;
      }
      if (!missingStickersInfoDic.TryGetValue(cachedPartInfo, out count))
      {
        count = 0;
      }
      missingStickersInfoDic[cachedPartInfo] = count + 1;
    }

    // Without a result table the counts are still kept, so TSV export works but nothing is drawn.
    if (m_resultTable == null)
    {
      return;
    }

    // Rows are distinct parts, not quantities, and at most 10 rows add height, 30 units each. With
    // 4 rows the table bottom sits at -60 - 120 = -180 and the window height is 160 + 120 = 280;
    // 15 rows give -360 and 460, and the rest scroll.
    var rowCount = nonexistingPartInfoDic.Count + missingPartInfoDic.Count + missingAssemblyInfoDic.Count + missingDecorationsInfoDic.Count + missingStickersInfoDic.Count;
    m_resultTable.GetComponent<UIWidget>().bottomAnchor.absolute = -60 - Mathf.Min(rowCount,10) * 30;
    transform.GetComponent<UIWidget>().height = 160 + Mathf.Min(rowCount, 10) * 30;
    m_resultError.text = "The following parts failed to export.";
    m_resultTable.updateTable(nonexistingPartInfoDic, missingPartInfoDic, missingAssemblyInfoDic, missingDecorationsInfoDic, missingStickersInfoDic);
  }
}
