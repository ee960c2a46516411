/*
 * Zenject factory whose Create takes a Bucket and initialization data and returns a BrickPalette.
 */
using Script.Bucket;
using Zenject;

public class BrickPalette_Factory : PlaceholderFactory<Bucket, BrickPaletteInitializationData, BrickPalette>
{
}
