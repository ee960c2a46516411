/*
 * Drives one recent-file item. Pressing its image opens the file, and on request it loads file
 * info for ".io" paths. It decodes the thumbnail into a texture it owns and pushes the thumbnail
 * and part count into the view's data. Dispose destroys that texture.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
	public class RecentFileItemController : IRecentFileItemController, IDisposable
	{
		private readonly IStudioFileInfoService _studioFileInfoService;
		private readonly IFileOpener _fileOpener;

		private Texture2D _texture;

		public IRecentFileItemViewComponent ViewComponent { get; }
		public string FilePath { get; }

		public RecentFileItemController(
			IStudioFileInfoService studioFileInfoService,
			IRecentFileItemViewComponent viewComponent,
			IFileOpener fileOpener,
			IRecentFileItemController.InitializationData data)
		{
			_studioFileInfoService = studioFileInfoService;
			ViewComponent = viewComponent;
			_fileOpener = fileOpener;
			FilePath = data.FilePath;
			viewComponent.ImageButtonPressed += ViewComponent_ImageButtonPressed;
		}

		private void ViewComponent_ImageButtonPressed()
		{
			_fileOpener.OpenFile(FilePath, false, null, true);
		}

		/// <summary>
		/// Other extensions keep default info, giving a null thumbnail and default part count. A
		/// load failure is logged and the view is left unchanged. Cancellation is checked after the
		/// load, before the current texture is replaced.
		/// </summary>
		public async UniTask UpdateFileInfoAsync(CancellationToken cancellationToken)
		{
			var studioFileInfo = default(StudioFileInfo);

			try
			{
				if (FilePath.EndsWith(".io", StringComparison.OrdinalIgnoreCase))
				{
					studioFileInfo = await _studioFileInfoService.LoadFileInfo(FilePath);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return;
			}

			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			// The previous texture is always released, so a file without thumbnail bytes ends with
			// a null thumbnail.
			DeleteTexture();

			if (studioFileInfo.ThumbnailBytes != null)
			{
				try
				{
					// The 1x1 size is only a start; LoadImage resizes the texture to the decoded
					// image.
					_texture = new Texture2D(1, 1);
					_texture.LoadImage(studioFileInfo.ThumbnailBytes);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					DeleteTexture();
					return;
				}
			}

			// Reads the current data, changes two fields and assigns it back, so the other fields
			// keep their values.
			var data = ViewComponent.Data;
			data.Thumbnail = _texture;
			data.PartCount = studioFileInfo.PartCount;
			ViewComponent.Data = data;
		}

		private void DeleteTexture()
		{
			if (_texture)
			{
				UnityEngine.Object.DestroyImmediate(_texture);
				_texture = null;
			}
		}

		public void Dispose()
		{
			DeleteTexture();
		}
	}
}
