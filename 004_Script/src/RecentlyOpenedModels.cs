/*
 * Tracks recently opened model files as two parallel lists: paths, and per path a list of camera
 * states. The same index in both lists refers to the same model, the oldest entry is first and the
 * newest is last. Every mutating method keeps the two lists the same length and raises onChanged
 * when something changed. ToString and the string constructor use the same text format: entries
 * separated by ',', each a path followed by '?'-prefixed camera strings.
 */
using System.Collections.Generic;

public class RecentlyOpenedModels
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Invoked after addModel, after RemoveModel when a path is found, after Refresh when any path
    /// was dropped, and after Clear.
    /// </summary>
    public VoidDelegate onChanged;

    private List<List<CameraControlInfo>> recentlyOpenedModelCameraControlList;

    private List<string> recentlyOpenedModelPathList;

    /// <summary>
    /// Starts with three sample models under the app directory, each paired with an empty camera
    /// list to keep the lists parallel.
    /// </summary>
    public RecentlyOpenedModels()
    {
        recentlyOpenedModelPathList = new List<string>();
        recentlyOpenedModelPathList.Add(Script.Supports.StudioPathBase<Script.Supports.StudioPath.AppDirectory>
            .Instance.Path + "/Sample/Commuter Rail Station.io");
        recentlyOpenedModelPathList.Add(
            Script.Supports.StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance
                .Path + "/Sample/apple_macintosh_1984.io");
        recentlyOpenedModelPathList.Add(Script.Supports.StudioPathBase<Script.Supports.StudioPath.AppDirectory>
            .Instance.Path + "/Sample/Cougar.io");

        recentlyOpenedModelCameraControlList = new List<List<CameraControlInfo>>();
        recentlyOpenedModelCameraControlList.Add(new List<CameraControlInfo>());
        recentlyOpenedModelCameraControlList.Add(new List<CameraControlInfo>());
        recentlyOpenedModelCameraControlList.Add(new List<CameraControlInfo>());
    }

    /// <summary>
    /// Null or empty text keeps the sample defaults; otherwise the parsed entries replace them. For
    /// example, "a.io?X?Y,b.io" gives paths [a.io, b.io] with camera strings [[X, Y], []]. Blank
    /// entries are skipped, and a path containing ',' or '?' is split at that character.
    /// </summary>
    public RecentlyOpenedModels(string contents) : this()
    {
        if (string.IsNullOrEmpty(contents)) return;

        recentlyOpenedModelPathList.Clear();
        recentlyOpenedModelCameraControlList.Clear();

        var contentList = contents.Split(',');

        foreach (var content in contentList)
            if (content.Trim().Length != 0)
            {
                var stringInfo = content.Split('?');

                if (stringInfo.Length >= 2)
                {
                    recentlyOpenedModelPathList.Add(stringInfo[0]);
                    var cameraControlList = new List<CameraControlInfo>();
                    recentlyOpenedModelCameraControlList.Add(cameraControlList);

                    for (var i = 1; i < stringInfo.Length; ++i)
                        cameraControlList.Add(new CameraControlInfo(stringInfo[i]));
                }
                else
                {
                    recentlyOpenedModelPathList.Add(content);
                    recentlyOpenedModelCameraControlList.Add(new List<CameraControlInfo>());
                }
            }
    }

    /// <summary>
    /// Both properties return the live lists, so callers that edit them must keep the two lists in
    /// step.
    /// </summary>
    public List<string> RecentlyOpenedModelPathList => recentlyOpenedModelPathList;

    public List<List<CameraControlInfo>> RecentlyOpenedModelCameraControlList => recentlyOpenedModelCameraControlList;

    /// <summary>
    /// Moves an already listed path to the end, carrying its old camera list along unless new
    /// camera states are captured. With saveCameraControlInfo and a current world, one
    /// CameraControlInfo is recorded per viewport, in ViewportList order, holding the orbit state
    /// plus the orthographic size and mode.
    /// </summary>
    public void addModel(string modelPath, bool saveCameraControlInfo = false)
    {
        var findIndex = recentlyOpenedModelPathList.IndexOf(modelPath);

        List<CameraControlInfo> controls = null;

        if (findIndex >= 0 && recentlyOpenedModelCameraControlList.Count > findIndex)
        {
            controls = recentlyOpenedModelCameraControlList[findIndex];

            recentlyOpenedModelPathList.RemoveAt(findIndex);
            recentlyOpenedModelCameraControlList.RemoveAt(findIndex);
        }

        recentlyOpenedModelPathList.Add(modelPath);

        if (!saveCameraControlInfo || GameWorld.Current == null)
        {
            if (controls == null) controls = new List<CameraControlInfo>();

            recentlyOpenedModelCameraControlList.Add(controls);
        }
        else if (GameWorld.Current != null)
        {
            var newControls = new List<CameraControlInfo>();

            foreach (var viewport in ViewportsManager.Instance.ViewportList)
            {
                var control = new CameraControlInfo();
                viewport.ViewportCameraRig.OrbitControl.exportTo(control);
                control.orthographicScale = viewport.ViewportCameraRig.RaycastCamera.orthographicSize;
                control.isOrthographicMode = viewport.ViewportCameraRig.RaycastCamera.orthographic;
                newControls.Add(control);
            }

            recentlyOpenedModelCameraControlList.Add(newControls);
        }


        // Each call adds at most one entry, so one removal from the front keeps the list at ten.
        // For example, adding to a full list of 10 gives 11, and the oldest entry is dropped.
        if (recentlyOpenedModelPathList.Count > 10)
        {
            recentlyOpenedModelPathList.RemoveAt(0);
            recentlyOpenedModelCameraControlList.RemoveAt(0);
        }

        if (onChanged != null) onChanged();
    }

    public void RemoveModel(string modelPath)
    {
        var findIndex = recentlyOpenedModelPathList.IndexOf(modelPath);

        if (findIndex >= 0)
        {
            recentlyOpenedModelPathList.RemoveAt(findIndex);
            recentlyOpenedModelCameraControlList.RemoveAt(findIndex);
        }
        else
            return;

        if (onChanged != null) onChanged();
    }

    /// <summary>
    /// Walks a copy of the paths while i tracks the position in the live lists. i moves on only
    /// when a file exists, because a removal shifts the next item into slot i. Example: [a missing,
    /// b, c missing] leads to removal at 0, then b is kept with i = 1, then removal at 1, leaving
    /// [b].
    /// </summary>
    public void Refresh()
    {
        var pathList = new List<string>(recentlyOpenedModelPathList);

        var isChanged = false;

        var i = 0;

        for (var j = 0; j < pathList.Count; j++)
            if (!System.IO.File.Exists(pathList[j]))
            {
                isChanged = true;
                recentlyOpenedModelPathList.RemoveAt(i);
                recentlyOpenedModelCameraControlList.RemoveAt(i);
            }
            else
            {
                i++;
            }


        if (isChanged && onChanged != null) onChanged();
    }

    public void Clear()
    {
        recentlyOpenedModelPathList.Clear();
        recentlyOpenedModelCameraControlList.Clear();

        if (onChanged != null) onChanged();
    }

    /// <summary>
    /// Builds the text form read by the string constructor. For example, paths [a, b] with camera
    /// lists [[X], []] give "a?X,b". The trailing comma is cut off, and an empty list gives "".
    /// </summary>
    public override string ToString()
    {
        var contents = "";

        for (var i = 0; i < recentlyOpenedModelPathList.Count; i++)
        {
            var modelPath = recentlyOpenedModelPathList[i];

            contents += modelPath;

            for (var j = 0; j < recentlyOpenedModelCameraControlList[i].Count; j++)
            {
                contents += "?";
                contents += recentlyOpenedModelCameraControlList[i][j].WriteToString();
            }

            contents += ",";
        }

        if (contents.Length > 0)
            return contents.Substring(0, contents.Length - 1);

        return contents;
    }
}
