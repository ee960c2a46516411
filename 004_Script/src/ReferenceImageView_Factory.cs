/*
 * Zenject factory that ReferenceImageRoot uses to create ReferenceImageView instances.
 */
using UnityEngine;
using Zenject;

public class ReferenceImageView_Factory : PlaceholderFactory<ReferenceImageView>
{
}
