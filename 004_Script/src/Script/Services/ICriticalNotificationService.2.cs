namespace Script.Services
{
	public partial interface ICriticalNotificationService
	{
	}
}
