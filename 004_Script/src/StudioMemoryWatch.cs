/*
 * Static probes of managed heap growth through GC.GetTotalMemory without forcing a collection.
 * Reset sets the baseline. Check logs the growth since that baseline, CheckSum and CheckSumWOLog
 * add it to a running total, and LogSum prints that total in MB (bytes / 1e6).
 */
using System;
using UnityEngine;

public class StudioMemoryWatch
{
    private static long t;
    private static long sum;

    public static void Reset(bool isResetSum = false)
    {
        t = GC.GetTotalMemory(false);
        if (isResetSum)
            sum = 0;
    }

    public static void Check(string msg = null, long cutoff = 1000)
    {
        var t_ = GC.GetTotalMemory(false);
        var sum = t_ - t;
        // Growth below cutoff leaves the baseline untouched, so small increases build up until one
        // call crosses it; this local sum does not change the running total.
        if (sum < cutoff)
            return;

        if(msg != null)
            Debug.Log(msg + ": " + sum.ToString() + " (" + t_.ToString() + ")");
        else
            Debug.Log(sum.ToString() + " (" + t_.ToString() + ")");

        t = GC.GetTotalMemory(false);
    }

    public static void CheckSum(string msg = null, long cutoff = 1000)
    {
        var t_ = GC.GetTotalMemory(false);
        var diff = t_ - t;
        if (diff < cutoff)
            return;
        sum += diff;

        if (msg != null)
            Debug.Log(msg + ": " + (sum/1.0e6f).ToString() + "MB");
        else
            Debug.Log((sum / 1.0e6f).ToString() + "MB");

        t = GC.GetTotalMemory(false);
    }

    public static void CheckSumWOLog(long cutoff = 1000)
    {
        var t_ = GC.GetTotalMemory(false);
        var diff = t_ - t;
        if (diff < cutoff)
            return;
        sum += diff;
        t = GC.GetTotalMemory(false);
    }

    public static void LogSum(string msg = null)
    {
        if (msg != null)
            Debug.Log(msg + ": " + (sum / 1.0e6f).ToString() + "MB");
        else
            Debug.Log((sum / 1.0e6f).ToString() + "MB");
    }
}
