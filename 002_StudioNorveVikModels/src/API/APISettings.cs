/*
 * Distinct settings types for the server-status, affiliate and collection APIs, each adding
 * nothing to APISettings.
 */
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;

namespace Studio.NorveVik.API
{
    public interface IStudioServerStatusAPISettings : IAPISettings {}

    public class StudioServerStatusAPISettings : APISettings, IStudioServerStatusAPISettings {}

    public class AffiliateAPISettings : APISettings {}

    public class MyCollectionAPISettings : APISettings {}
}
