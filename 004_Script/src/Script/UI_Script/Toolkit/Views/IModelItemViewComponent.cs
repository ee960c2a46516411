/*
 * Model item view whose data type T must be a struct implementing the nested IData: a name and
 * thumbnail, equatable to T.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IModelItemViewComponent<T> where T : struct, IModelItemViewComponent<T>.IData
    {
        T Data { get; set; }

        event Action ImageButtonPressed;

        public interface IData : IEquatable<T>
        {
            string Name { get; set; }
            Texture Thumbnail { get; set; }
        }
    }
}
