/*
 * Defines a destroyable palette that raises OnDestroyed when it is destroyed and is built by a
 * Zenject factory.
 */
using System;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    public interface IActionPaletteForReferenceImage
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IActionPaletteForReferenceImage>
        {
        }
    }
}
