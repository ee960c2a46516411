using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Script.Patcher;
using Script.Supports;
using Studio.NorveVik.Settings;
using UnityEngine;

/// <summary>
/// The signed-in session of the parts marketplace and its wanted-list XML: items are written and
/// read as catalog numbers and colours, and mapped to and from the library's parts.
/// </summary>
public class PriviNexManager
{
    public enum ReturnCodeT
    {
        Success = 0,
        Fail = 1,
        UnknownPartsDetected = 8,
        UnverifiedEmailUser = 9,
    }

    public static PriviNexManager Instance { get; private set; }

    private readonly ISessionSettings _sessionSettings;
    private readonly IColorLibrary _colorLibrary;
    private readonly PartIdInfoManager _partIdInfoManager;
    private readonly INetworkRepository _networkRepository;

    public PriviNexManager(ISessionSettings sessionSettings, IColorLibrary colorLibrary, PartIdInfoManager partIdInfoManager,
        INetworkRepository networkRepository)
    {
        _sessionSettings = sessionSettings;
        _colorLibrary = colorLibrary;
        _partIdInfoManager = partIdInfoManager;
        _networkRepository = networkRepository;
        Instance = this;
    }

    public string SessionId => _sessionSettings.SessionId;

    /// <summary>
    /// Milliseconds since 1970 (UTC), the unit of the gallery's dates.
    /// </summary>
    public long CurrentServerTick => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public string getMyPublicIPAddress()
    {
        return _networkRepository.GetStringFromServer("/MyIPAddress")?.Trim();
    }

    /// <summary>
    /// Parts with their quantities; an item without MINQTY counts defaultQuantity. Null when the
    /// text is no wanted list; items of unknown parts are left out.
    /// </summary>
    public Dictionary<LDrawPart, int> ParseWantedListXMLString(string xml, int defaultQuantity)
    {
        XElement inventory;
        try
        {
            inventory = XElement.Parse(xml);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Invalid wanted list: " + e.Message);
            return null;
        }

        var result = new Dictionary<LDrawPart, int>();
        foreach (var item in inventory.Elements("ITEM"))
        {
            var ldrawItemNo = _partIdInfoManager.GetLDrawItemNoFromBL((string)item.Element("ITEMID") ?? "");
            if (ldrawItemNo == null)
                continue;
            var part = new LDrawPart(ldrawItemNo);
            if (int.TryParse((string)item.Element("COLOR"), out var blColorId))
                part.ColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(blColorId);
            result.Add(part, int.TryParse((string)item.Element("MINQTY"), out var quantity) ? quantity : defaultQuantity);
        }
        return result;
    }

    public string GetWantedListString(Dictionary<LDrawPart, int> wantedParts)
    {
        var inventory = new XElement("INVENTORY", wantedParts
            .Select(p => (itemNo: _partIdInfoManager.GetBLItemNoFromLDraw(p.Key.PartName), part: p.Key, quantity: p.Value))
            .Where(p => p.itemNo != null)
            .Select(p => new XElement("ITEM",
                new XElement("ITEMTYPE", "P"),
                new XElement("ITEMID", p.itemNo),
                new XElement("COLOR", _colorLibrary.GetBLColorIdFromLDrawId(p.part.ColorCode)),
                new XElement("MINQTY", p.quantity))));
        return inventory.ToString();
    }
}
