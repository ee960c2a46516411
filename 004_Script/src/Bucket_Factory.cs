/*
 * Zenject placeholder factory through which Bucket instances are created.
 */
using UnityEngine;
using Zenject;

public class Bucket_Factory : PlaceholderFactory<Bucket>
{
}
