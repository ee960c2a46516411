namespace Script.Services.FPSReportingService
{
    public class FPSReportingServiceConfig
    {
        /// <summary>
        /// (Unit: milliseconds, 6 seconds by default)
        /// If the time from since start the app to the first time when it is allowed
        /// to capture and stop capturing is larger than this threshold,
        /// we think the app is not started up normally.
        /// So that we will not record the FPS data. 
        /// </summary>
        public double InitializationTimeThreshold { get; }
        
        /// <summary>
        /// (Unit: frame number, 1000 by default)
        /// Delay capturing in 'temporary' lifetime for performance.
        /// See CaptureInfo and CaptureJobService for detail.
        /// </summary>
        public int TemporaryContextLifetime { get; }

        /// <summary>
        /// The threshold is in milliseconds and the lifetime is in frames; the defaults are 6000 ms
        /// (6 s) and 1000 frames.
        /// </summary>
        public FPSReportingServiceConfig(double initializationTimeThreshold = 6000, int temporaryContextLifetime = 1000)
        {
            InitializationTimeThreshold = initializationTimeThreshold;
            TemporaryContextLifetime = temporaryContextLifetime;
        }
    }
}
