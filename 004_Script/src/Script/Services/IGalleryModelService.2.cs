namespace Script.Services
{
	public partial interface IGalleryModelService
	{
	}
}
