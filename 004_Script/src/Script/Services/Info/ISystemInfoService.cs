/*
 * Reports the operating system type, one of three values, and a version string.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services.Info
{
	public enum OSType
	{
		MacOS,
		Win32,
		Win64,
	}
	public interface ISystemInfoService
	{
		OSType OSType { get; }
		string OSVersion { get; }

	}
}
