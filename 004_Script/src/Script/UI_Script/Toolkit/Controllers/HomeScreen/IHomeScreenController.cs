/*
 * Declares the navigation surface that home screen tab and item controllers call, on top of
 * IFileOpener. It covers opening model or set details, switching to tabs, returning to the last
 * main tab, starting the tutorial and asynchronously creating a new file.
 */
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenController : IFileOpener
    {
        public void               GoToTutorial();
        public void               GoToModelDetails(UserModel model);
        public void               GoToLEGOSetDetails(LEGOSetInfo set);
        public void               GoToLastMainTab();
        public UniTask            CreateNewFile();
        public void               GoToStaffPicks();
        public void               GoToGallery();
        public void               GoToLikedDesignsTab();
        public void               GoToLEGOSetsTab();

        public class Factory : PlaceholderFactory<IHomeScreenController> { }
    }
}
