/*
 * Build-mode FPS reporter whose start context describes what the user is doing. A visible progress
 * box takes priority, then a brick being dragged, and otherwise the undo manager's context is
 * used.
 */
using System.Collections.Generic;
using Script.Services.ApplicationContextService;
using Script.Services.FPSMonitoringService;
using Serilog;
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Script.Services.FPSReportingService
{
    public class BuildModeFPSReportingService : BaseFPSReportingService<BuildModeFPSReportingService>
    {
        public const string ProgressBoxContextTemplate = "ProgressBox: {0} Progress: {1}/{2} ({3}%)";
        public const string DragActionContextTemplate = "Drag Action: {0} bricks selected Zoom Distance: {1}";
        public BuildModeFPSReportingService(IFPSMonitoringService fpsMonitoringService, IApplicationContextService applicationContextService, List<ILogger> loggers, SignalBus signalBus)
            :base(fpsMonitoringService, applicationContextService, loggers, signalBus)
        {
        }

        protected override object GetContext()
        {
            IProgressBox progressBox = ProgressBox.current;
            if (progressBox is { State: ProgressBoxStateT.Show })
            {
                // CurrentCount * 100L is computed as a long before the division, and integer
                // division truncates, so 3 of 8 gives 37.
                return string.Format(
                    ProgressBoxContextTemplate,
                    progressBox.Text, progressBox.CurrentCount, progressBox.TotalCount, progressBox.CurrentCount * 100L / progressBox.TotalCount
                    );
            }
            
            if (SelectionManager.Instance?.DraggingBrick != null)
            {
                // The zoom distance of the current viewport's orbit camera is reported along with
                // the number of selected bricks.
                float zoomDistance = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.ZoomDistance;
                return string.Format(DragActionContextTemplate, SelectionManager.Instance.SelectingList.Count, zoomDistance);
            }
            
            // UndoManager is assigned in the base class Initialize.
            return UndoManager.GetContext();
        }
    }
}
