/*
 * A named set category, possibly requiring login, that returns sets asynchronously one page at a
 * time.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services.LEGOSetImport.Categories
{
	public interface ILEGOSetCategory
	{
		string Name { get; }
		bool RequiresLogin { get; }
		UniTask<LEGOSetQueryResult> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param);
	}
}
