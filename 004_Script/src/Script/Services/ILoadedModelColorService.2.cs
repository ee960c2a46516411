namespace Script.Services
{
	public partial interface ILoadedModelColorService
	{
	}
}
