/*
 * Test cases run as coroutines: each DoTest drives an action such as opening, saving or rendering
 * a model, polls frame by frame until loading is done, sets testResult and reports it through
 * onCompleted. Cases that open a model subscribe to the open-complete event, whose handler sets
 * isPassProcess. They wait on that flag, check results, then unsubscribe and close the opened tab.
 * Stopwatch slot 100 is reset by the base constructor and read in Finish, together with the case
 * type and result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TestCase
{
    public delegate void TestResultDelegate(TestResult testResult);
    /// <summary>
    /// The runner sets this before DoTest starts and Finish clears it; cases test it for null
    /// before reporting.
    /// </summary>
    public TestResultDelegate onCompleted;

    public bool isPassProcess;
    private TestResult m_TestResult;
    public TestResult testResult
    {
        get { return m_TestResult; }
        set { m_TestResult = value; }
    }

    public abstract IEnumerator DoTest();

    public TestCase()
    {
        // Every case uses the same slot 100, so constructing any case restarts that timing.
        StudioStopWatch.Reset(100);
    }

    public void Finish()
    {
        // Cleared first so no later report from the coroutine reaches the runner.
        this.onCompleted = null;

        StudioStopWatch.Check(100, GetType() + ": " + testResult.ToString());
    }
}

public class TestCase_ConnectingGroup : TestCase
{
    public override IEnumerator DoTest()
    {
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "OpenTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        // One more frame passes after the open event before the loaded model is read.
        yield return null;

        // open test model contains 2 group. Each group has two subgroup.
        // Subgrouped-part must be connected to each other.
        // As a result, result group count must be 4

        List<LDrawPart> list = 
            new List<LDrawPart>(Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList);
        int actualGroupCnt = 0;
        // Counts connected groups: each pass takes the first remaining part, removes every part
        // connected to it, and counts one group. The loop ends only if each returned set contains
        // at least one remaining part.
        while (list.Count > 0)
        {
            LDrawPart selectedLDPart = list[0];

            var connectedParts = GlobalConnectivityManager.Instance.getConnectedParts(selectedLDPart);

            foreach (var item in connectedParts)
            {
                list.Remove(item);
            }

            actualGroupCnt++;
        }

        if (actualGroupCnt == 4)
        {
            testResult = TestResult.Success;
        }
        else
        {
            testResult = TestResult.Fail;
        }

        // Unsubscribing keeps later model opens from setting this case's flag.
        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
        Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(true);

        // One second passes after closing the tab before the result is reported.
        yield return new WaitForSeconds(1);
        if (onCompleted != null) onCompleted(testResult);
    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_NewParts : TestCase
{
    public override IEnumerator DoTest()
    {
        // Reads a tab-separated status sheet; its second, third and sixth columns give the item
        // number, file name and status.
        string statusPath = StudioPathInfoManager.Instance.ApplicationDataDirectory +
                 "[Studio] Review Status of New Parts.tsv";

        string[] lines = System.IO.File.ReadAllLines(statusPath);
        testResult = TestResult.Success;
        string msg = "";

        // first line is description
        for (int i = 1; i < lines.Length; i++)
        {
            // StringSplitOptions.None keeps empty fields so column positions hold; a row with
            // fewer than six fields throws on indexing.
            string[] splits = lines[i].Split(new string[] { "\t" }, System.StringSplitOptions.None);
            string blItemNo = splits[1];
            string ldrawFileName = splits[2];

            // Only the sheet values are lower-cased; partInfo.ldrawItemNo is compared as stored.
            blItemNo = blItemNo.ToLower();
            ldrawFileName = ldrawFileName.ToLower();

            string status = splits[5];

            TestResult tempResult = TestResult.Success;

            // Only rows with this exact status are checked; others leave the result unchanged.
            if (status.Equals("7. In TestServer"))
            {
                // Checks run in order (mapping exists, mapped name equals the sheet's, file path
                // found), and the first failure skips loading.
                PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);

                if(partInfo == null)
                {
                    tempResult = TestResult.Fail;
                    msg = "PartInfo is null";
                }
                else if (!partInfo.ldrawItemNo.Equals(ldrawFileName))
                {
                    tempResult = TestResult.Fail;
                    msg = "LDrawFilename is not matching: " + ldrawFileName + ", " + partInfo.ldrawItemNo;
                }
                else if(LDrawPathLibrary.Instance.getPartPath(ldrawFileName) == null)
                {
                    tempResult = TestResult.Fail;
                    msg = "LDrawFile is not existing";
                }
                else
                {
                    // Polls every frame until both model and connectivity are loaded, then until
                    // physical info is ready.
                    while(!ModelLibrary.Instance.isModelLoaded(ldrawFileName) ||
                        !ConnectivityLibrary.Instance.isConnectivityForModelLoaded(ldrawFileName))
                    {
                        yield return null;
                    }

                    LDrawModel model = ModelLibrary.Instance.getModelForFileName(ldrawFileName);

                    while(!model.IsFullyLoadedWithPhysicalInfo)
                    {
                        yield return null;
                    }

                    if(model.Description.EndsWith(".dat"))
                    {
                        tempResult = TestResult.Fail;
                        msg = "Model description is wrong.";
                    }

                    // Both checks run, so when both fail msg holds the connectivity message.
                    if(ConnectivityLibrary.Instance.getConnectivityForName(ldrawFileName) == null ||
                        ConnectivityLibrary.Instance.getConnectivityForName(ldrawFileName).Count == 0)
                    {
                        tempResult = TestResult.Fail;
                        msg = "Problem in getting connectivity";
                    }
                }

                // A failing row sets the overall result to Fail while the loop goes on, so every
                // failing row is logged and a later passing row never restores Success.
                if (tempResult == TestResult.Fail)
                {
                    Debug.Log(blItemNo + ", " + ldrawFileName + ": " + msg);
                    testResult = tempResult;
                }
            }
        }

        // Reports at once, with no tab to close since this case opens no model.
        if (onCompleted != null) onCompleted(testResult);
    }


    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_AllParts : TestCase
{
    public override IEnumerator DoTest()
    {
        testResult = TestResult.Success;
        string msg = "";

        // Walks every bucket item of each category in the master palette and applies the same load
        // checks as the new-parts case to the item's model file name.
        BrickPalette brickPalette = PaletteDataBase.Instance.MasterPalette;

        foreach (Bucket palette in brickPalette.CategoriesForBLMode)
        {
            foreach (BucketItem item in palette.AllBucketItemList)
            {
                TestResult tempTestResult = TestResult.Success;
                string ldrawItemNo = item.ModelFileName;

                bool isLDrawFileExisting = LDrawPathLibrary.Instance.getPartPath(ldrawItemNo, false) != null;
                if (!isLDrawFileExisting)
                {
                    tempTestResult = TestResult.Fail;
                    msg = "LDrawFile is not existing";
                }
                else
                {
                    while(
                        !ModelLibrary.Instance.isModelLoaded(ldrawItemNo, false) ||
                        !ConnectivityLibrary.Instance.isConnectivityForModelLoaded(ldrawItemNo)
                    )
                    {
                        yield return null;
                    }

                    LDrawModel model = ModelLibrary.Instance.getModelForFileName(ldrawItemNo, false);

                    while (!model.IsFullyLoadedWithPhysicalInfo)
                    {
                        yield return null;
                    }

                    if (model.Description.EndsWith(".dat"))
                    {
                        tempTestResult = TestResult.Fail;
                        msg = "Model description is wrong.";
                    }

                    if (
                        ConnectivityLibrary.Instance.getConnectivityForName(ldrawItemNo) == null ||
                        ConnectivityLibrary.Instance.getConnectivityForName(ldrawItemNo).Count == 0
                    )
                    {
                        tempTestResult = TestResult.Fail;
                        // This message also carries the item's description.
                        msg = "Problem in getting connectivity: " + item.Description;
                    }
                }

                if (tempTestResult == TestResult.Fail)
                {
                    Debug.Log(item.ModelFileName + ": " + msg);
                    testResult = tempTestResult;
                }
            }
        }

        if (onCompleted != null) onCompleted(testResult);
    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_OpenModel : TestCase
{
    public override IEnumerator DoTest()
    {
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;

        // Cleared before opening so only this open's event ends the wait.
        isPassProcess = false;
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "OpenTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        yield return null;

        // Success rests only on the open-complete event firing; nothing in the model is checked.
        testResult = TestResult.Success;

        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;

        Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(true);

        yield return new WaitForSeconds(1);
        if (onCompleted != null) onCompleted(testResult);

    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_SaveModel : TestCase
{
    LDrawFile originalModel;
    LDrawFile savedModel;

    public override IEnumerator DoTest()
    {
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;

        isPassProcess = false;
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "OpenTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        yield return null;

        // Kept so it can be compared with the reloaded copy and its tab closed later.
        originalModel = Script.Services.LoadedFileService.Instance.LoadedFile;

        // Reset before save and reopen so the wait below ends on the reopened file's event.
        isPassProcess = false;
        BelleMex.Instance.saveModelToLocalFileSystem(StudioPathInfoManager.Instance.AppTestFolderPath + "SaveTestModel.io", null);
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "SaveTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        yield return null;

        savedModel = Script.Services.LoadedFileService.Instance.LoadedFile;

        // Starts from Success; any mismatch below sets Fail, and no later check resets it.
        testResult = TestResult.Success;

        if (!originalModel.ActiveModel.compare(savedModel.ActiveModel))
            testResult = TestResult.Fail;

        // Instruction data must be present in both files or in neither.
        if ((originalModel.InsData == null && savedModel.InsData != null) || (originalModel.InsData != null && savedModel.InsData == null))
        {
            testResult = TestResult.Fail;
        }
        else if (originalModel.InsData != null) //Even if model doesn't have Page data, InsData can be exist or not exist.
        {
            if (originalModel.InsData.PageSetupData.CustomSize != savedModel.InsData.PageSetupData.CustomSize)
                testResult = TestResult.Fail;
            if (originalModel.InsData.PageSetupData.IsPortrait != savedModel.InsData.PageSetupData.IsPortrait)
                testResult = TestResult.Fail;
            if (originalModel.InsData.PageSetupData.LengthUnit != savedModel.InsData.PageSetupData.LengthUnit)
                testResult = TestResult.Fail;
            if (originalModel.InsData.PageSetupData.Margins != savedModel.InsData.PageSetupData.Margins)
                testResult = TestResult.Fail;
            if (originalModel.InsData.PageSetupData.PaperType != savedModel.InsData.PageSetupData.PaperType)
                testResult = TestResult.Fail;

            if (originalModel.InsData.PageDataList.Count != savedModel.InsData.PageDataList.Count)
                testResult = TestResult.Fail;
            else
            {
                // Compares page templates pairwise by index and leaves at the first Fail,
                // including one set by the page-setup checks above.
                for (int i = 0; i < originalModel.InsData.PageDataList.Count; i++)
                {
                    if (originalModel.InsData.PageDataList[i].Template != savedModel.InsData.PageDataList[i].Template)
                        testResult = TestResult.Fail;

                    if (testResult == TestResult.Fail)
                        break;
                }
            }
        }

        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
        
        Debug.Log(originalModel.FilePath);
        Debug.Log(savedModel.FilePath);
        
        // Each tab is looked up by its own file object.
        Tabbar.Current.OpenedTabMap[originalModel].close(true);
        Tabbar.Current.OpenedTabMap[savedModel].close(true);

        yield return new WaitForSeconds(1);
        if (onCompleted != null) onCompleted(testResult);
    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_Render_GenerateStepsForAnimation : TestCase
{
    public override IEnumerator DoTest()
    {
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "RenderTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        yield return null;

        // Serializes the active model's steps with an identity base transform; a null or empty
        // list fails.
        var list = Script.Render.AnimatedRenderUtility.SerializeSteps(Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel, Matrix4x4.identity);

        if (list == null || list.Count == 0)
        {
            testResult = TestResult.Fail;
        }
        else
        {
            testResult = TestResult.Success;
        }

        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
        Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(true);

        yield return new WaitForSeconds(1);
        if (onCompleted != null) onCompleted(testResult);
    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}

public class TestCase_Render_PovRay : TestCase
{
    public override IEnumerator DoTest()
    {
        BelleMex.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
        BelleMex.Instance.openModelByPath(StudioPathInfoManager.Instance.AppTestFolderPath + "RenderTestModel.io", false);

        while (!isPassProcess)
        {
            yield return null;
        }

        yield return null;

        {
            PovrayPref povrayPref = Preferences.Instance.PovrayPref;

            // The render config comes from the current render preferences and the current
            // viewport's camera.
            PovConfig conf = new PovConfig();
            conf.filePath = StudioPathInfoManager.Instance.AppTestFolderPath + "renderTestResult_PovRay.png";
            conf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);

            if (RenderPref.Instance.IsCustomSize)
            {
                conf.ImageWidth = RenderPref.Instance.CustomWidth;
                conf.ImageHeight = RenderPref.Instance.CustomHeight;
            }
            else
            {
                conf.ImageWidth = RenderPref.Instance.ImageWidth;
                conf.ImageHeight = RenderPref.Instance.ImageHeight;
            }

            conf.SetCameraSetting(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera, ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl);
            conf.RenderQuality = povrayPref.RenderQuality;
            conf.SetDetails(povrayPref.IsUseLgeo, povrayPref.IsStudLogo, povrayPref.ShadowSoftness, povrayPref.MaxTraceLevel);
            conf.LightPositionType = povrayPref.LightPositionType;

            conf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
            // The floor is drawn unless transparency is asked for and the output is PNG; this path
            // ends in .png, so the transparency preference alone decides.
            conf.m_floor = !povrayPref.IsFloorTrans || !conf.filePath.EndsWith(".png", System.StringComparison.OrdinalIgnoreCase);

            // Deleting an earlier output makes the check below wait for this render.
            if (System.IO.File.Exists(conf.filePath))
                System.IO.File.Delete(conf.filePath);

            MenuHandler.Current.OnHandleRenderByPov(conf);

            // Polls once a second; success rests only on the output file appearing.
            while (!System.IO.File.Exists(conf.filePath))
            {
                yield return new WaitForSeconds(1);
            }
        }

        testResult = TestResult.Success;

        BelleMex.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
        Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(true);

        yield return new WaitForSeconds(1);
        if (onCompleted != null) onCompleted(testResult);
    }

    void HandleOnCompleteOpenModel()
    {
        this.isPassProcess = true;
    }
}
