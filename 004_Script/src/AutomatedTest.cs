/*
 * Runs the registered test cases one at a time from Update while IsOnTesting is set. Each case
 * starts as a coroutine and reports back through HandleTestCaseCompleted. A success moves to the
 * next case; a failure, or clearing IsOnTesting, stops the run. Since testIndex is reset every
 * frame while stopped, the next run starts again from the first case.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutomatedTest : MonoBehaviour
{
    public bool IsOnTesting = false;
    public bool IsCurrentTestCompleted { get; set; }
    public int testIndex = 0;
    TestCase currentTestCase;

    List<TestCase> testCaseList = new List<TestCase>();

    void Start()
    {
        IsCurrentTestCompleted = true;
        testCaseList.Add(new TestCase_NewParts());
    }

    void Update()
    {
        if (IsOnTesting)
        {
            if (IsCurrentTestCompleted)
            {
                IsCurrentTestCompleted = false;

                // Once the index passes the last case, the completion handler has already set
                // currentTestCase to null, so the check below starts nothing.
                if (testIndex < testCaseList.Count)
                {
                    currentTestCase = testCaseList[testIndex];
                }
                else
                {
                    IsOnTesting = false;
                    IsCurrentTestCompleted = true;

                    OkayWindow.Instantiate("Every tests are passed", "", false, null);
                }

                if (currentTestCase != null)
                {
                    currentTestCase.onCompleted = HandleTestCaseCompleted;
                    StartCoroutine(currentTestCase.DoTest());
                }
            }
        }
        else
        {
            // cancel current test process
            if (currentTestCase != null)
            {
                // Clearing IsOnTesting cancels the run as a failure. Finish clears the case's
                // callback, and each case checks it for null, so the coroutine that is still
                // running cannot report later.
                HandleTestCaseCompleted(TestResult.Fail);
            }

            testIndex = 0;
        }
    }

    void HandleTestCaseCompleted(TestResult result)
    {
        if (result == TestResult.Success)
        {
            testIndex++;
        }
        else
        {
            IsOnTesting = false;

            OkayWindow.Instantiate("Failed to Test: " + currentTestCase.GetType(), "", false, null);
        }

        currentTestCase.Finish();
        currentTestCase = null;
        IsCurrentTestCompleted = true;
    }
}
