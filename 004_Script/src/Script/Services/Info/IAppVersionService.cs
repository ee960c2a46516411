/*
 * Exposes the app version as a Version_Date, plus an early-access flag.
 */
namespace Script.Services.Info
{
	public interface IAppVersionService
	{
		bool IsEarlyAccess { get; }
		Version_Date AppVersion { get; }

	}
}
