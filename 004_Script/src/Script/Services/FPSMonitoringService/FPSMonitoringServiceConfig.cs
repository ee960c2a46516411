/*
 * Unity asset holding the monitor's settings: an average below LowFPSThreshold counts as low, and
 * the average spans the last MillisecondsToCalculateAverageFPS milliseconds.
 */
using UnityEngine;

namespace Script.Services.FPSMonitoringService
{
    [CreateAssetMenu(menuName = "Studio/Config/FPSMonitoringServiceConfig", fileName = "FPSMonitoringServiceConfig")]
    public class FPSMonitoringServiceConfig : ScriptableObject
    {
        [Header("FPS Monitoring Conditions")]
        [Tooltip("FPS threshold for Low FPS")] 
        public int LowFPSThreshold = 30;
        [Tooltip("Average FPS calculated for the last milliseconds")] 
        public int MillisecondsToCalculateAverageFPS = 1000;
    }
}
