/*
 * Declares one StudioPathBase subclass for each app location, each only passing its path to the
 * base constructor. Giving every location its own type lets a constructor ask for one location by
 * type, as NewPartsUpdatePathList does with NewPartsUpdatesDirectory. It also gives each type its
 * own static Instance, because a static in a generic base is separate for every closed type.
 * Constructing one sets that type's Instance, so the last one made is the one Instance returns.
 */
namespace Script.Supports.StudioPath
{
    /// <summary>
    /// Every class below passes itself as the type argument, so its Instance is already typed as
    /// that class and needs no cast where it is read.
    /// </summary>
    public class AppDirectory : StudioPathBase<AppDirectory> { public AppDirectory(string path) : base(path) { } }

    public class CurrentDirectory : StudioPathBase<CurrentDirectory> { public CurrentDirectory(string path) : base(path) { } }

    public class CustomPartsDirectory : StudioPathBase<CustomPartsDirectory> { public CustomPartsDirectory(string path) : base(path) { } }

    public class CustomColliderDirectory : StudioPathBase<CustomColliderDirectory> { public CustomColliderDirectory(string path) : base(path) { } }

    public class CustomConnectivityDirectory : StudioPathBase<CustomConnectivityDirectory> { public CustomConnectivityDirectory(string path) : base(path) { } }

    public class TemporaryCacheDirectory : StudioPathBase<TemporaryCacheDirectory> { public TemporaryCacheDirectory(string path) : base(path) { } }

    public class ThumbnailCacheDirectory : StudioPathBase<ThumbnailCacheDirectory> { public ThumbnailCacheDirectory(string path) : base(path) { } }

    public class CachedApplicationDataDirectory : StudioPathBase<CachedApplicationDataDirectory> { public CachedApplicationDataDirectory(string path) : base(path) { } }

    public class CachedGalleryDataDirectory : StudioPathBase<CachedGalleryDataDirectory> { public CachedGalleryDataDirectory(string path) : base(path) { } }

    public class LDrawHomeDirectory : StudioPathBase<LDrawHomeDirectory> { public LDrawHomeDirectory(string path) : base(path) { } }

    public class NewPartsDirectory : StudioPathBase<NewPartsDirectory> { public NewPartsDirectory(string path) : base(path) { } }

    /// <summary>
    /// The folder whose numbered subfolders NewPartsUpdatePathList sorts and returns.
    /// </summary>
    public class NewPartsUpdatesDirectory : StudioPathBase<NewPartsUpdatesDirectory> { public NewPartsUpdatesDirectory(string path) : base(path) { } }

    public class PatcherDirectory : StudioPathBase<PatcherDirectory> { public PatcherDirectory(string path) : base(path) { } }

    public class PatcherUpdateZipFile : StudioPathBase<PatcherUpdateZipFile> { public PatcherUpdateZipFile(string path) : base(path) { } }

    public class CustomColorDirectory : StudioPathBase<CustomColorDirectory> { public CustomColorDirectory(string path) : base(path) { } }

    public class CustomColorSettings : StudioPathBase<CustomColorSettings> { public CustomColorSettings(string path) : base(path) { } }

    public class PhotorealisticRendererDirectory : StudioPathBase<PhotorealisticRendererDirectory> { public PhotorealisticRendererDirectory(string path) : base(path) { } }

    public class PhotorealisticRendererBinary : StudioPathBase<PhotorealisticRendererBinary> { public PhotorealisticRendererBinary(string path) : base(path) { } }
}
