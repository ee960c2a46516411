using Script.BLObjects;

/// <summary>
/// The marketplace's data on catalog items: colours, weight and prices, fetched when first asked.
/// </summary>
public interface IBrickMetaInfoManager
{
    BLBrickMetaInfo GetMetaInfo(string blItemNo);
    BLBrickColorInfo GetColorInfo(string blItemNo, int colorId);
    BLBrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId);
    double GetWeightInfo(string blItemNo);
    bool IsBrickMetaInfoLoaded(string blItemNo);
}
