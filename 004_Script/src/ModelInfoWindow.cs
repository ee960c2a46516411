using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows the active model's counts: parts, distinct parts (lots), submodels and steps, and the
/// weight and price that the marketplace's data gives for its catalogue parts. Its static
/// helpers flatten a model into parts and count them, for the exporters and lists as well.
/// </summary>
public class ModelInfoWindow : MonoBehaviour
{
    public static ModelInfoWindow current;

    [SerializeField] UILabel labelInfo;
    [SerializeField] UIEventListener eventListenerClose;

    public static ModelInfoWindow Instantiate()
    {
        if (current != null) return current;
        current = YesNoWindow.OpenWindow<ModelInfoWindow>("UI Elements/ModelInfoWindow");
        return current;
    }

    void Start()
    {
        LDrawModel model = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
        List<LDrawPart> parts = partsoutModel(model);
        YesNoWindow.SetText(labelInfo, $"Parts: {parts.Count}\nLots: {calculateQtyOfPart(parts).Count}\n"
            + $"Submodels: {model.Steps.SelectMany(step => step.SubParts).Count(part => part.Model.IsUserLevelSubModel)}\nSteps: {model.Steps.Count}"
            + Figures(parts));
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Close();
    }

    /// <summary>
    /// A part with no weight or price in the data adds nothing to the sum; the price is in the
    /// default currency, as the part panel shows it.
    /// </summary>
    static string Figures(List<LDrawPart> parts)
    {
        double weight = 0, price = 0;
        foreach (var (part, qty) in calculateQtyOfPart(parts))
        {
            if (!part.Model.IsBLItem) continue;
            weight += BLBrickMetaInfoManager.Instance.GetWeightInfo(part.Model.ModelName) * qty;
            double each = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(part.Model.ModelName,
                ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode))?.GetPrice() ?? -1;
            if (each > 0) price += each * qty;
        }
        CurrencyInfo currency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
        return $"\nWeight: {weight:0.##} g" + (currency != null ? $"\nPrice: {price * currency.exRate:0.###} {currency.code}" : "");
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Close();
    }

    void Close()
    {
        current = null;
        YesNoWindow.CloseWindow(gameObject);
    }

    /// <summary>
    /// The model's parts with every user-level submodel replaced by its own parts, at any depth.
    /// Parts, assemblies and flexible parts stay whole.
    /// </summary>
    public static List<LDrawPart> partsoutModel(LDrawModel model)
    {
        List<LDrawPart> parts = new List<LDrawPart>();
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPart part in step.SubParts)
            {
                if (part.Model.IsUserLevelSubModel) parts.AddRange(partsoutModel(part.Model));
                else parts.Add(part);
            }
        }
        return parts;
    }

    /// <summary>
    /// Quantity per part name and color; the first part met stands as the key.
    /// </summary>
    public static Dictionary<LDrawPart, int> calculateQtyOfPart(List<LDrawPart> parts)
    {
        Dictionary<(string, int), LDrawPart> keys = new Dictionary<(string, int), LDrawPart>();
        Dictionary<LDrawPart, int> quantities = new Dictionary<LDrawPart, int>();
        foreach (LDrawPart part in parts)
        {
            if (!keys.TryGetValue((part.PartName, part.ColorCode), out LDrawPart key))
            {
                key = part;
                keys.Add((part.PartName, part.ColorCode), part);
                quantities.Add(key, 0);
            }
            quantities[key]++;
        }
        return quantities;
    }
}
