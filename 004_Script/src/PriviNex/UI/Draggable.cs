/*
 * Moves this object with the mouse while a pointer is held on it. Pointer down records the mouse
 * position, each Update adds the mouse movement since the previous frame to the world position,
 * and pointer up stops it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PriviNex.UI
{
    public class Draggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private Vector3 _lastPos;
        private bool    _inDrag;

        void Update()
        {
            if (!_inDrag) return;

            var delta = Input.mousePosition - _lastPos;
            _lastPos = Input.mousePosition;

            gameObject.transform.position += delta;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _lastPos = Input.mousePosition;
            _inDrag  = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _inDrag = false;
        }
    }
}
