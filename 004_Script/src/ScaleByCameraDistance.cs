/*
 * Rescales its object uniformly just before each camera culls, evaluating a curve at the distance
 * to that camera. Since the handler runs per camera, every camera renders the object at a scale
 * matching its own distance. Orthographic cameras use a fixed configured distance instead.
 */
using UnityEngine;

public class ScaleByCameraDistance : MonoBehaviour
{
    [SerializeField] private AnimationCurve _cameraDistanceScaleCurve;

    /// <summary>
    /// orthographic 인 경우 카메라 거리를 무시하고 사용하는 값
    /// </summary>
    [SerializeField] private float _orthoCameraDistance = 1;

    private void OnEnable()
    {
        // Removing first stops the handler from being subscribed twice.
        Camera.onPreCull -= Camera_OnPreCull;
        Camera.onPreCull += Camera_OnPreCull;
    }

    private void OnDisable()
    {
        Camera.onPreCull -= Camera_OnPreCull;
    }

    private void Camera_OnPreCull(Camera currentCamera)
    {
        float cameraDistance = GetDistance(currentCamera);
        float targetScale = _cameraDistanceScaleCurve.Evaluate(cameraDistance);
        transform.localScale = Vector3.one * targetScale;
    }

    private float GetDistance(Camera currentCamera)
    {
        if (currentCamera.orthographic)
        {
            return _orthoCameraDistance;
        }
        else
        {
            return Vector3.Distance(transform.position, currentCamera.transform.position);
        }
    }
}
