/*
 * MonoBehaviour that hosts a UIDocument and exposes its sorting order, root element, asset and
 * lifetime to views as an IViewRoot.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit {
    /// <summary>
    /// Handles lifecycle of a VisualTree.
    /// </summary>
    public class ViewRoot : MonoBehaviour, IViewRoot {
        [SerializeField] private UIDocument _uiDocument;

        public event Action VisualTreeReloaded;
        public event Action ViewDestroyed;

        public float SortingOrder {
            get { return _uiDocument.sortingOrder; }
            set { _uiDocument.sortingOrder = value; }
        }

        public VisualElement RootVisualElement => _uiDocument.rootVisualElement;
        /// <summary>
        /// Unity's overloaded null check reports a destroyed UIDocument as null, so this turns true
        /// once the object is destroyed.
        /// </summary>
        public bool IsDestroyed => _uiDocument == null;

        public void Populate(VisualTreeAsset visualTreeAsset) {
            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        public void Destroy() {
            // Destroys the whole game object; OnDestroy then raises ViewDestroyed.
            Destroy(gameObject);
        }

        private void OnEnable() {
            // Raised each time the object is enabled, so views listening on VisualTreeReloaded
            // refetch the root element.
            VisualTreeReloaded?.Invoke();
        }

        private void OnDestroy() {
            ViewDestroyed?.Invoke();
        }
    }
}
