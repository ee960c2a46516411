/*
 * Zenject factory that creates a Viewport from a GameObject argument.
 */
using UnityEngine;
using Zenject;
using Script.UI_Script.Viewport;

public class Viewport_Factory : PlaceholderFactory<GameObject, Viewport>
{

}
