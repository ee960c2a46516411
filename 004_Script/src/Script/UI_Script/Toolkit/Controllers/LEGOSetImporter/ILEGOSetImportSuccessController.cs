/*
 * Declares a Zenject factory that builds the set import success controller from one string
 * argument.
 */
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public interface ILEGOSetImportSuccessController
    {
        public class Factory : PlaceholderFactory<string, ILEGOSetImportSuccessController>
        {
        }
    }
}
