/*
 * Draws an on-screen debug overlay of the connectivity data held by the global connectivity
 * manager, and clears spawned debug objects when that manager reports a change. OnGUI paints
 * translucent squares for each screen-space grid sample and for each sample of the dragged
 * connectivities, colored by connectivity type, with a red line from each square to the projected
 * position of its connectivity. It then marks connectivities that have connections with black
 * squares. Start subscribes to the manager's Updated event, which only raises a flag, and Update
 * consumes that flag once per frame and destroys every object in connectivityGOList.
 */
using Infohazard.Core;
using Script.Supports;
using Script.Supports.Utils;
using Studio.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;

public class ConnectivityWorld : MonoBehaviour
{
    private GlobalConnectivityManager globalConnectivityManager;
    private Dictionary<ColliderType, GUIStyle> colliderTypeToGUIStyleMap = new Dictionary<ColliderType, GUIStyle>();
    /// <summary>
    /// Objects destroyed, and the list emptied, each time the update flag is consumed.
    /// </summary>
    private List<GameObject> connectivityGOList = new List<GameObject>();
    private Dictionary<ConnectivityType, GUIStyle> connTypeToGUIStyleMap = new Dictionary<ConnectivityType, GUIStyle>();
    /// <summary>
    /// Set by the Updated handler and cleared in Update, so several Updated raises within one frame
    /// lead to a single cleanup pass.
    /// </summary>
    private bool mNeedUpdateConnectivityWorld;

    /// <summary>
    /// Inspector toggles for the three OnGUI layers: existing connections, dragged connectivity
    /// samples and screen-space grid samples.
    /// </summary>
    public bool drawConnection = true;
    public bool drawConnInDragging = true;
    public bool drawConnInWorld = true;

    /// <summary>
    /// Types not listed here draw in black.
    /// </summary>
    private static Color GetColorForConnectivityType(ConnectivityType connectivityType)
    {
        switch (connectivityType)
        {
            case ConnectivityType.FacePlate: return Color.blue;
            case ConnectivityType.TubeConnectivity: return Color.cyan;
            case ConnectivityType.AxleHoleConnectivity: return Color.red;
            case ConnectivityType.IndentConnect: return Color.magenta;
            case ConnectivityType.BendConnectivity: return Color.yellow;
            default: return Color.black;
        }
    }

