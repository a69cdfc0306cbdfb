/*
 * Downloads a URL with Unity's WWW inside a coroutine run on a caller's MonoBehaviour and reports
 * back through success or failure callbacks tagged with a download ID. download checks its inputs
 * and fails at once when the runner or URL is missing; downloadRoutine polls every frame until the
 * request finishes or the timeout passes. Each failure path goes through fail, which logs a
 * warning before calling the failure callback.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public static class DownloadHelper
{
    public const float defaultTimeout = 30f;

    public static void download(MonoBehaviour runner, string url, Action<string, WWW> success, Action<string, string> failure, string downloadID, float timeout = defaultTimeout)
    {
        if (runner == null)
        {
            fail(failure, downloadID, "there is no MonoBehaviour to download " + url + " on");
            return;
        }

        if (string.IsNullOrEmpty(url))
        {
            fail(failure, downloadID, "there is no URL to download");
            return;
        }

        runner.StartCoroutine(downloadRoutine(url, success, failure, downloadID, timeout));
    }

    static IEnumerator downloadRoutine(string url, Action<string, WWW> success, Action<string, string> failure, string downloadID, float timeout)
    {
        WWW www = new WWW(url);
        Stopwatch clock = Stopwatch.StartNew();
        while (!www.isDone)
        {
            // A timeout of zero or less disables the limit; once it passes, only the failure
            // callback runs and success is never called for this download.
            if (timeout > 0f && clock.Elapsed.TotalSeconds > timeout)
            {
                fail(failure, downloadID, "timed out after " + timeout + " seconds downloading " + url);
                yield break;
            }

            yield return null;
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            fail(failure, downloadID, www.error);
            yield break;
        }

        if (success != null)
        {
            success(downloadID, www);
        }
    }

    static void fail(Action<string, string> failure, string downloadID, string error)
    {
        UnityEngine.Debug.LogWarning("[DownloadHelper] " + downloadID + ": " + error);
        if (failure != null)
        {
            failure(downloadID, error);
        }
    }
}
