/*
 * Keeps a lazily rebuilt count of parts per part name and color code for the loaded file's first
 * submodel. Model opening, palette changes and primitive add, remove or color signals only mark
 * the data dirty, which raises OnChanged. The next GetPartQuantity then rebuilds the table from a
 * parts-out of the first submodel. Initialize subscribes and loads once if a file is open. Dispose
 * unsubscribes and clears the static Instance that the constructor sets.
 */
using System;
using System.Collections.Generic;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Zenject;

/// <summary>
/// ロード済みのモデルから、部品の個数を集計するクラス
/// </summary>
public class LoadedModelPartManager : IDisposable, IInitializable
{
    private readonly BelleMex _belleMex;
    private readonly ILoadedFileService _loadedFileService;
    private readonly Preferences _preferences;
    private readonly SignalBus _signalBus;

    private bool _isDirty;
    private readonly Dictionary<Tuple<string, int>, int> _itemToQtyDic = new();

    public LoadedModelPartManager(BelleMex studio, ILoadedFileService loadedFileService, Preferences preferences,
        SignalBus signalBus)
    {
        Instance = this;
        _belleMex = studio;
        _loadedFileService = loadedFileService;
        _preferences = preferences;
        _signalBus = signalBus;
    }

    /// <summary>
    /// データが最新版かどうか
    /// </summary>
    private bool IsDirty
    {
        get => _isDirty;
        set
        {
            // Only setting true notifies listeners, so the reset to false in ReloadAll is silent.
            _isDirty = value;
            if (_isDirty)
            {
                NotifyEvent();
            }
        }
    }

    public static LoadedModelPartManager Instance { get; private set; }

    public event Action OnChanged;

    private void AddEventListener()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleChangedActiveBuildingPaletteForInsert;
        _belleMex.onCompleteOpenModel += HandleCompleteOpenModel;

        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesChanged);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesChanged);
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChanged);
    }

    private void RemoveEventListener()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleChangedActiveBuildingPaletteForInsert;
        _belleMex.onCompleteOpenModel -= HandleCompleteOpenModel;

        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesChanged);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesChanged);
        _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChanged);
    }

    public int GetPartQuantity(string partName, int colorCode)
    {
        if (IsDirty)
        {
            ReloadAll();
        }

        // Tuple keys compare by value, so a freshly built key finds the stored entry; an unknown
        // part or color yields 0.
        _itemToQtyDic.TryGetValue(GenerateKey(partName, colorCode), out var qty);

        return qty;
    }

    private static Tuple<string, int> GenerateKey(string partName, int colorCode)
    {
        return new Tuple<string, int>(partName, colorCode);
    }

    private static Tuple<string, int> GenerateKey(LDrawPart part)
    {
        return GenerateKey(part.Model.OriginalFilenameIfExist, part.ColorCode);
    }

    /// <summary>
    /// 現在の情報に更新する
    /// </summary>
    private void ReloadAll()
    {
        // While the first submodel is not fully loaded, nothing changes and the flag stays set, so
        // the next query tries again.
        if (_loadedFileService.LoadedFile.SubModels[0].IsFullyLoaded == false)
            return;
        IsDirty = false;
        _itemToQtyDic.Clear();

        foreach (var item in ModelInfoWindow.calculateQtyOfPart(
                     ModelInfoWindow.partsoutModel(_loadedFileService.LoadedFile.SubModels[0])))
        {
            // Keys use OriginalFilenameIfExist. Dictionary.Add throws if two entries map to the
            // same name and color.
            _itemToQtyDic.Add(GenerateKey(item.Key), item.Value);
        }
    }

    private void HandleCompleteOpenModel()
    {
        IsDirty = true;
    }

    private void HandleChangedActiveBuildingPaletteForInsert()
    {
        IsDirty = true;
    }

    private void HandlePrimitivesChanged()
    {
        IsDirty = true;
    }

    private void NotifyEvent()
    {
        OnChanged?.Invoke();
    }

    public void Initialize()
    {
        AddEventListener();
        if (_loadedFileService.LoadedFile != null)
        {
            ReloadAll();
        }
    }

    public void Dispose()
    {
        Instance = null;
        RemoveEventListener();
    }
}
