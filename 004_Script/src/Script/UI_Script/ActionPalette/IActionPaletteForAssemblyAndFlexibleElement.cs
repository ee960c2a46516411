/*
 * Defines a palette that can be destroyed, announces it through OnDestroyed, and is created by a
 * Zenject factory.
 */
using System;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    public interface IActionPaletteForAssemblyAndFlexibleElement
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IActionPaletteForAssemblyAndFlexibleElement>
        {
        }
    }
}
