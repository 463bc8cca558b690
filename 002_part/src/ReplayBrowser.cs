/*
 * Runs a coroutine on the host that GETs the replay with a bearer token, giving up after 30 s. It
 * writes the body to replays/server_<id>.sfr under persistentDataPath and passes that path to
 * playReplayFile. A failed request logs the error and ends with nothing written or played.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches a replay from the replay server by id, saves it under replays/ and plays it.
/// </summary>
public static class ReplayBrowser
{
    public static void DownloadAndPlayById(SKMain host, int gameId)
    {
        host.StartCoroutine(DownloadAndPlay(host, gameId));
    }

    static IEnumerator DownloadAndPlay(SKMain host, int gameId)
    {
        string url = $"{ReplayUploader.ServerURL}/{gameId}";
        using (var request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Authorization", $"Bearer {ReplayUploader.ReadSecret}");
            request.timeout = 30;
            Debug.Log($"[ReplayBrowser] Downloading replay {gameId} from {url}");
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[ReplayBrowser] Download of replay {gameId} failed: {request.error}");
                yield break;
            }

            string dir = Path.Combine(Application.persistentDataPath, "replays");
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // Downloading the same id again overwrites the earlier file.
            string path = Path.Combine(dir, $"server_{gameId}.sfr");
            File.WriteAllBytes(path, request.downloadHandler.data);
            Debug.Log($"[ReplayBrowser] Saved replay {gameId} to {path}");

            // Playback starts only after the whole file is written.
            host.playReplayFile(path);
        }
    }
}