    private void OnGUI()
    {
        // Each square is a size-by-size rect centered on its point, sized from the connectivity
        // grid cell size.
        var size = globalConnectivityManager.ConnectivityGridSize.UnitValueXZ();
        var vec = new float2(size, size);
        int statIndex = 0;

        // All projections use the first camera in Camera.allCameras.
        var camera = Camera.allCameras[0];
        var rectMin = (float2)camera.pixelRect.min;

        if (drawConnInWorld)
        {
            foreach (ScreenSpaceGridCell cell in globalConnectivityManager.ScreenSpaceConnectivityGrid)
            {
                int count = cell.Count;

                if (count == 0) continue;

                for (int i = 0; i < count; i++)
                {
                    NativeConnectivitySampleInfo nativeConnectivitySampleInfo = cell[i];

                    var screenPosition = (float2)nativeConnectivitySampleInfo.ScreenPositionRounded;

                    IConnectivity connectivity = globalConnectivityManager.GetConnectivityAtIndex(nativeConnectivitySampleInfo.Connectivity.Index);

                    var color = GetColorForConnectivityType(connectivity.ConnectivityType);
                    color.a = 0.3f;
                    GUI.color = color;
                    statIndex++;

                    var drawingPosition = screenPosition;
                    // Screen coordinates start at the bottom-left but GUI coordinates start at the
                    // top-left, so y is flipped; with Screen.height 1080, a sample at y 100 is
                    // drawn at y 980.
                    drawingPosition.y = (float)(Screen.height - drawingPosition.y);

                    GUI.DrawTexture(new Rect((Vector2)(drawingPosition - vec * 0.5f), (Vector2)vec), Texture2D.whiteTexture);

                    // Projects the connectivity's world position to its real screen point, so the
                    // line shows how far the rounded sample lies from it.
                    var trueScreenPos = (float2)MathUtility.ToXY(camera.WorldToScreenPoint(connectivity.Position));
                    trueScreenPos.y = Screen.height - trueScreenPos.y;

                    var vectorBetween = (Vector2)(trueScreenPos - drawingPosition);
                    // With forward as the view axis, LookRotation turns local +y toward
                    // vectorBetween; placing the GUI matrix at the square's center makes the
                    // 2-wide, dist-long rect along +y a line from the square to the connectivity.
                    var rot = Quaternion.LookRotation(Vector3.forward, vectorBetween);
                    var matR = GUI.matrix;
                    GUI.matrix = Matrix4x4.TRS(((Vector2)drawingPosition), rot, Vector3.one);
                    var dist = vectorBetween.magnitude;
                    GUI.color = Color.red;
                    GUI.DrawTexture(new Rect(-1, 0, 2, dist), Texture2D.whiteTexture);
                    // Restoring the saved matrix keeps later squares unrotated.
                    GUI.matrix = matR;


                }
            }
        }

        if (drawConnInDragging)
        {
            var draggingConn = globalConnectivityManager.DraggingConnInfoList;
            var draggingConnItem = globalConnectivityManager.DraggingMatrixItemInfoList;

            ProjectionInfo projectionInfo = ProjectionInfo.FromCamera(camera, SubModelEditingManager.Instance);

            // Both dragging lists are walked as one index range; with lengths 3 and 2, j runs from
            // 0 to 4 and j = 4 reads draggingConnItem[1].
            var count = draggingConn.Length + draggingConnItem.Length;
            for (int j = 0; j < count; j++)
            {
                var nativeConnectivityDirectionInfo = j < draggingConn.Length ? draggingConn[j] : draggingConnItem[j - draggingConn.Length];

                IConnectivity connectivity = globalConnectivityManager.GetConnectivityAtIndex(nativeConnectivityDirectionInfo.Index);
                // Expands the dragged connectivity into the screen-space samples it covers, using
                // the camera projection and the grid size.
                var connectivityScreenSpacePositionSet = new ConnectivityScreenSpacePositionSet(nativeConnectivityDirectionInfo, projectionInfo, globalConnectivityManager.ConnectivityGridSize);
                foreach (NativeConnectivitySampleInfo nativeConnectivityInfo in connectivityScreenSpacePositionSet)
                {
                    var connectivityScreenSpacePosition = nativeConnectivityInfo.ScreenPositionRounded;
                    var color = GetColorForConnectivityType(connectivity.ConnectivityType);
                    color.a = 0.1f;
                    GUI.color = color;

                    var screenPosition = (float2)connectivityScreenSpacePosition;

                    var drawingPosition = screenPosition;
                    drawingPosition.y = (float)(Screen.height - drawingPosition.y);

                    GUI.DrawTexture(new Rect((Vector2)(drawingPosition - vec * 0.5f), (Vector2)vec), Texture2D.whiteTexture);

                    // The line targets the connectivity that the sample itself references, looked
                    // up apart from the dragged one that set the square's color.
                    var connectivity1 = globalConnectivityManager.GetConnectivityAtIndex(nativeConnectivityInfo.Connectivity.Index);
                    var conScreenPos = (float2)MathUtility.ToXY(camera.WorldToScreenPoint(connectivity1.Position));
                    conScreenPos.y = Screen.height - conScreenPos.y;

                    var vectorBetween = (Vector2)(conScreenPos - drawingPosition);
                    var rot = Quaternion.LookRotation(Vector3.forward, vectorBetween);
                    var matR = GUI.matrix;
                    GUI.matrix = Matrix4x4.TRS(((Vector2)drawingPosition), rot, Vector3.one);



                    var dist = vectorBetween.magnitude;
                    GUI.color = Color.red;
                    GUI.DrawTexture(new Rect(-1, 0, 2, dist), Texture2D.whiteTexture);
                    GUI.matrix = matR;


                }
            }
        }


        if(drawConnection)
        {
            // Only connectivities with a non-empty connected list get a black square, and no lines
            // are drawn here.
            foreach (var connectivity in globalConnectivityManager.connectionMap.Keys)
            {
                var connectedList = globalConnectivityManager.connectionMap[connectivity];
                if (connectedList.Count == 0) continue;

                var trueScreenPos = (float2)MathUtility.ToXY(camera.WorldToScreenPoint(connectivity.Position));

                GUI.color = Color.black;

                var drawingPosition = trueScreenPos;
                drawingPosition.y = (float)(Screen.height - drawingPosition.y);
                GUI.DrawTexture(new Rect((Vector2)(drawingPosition - vec * 0.5f), (Vector2)vec),
                    Texture2D.whiteTexture);
            }
        }
    }

    private void OnConnectivityWorldUpdated()
    {
        // Unity delays the actual destruction until the end of the frame, and clearing the list
        // drops the stale references.
        foreach (var go in connectivityGOList)
        {
            Destroy(go);
        }

        connectivityGOList.Clear();
    }

    void Start()
    {
        globalConnectivityManager = GlobalConnectivityManager.Instance;
        // The handler only sets a flag and the work happens in the next Update; OnGUI relies on
        // the manager assigned here.
        globalConnectivityManager.Updated += () =>
        {
            mNeedUpdateConnectivityWorld = true;
        };
    }

    void Update()
    {
        if (mNeedUpdateConnectivityWorld)
        {
            mNeedUpdateConnectivityWorld = false;
            OnConnectivityWorldUpdated();
        }
    }
}
