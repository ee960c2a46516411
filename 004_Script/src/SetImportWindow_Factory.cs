/*
 * Zenject placeholder factory through which the container creates SetImportWindow instances.
 */
using UnityEngine;
using Zenject;

public class SetImportWindow_Factory : PlaceholderFactory<SetImportWindow>
{
}
