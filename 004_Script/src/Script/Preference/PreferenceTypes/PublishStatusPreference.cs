/*
 * PublishStatus preference whose default is masked with AllValidFilters, so flag bits outside that
 * mask are dropped from the serialized default.
 */
using Studio.NorveVik.Enums.Gallery;
using Newtonsoft.Json;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/PublishStatusPreference")]
    public class PublishStatusPreference : PreferenceBase<PublishStatus>
    {
        public override PublishStatus DefaultValue => base.DefaultValue & PublishStatus.AllValidFilters;
    }
}
