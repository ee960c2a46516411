/*
 * Static helpers that prepare the installed application folder and hand control to another
 * executable. They remove leftover .tmp files, write a Windows desktop shortcut, set file modes on
 * macOS, start the main program or the patcher, and register the launcher bundle on macOS. Launch
 * and LaunchPatcher both forward the files that parseArguments collected from this process's
 * command line and then quit the current application, so each is the last call a caller makes.
 * parseArguments caches its result in the static argumentsMap, so the command line is read once
 * per process.
 */
using Script.Supports;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class StudioLauncherLib
{
    /// <summary>
    /// Binds to the C library chmod; it is called only on the macOS branch of
    /// changePermissionOfExecutable.
    /// </summary>
    [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
    private static extern int sys_chmod(string path, uint mode);

    /// <summary>
    /// Stays null until parseArguments first fills it; every later call returns this same
    /// dictionary.
    /// </summary>
    public static Dictionary<string, List<string>> argumentsMap;

    /// <summary>
    /// Walks the app directory breadth first, using a list as a queue, and deletes every file whose
    /// name ends in .tmp in any letter case. Returns at once if the directory does not exist.
    /// </summary>
    public static void removeOldTmp()
    {
        if (Directory.Exists(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path) == false)
        {
            return;
        }

        List<string> queueDir = new List<string>();
        queueDir.Add(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path);

        while (queueDir.Count != 0)
        {
            string path = queueDir[0];
            queueDir.RemoveAt(0);

            queueDir.AddRange(Directory.GetDirectories(path));

            string[] fileList = Directory.GetFiles(path);

            foreach (string filePath in fileList)
            {
                if (filePath.ToLower().EndsWith(".tmp"))
                {
                    File.Delete(filePath);
                }
            }
        }
    }

    /// <summary>
    /// Runs only on Windows; elsewhere it returns without writing anything. It writes an Internet
    /// shortcut named linkName.url on the desktop, replacing any file of that name, and both its
    /// URL and its icon point at Launcher.exe in the app directory.
    /// </summary>
    public static void appShortcutToDesktop(string linkName)
    {
        string targetAppPath = StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path;

        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            targetAppPath += "/Launcher.exe";
        }
        else
        {
            return;
        }

        using (StreamWriter writer = new StreamWriter(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/" + linkName + ".url"))
        {
            var dir = targetAppPath;
            writer.WriteLine("[InternetShortcut]");
            writer.WriteLine("URL=file:///" + dir);
            writer.WriteLine("IconIndex=0");
            // Backslashes in the path become forward slashes for the icon entry only; the URL line
            // keeps the path as built.
            string icon = dir.Replace('\\', '/');
            writer.WriteLine("IconFile=" + icon);
            writer.Flush();
            writer.Close();
        }
    }

    /// <summary>
    /// Does nothing outside macOS. targetAppPath must end with a separator because subfolder names
    /// such as patcher/ are appended to it directly; the default path adds one.
    /// </summary>
    public static void changePermissionOfExecutable(string targetAppPath = null)
    {
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            List<string> queueDir = new List<string>();

            if (targetAppPath == null)
            {
                targetAppPath = StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + "/";
            }

            queueDir.Add(targetAppPath);

            // Breadth-first walk over every directory below targetAppPath. Each directory gets
            // mode 511 and each file in it mode 502, and errors are logged per item so one failure
            // does not stop the walk.
            while (queueDir.Count != 0)
            {
                string path = Path.GetFullPath(queueDir[0]);
                queueDir.RemoveAt(0);

                queueDir.AddRange(Directory.GetDirectories(path));


                try
                {
                    sys_chmod(path, 511);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                string[] fileList = Directory.GetFiles(path);

                foreach (string name in fileList)
                {
                    try
                    {
                        sys_chmod(name, 502);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            // After the walk, the files under Contents/MacOS of each .app bundle directly inside
            // targetAppPath and inside its patcher folder get mode 511 again, as do two fixed
            // binary paths. The bundle lookup is not recursive.
            string[] pathAppList;
            pathAppList = Directory.GetDirectories(targetAppPath, "*.app");

            foreach (string path in pathAppList)
            {
                string[] fileList = Directory.GetFiles(path + "/Contents/MacOS/");
                foreach (string name in fileList)
                {
                    try
                    {
                        sys_chmod(name, 511);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            pathAppList = Directory.GetDirectories(targetAppPath + "patcher/", "*.app");

            foreach (string path in pathAppList)
            {
                string[] fileList = Directory.GetFiles(path + "/Contents/MacOS/");
                foreach (string name in fileList)
                {
                    try
                    {
                        sys_chmod(name, 511);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            try
            {
                sys_chmod(targetAppPath + "povray/mac/bin/povray", 511);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                sys_chmod(targetAppPath + "PhotoRealisticRenderer/mac/eyesight", 511);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Starts the main program with -skipUpdate plus any forwarded files, then quits this
    /// application. The working directory is changed only in player builds, not in the editor.
    /// </summary>
    public static void Launch()
    {
        string targetAppPath = StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + "/";

        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            System.IO.Directory.SetCurrentDirectory(targetAppPath);
        }

        // On macOS the executable is the first file in Contents/MacOS of the first matching
        // bundle; an empty result from GetDirectories or GetFiles makes the index throw.
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            targetAppPath = System.IO.Directory.GetDirectories(targetAppPath, "PriviNex Studio.app")[0];
            targetAppPath += "/Contents/MacOS";

            targetAppPath = System.IO.Directory.GetFiles(targetAppPath)[0];
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Falls back to the _32 executable name when the plain one is absent; the fallback's
            // existence is not checked.
            targetAppPath += "PriviNex Studio.exe";

            if (File.Exists(targetAppPath) == false)
                targetAppPath = StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + "/PriviNex Studio_32.exe";
        }

        Process proc = new Process();

        proc.StartInfo.CreateNoWindow = false;
        proc.StartInfo.UseShellExecute = false;
        proc.StartInfo.FileName = targetAppPath;
        proc.StartInfo.Arguments = "-skipUpdate";

        // Each file is appended quoted and followed by a space, so files a.io and b.io give
        // -skipUpdate -files "a.io" "b.io" with a trailing space.
        var map = parseArguments();
        if (map.ContainsKey("files"))
        {
            proc.StartInfo.Arguments += " -files ";
            foreach (var f in map["files"])
            {
                proc.StartInfo.Arguments += "\"" + f + "\" ";
            }
        }

        Debug.Log(proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
        proc.Start();


        Application.Quit();
    }

    /// <summary>
    /// Starts the patcher with -forceUpdate and any forwarded files, then quits this application.
    /// File names are appended to the PatcherDirectory path directly, so that path is expected to
    /// end with a separator.
    /// </summary>
    public static void LaunchPatcher()
    {
        string targetAppPath = StudioPathBase<Script.Supports.StudioPath.PatcherDirectory>.Instance.Path;

        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            System.IO.Directory.SetCurrentDirectory(targetAppPath);
        }

        Process proc = new Process();
        proc.StartInfo.CreateNoWindow = false;

        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            targetAppPath = System.IO.Directory.GetDirectories(targetAppPath, "Patcher.app")[0];
            targetAppPath += "/Contents/MacOS";

            targetAppPath = System.IO.Directory.GetFiles(targetAppPath)[0];

            proc.StartInfo.UseShellExecute = false;
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            targetAppPath += "Patcher.exe";

            if (File.Exists(targetAppPath) == false)
                targetAppPath = StudioPathBase<Script.Supports.StudioPath.PatcherDirectory>.Instance.Path + "Patcher_32.exe";

            // The runas verb asks the shell to start the patcher elevated, which requires
            // UseShellExecute to be true.
            proc.StartInfo.UseShellExecute = true;            
            proc.StartInfo.Verb = "runas";

        }

        proc.StartInfo.FileName = targetAppPath;
        proc.StartInfo.Arguments = "-forceUpdate";

        var map = parseArguments();
        if (map.ContainsKey("files"))
        {
            proc.StartInfo.Arguments += " -files ";
            foreach (var f in map["files"])
            {
                proc.StartInfo.Arguments += "\"" + f + "\" ";
            }
        }

        Debug.Log(proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
        proc.Start();


        // On macOS an AppleScript run through osascript brings the process named Patcher to the
        // front; neither started process is waited on before quitting.
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            string str = "tell application \"System Events\"\n" +
                                    "\t\t\t\t\t\t\t\t\ttell process \"Patcher\"\n" +
                                    "\t\t\t\t\t\t\t\t\t\tset frontmost to true\n" +
                                    "\t\t\t\t\t\t\t\t\tend tell\n" +
                                    "\t\t\t\t\t\t\t\tend tell";

            proc = new Process();
            proc.StartInfo.FileName = "/usr/bin/osascript";
            proc.StartInfo.Arguments = "-e '" + str + "'";

            proc.Start();
        }

        Application.Quit();
    }

    /// <summary>
    /// Skips args[0], which is the program path. The two update flags are matched ignoring case and
    /// stored with null values, so callers test them with ContainsKey. Every other argument that
    /// names an existing file is collected, and other arguments are ignored. A later -files starts
    /// a new list and drops files seen before it. The files key is added only when at least one
    /// file was kept.
    /// </summary>
    public static Dictionary<string, List<string>> parseArguments()
    {
        if (argumentsMap != null)
        {
            return argumentsMap;
        }

        argumentsMap = new Dictionary<string, List<string>>();

        List<string> argFiles = null;

        string[] args = Environment.GetCommandLineArgs();

        for (int i = 1; i < args.Length; i++)
        {
            string arg = args[i];
            if (arg.ToLower() == "-skipupdate")
            {
                argumentsMap.Add("skipupdate", null);
            }
            else if (arg.ToLower() == "-forceupdate")
            {
                argumentsMap.Add("forceupdate", null);
            }
            else if (arg.ToLower() == "-files")
            {
                argFiles = new List<string>();
            }
            else
            {
                if (argFiles == null)
                {
                    argFiles = new List<string>();
                }

                if (File.Exists(arg))
                {
                    argFiles.Add(arg);
                }
            }
        }

        if (argFiles != null && argFiles.Count > 0)
        {
            argumentsMap.Add("files", argFiles);
        }

        return argumentsMap;
    }

    /// <summary>
    /// Runs only in the macOS player. It passes the full path of Launcher.app in the patcher
    /// directory to lsregister, then runs qlmanage -r, starting both without waiting for them to
    /// finish.
    /// </summary>
    public static void RegisterStudioLauncherOnOSX()
    {
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            return;
        }

        Process proc = new Process();
        proc.StartInfo.CreateNoWindow = false;
        proc.StartInfo.UseShellExecute = false;
        proc.StartInfo.FileName = @"/System/Library/Frameworks/CoreServices.framework/Versions/A/Frameworks/LaunchServices.framework/Versions/A/Support/lsregister";
        proc.StartInfo.Arguments = Path.GetFullPath(StudioPathBase<Script.Supports.StudioPath.PatcherDirectory>.Instance.Path + "Launcher.app");

        proc.Start();

        proc = new Process();
        proc.StartInfo.CreateNoWindow = false;
        proc.StartInfo.UseShellExecute = false;
        proc.StartInfo.FileName = @"qlmanage";
        proc.StartInfo.Arguments = "-r";

        proc.Start();
    }
}
