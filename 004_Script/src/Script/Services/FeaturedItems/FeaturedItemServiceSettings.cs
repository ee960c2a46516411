/*
 * Serializable holder for the server path of the featured items JSON, editable in the Unity
 * inspector and from code.
 */
using System;
using UnityEngine;

namespace Script.Services.FeaturedItems
{
    [Serializable]
    public class FeaturedItemServiceSettings
    {
        [SerializeField] private string _featuredItemDataFilePath = "/Featured/FeaturedItems.json";
        
        public string FeaturedItemDataFilePath
        {
            get => _featuredItemDataFilePath;
            set => _featuredItemDataFilePath = value;
        }
    }
}
