/*
 * Temporarily replaces the materials of one DrawableElement with a shared temporary material and
 * puts the saved ones back. Start records the collider state, enables the collider, and saves the
 * face and child materials. Push assigns the temporary material, Pop restores the saved ones, and
 * End restores the collider and forgets the saved child materials. UpdateMaterials re-captures the
 * saved material when a renderer's color has changed, and Reset restarts its retry counter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PriviNex.PartUtils {
public class DrawableElementManipulator {

    readonly DrawableElement _drawableElement;
    readonly Material _tempMat;

    public DrawableElement DrawableElement {
        get { return _drawableElement; }
    }

    /// <summary>
    /// Saved face material; Pop puts it back on both FaceMeshRenderer and FaceLowMeshRenderer.
    /// </summary>
    Material _mat;

    bool _colliderEnabled;

    /// <summary>
    /// Child materials saved in ChildRenderers order, with null for a missing renderer.
    /// </summary>
    readonly List<Material> _childRendMatList = new List<Material>();

    /// <summary>
    /// Number of UpdateMaterials calls since the last Reset that found nothing to re-capture.
    /// </summary>
    int _attempts;

    public DrawableElementManipulator(DrawableElement de, Material mat) {
        _drawableElement = de;
        _tempMat = mat;
    }

    /// <summary>
    /// Clears the child list so the next Start saves the child materials again; materials are not
    /// restored here, since that is Pop's job.
    /// </summary>
    public void End() {
        if (_drawableElement.meshCollider != null) _drawableElement.meshCollider.enabled = _colliderEnabled;
        _mat = null;
        _childRendMatList.Clear();
    }

    void SaveMat() {
        _mat = _drawableElement.FaceMeshRenderer.material;
        _childRendMatList.Clear();

        foreach (var renderer in _drawableElement.ChildRenderers) {
            _childRendMatList.Add(renderer != null ? renderer.material : null);
        }
    }

    public void Reset() {
        _attempts = 0;
    }

    /// <summary>
    /// Returns true when a material was captured. Once more than four calls since Reset have found
    /// no change, it returns true on every call: after Reset, the fifth unchanged call is the first
    /// to return true. When both renderers exist and the FaceLowMeshRenderer color differs, its
    /// material replaces the saved one.
    /// </summary>
    public bool UpdateMaterials() {
        var result = false;

        if (_drawableElement.FaceMeshRenderer != null) {
            if (_mat == null) {
                SaveMat();
                result = true;
            }
            else if (_mat.color != _drawableElement.FaceMeshRenderer.material.color) {
                SaveMat();
                result = true;
            }
        }

        if (_drawableElement.FaceLowMeshRenderer != null) {
            if (_mat == null) {
                _mat = _drawableElement.FaceLowMeshRenderer.material;
                result = true;
            }
            else if (_mat.color != _drawableElement.FaceLowMeshRenderer.material.color) {
                _mat = _drawableElement.FaceLowMeshRenderer.material;
                result = true;
            }
        }

        if (!result) {
            _attempts++;
            if (_attempts > 4) {
                result = true;
            }
        }

        return result;
    }

    public void Start() {
        // Saves the collider state only when FaceMeshRenderer and meshCollider exist, and End restores that value.
        if (_drawableElement.FaceMeshRenderer != null && _drawableElement.meshCollider != null) _colliderEnabled = _drawableElement.meshCollider.enabled;
        if (_drawableElement.FaceMeshRenderer != null && _drawableElement.meshCollider != null) _drawableElement.meshCollider.enabled = true;


        if (_drawableElement.FaceMeshRenderer != null) {
            _mat = _drawableElement.FaceMeshRenderer.material;
        }

        // Children are saved only when nothing is saved yet, so a second Start before End keeps
        // the earlier copies.
        if (_childRendMatList.Count == 0) {
            foreach (var renderer in _drawableElement.ChildRenderers) {
                _childRendMatList.Add(renderer != null ? renderer.material : null);
            }
        }
    }

    /// <summary>
    /// Call after Start so that Pop has materials to restore.
    /// </summary>
    public void Push() {
        if (_drawableElement.FaceMeshRenderer != null) {
            _drawableElement.FaceMeshRenderer.material = _tempMat;
        }

        if (_drawableElement.FaceLowMeshRenderer != null) {
            _drawableElement.FaceLowMeshRenderer.material = _tempMat;
        }

        foreach (var renderer in _drawableElement.ChildRenderers) {
            if (renderer != null)
                renderer.material = _tempMat;
        }
    }

    public void Pop() {
        if (_drawableElement.FaceMeshRenderer != null && _mat != null) {
            _drawableElement.FaceMeshRenderer.material = _mat;
        }

        if (_drawableElement.FaceLowMeshRenderer != null && _mat != null) {
            _drawableElement.FaceLowMeshRenderer.material = _mat;
        }


        // Matches saved materials to renderers by position; a null saved entry leaves that
        // renderer unchanged.
        if (_childRendMatList.Count > 0) {
            var index = 0;

            foreach (var renderer in _drawableElement.ChildRenderers) {
                if (renderer != null) {
                    if (_childRendMatList[index] != null)
                        renderer.material = _childRendMatList[index];

                    index++;
                }
            }
        }
    }
}
}
