/*
 * Unity asset holding the backend base endpoint, set in the inspector through the serialized field
 * and exposed read-only through IBackendAPISettings, which GalleryActivitiesAPIWrapper passes to
 * its base client.
 */
using UnityEngine;

namespace Script.Backend
{
    [CreateAssetMenu(menuName = "PriviNex API/BackendAPISettings")]
    public class BackendAPISettings: ScriptableObject, IBackendAPISettings
    {
        #region Serialized private variables

        [SerializeField]
        private string baseEndpoint;
        #endregion

        #region IBackendAPISettings

        public string BaseEndpoint
        {
            get
            {
                return baseEndpoint;
            }
        }

        #endregion IBackendAPISettings
    }
}
