// Stand-in for the Internet Reachability Verifier plugin's InternetReachabilityVerifier (global namespace):
// a component that verifies this machine's connectivity by a request to a URL (the plugin's custom method),
// starting as pending, then again every few seconds, and reports each change of status to
// statusChangedDelegate. Any answer of the URL's host verifies the connection; none marks it offline. Its
// settings are the component's, or else those of "InternetReachabilityVerifier.json" in the resources
// folder (customMethodURL); with no URL it verifies nothing and stays pending.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        NetVerified
    }

    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

    public Action<Status> statusChangedDelegate;

    /// <summary>The URL whose answer verifies the connection.</summary>
    public string customMethodURL;

    /// <summary>Seconds between verifications.</summary>
    public float recheckSeconds = 5f;

    private Status _status = Status.PendingVerification;

    public Status status
    {
        get => _status;
        set
        {
            if (_status == value)
            {
                return;
            }
            _status = value;
            statusChangedDelegate?.Invoke(_status);
        }
    }

    private void Start()
    {
        if (string.IsNullOrEmpty(customMethodURL))
        {
            var settings = Resources.Load<TextAsset>(nameof(InternetReachabilityVerifier));
            if (settings != null)
            {
                customMethodURL = (string)JObject.Parse(settings.text)[nameof(customMethodURL)];
            }
        }
        if (!string.IsNullOrEmpty(customMethodURL))
        {
            StartCoroutine(Verify());
        }
    }

    private IEnumerator Verify()
    {
        while (true)
        {
            Task<HttpResponseMessage> request = Http.GetAsync(customMethodURL);
            while (!request.IsCompleted)
            {
                yield return null;
            }
            status = request.IsCompletedSuccessfully ? Status.NetVerified : Status.Offline;
            if (request.IsCompletedSuccessfully)
            {
                request.Result.Dispose();
            }
            yield return new WaitForSeconds(recheckSeconds);
        }
    }

    // Waits (a frame at a time) while the status is still pending.
    public IEnumerator waitForNetVerifiedStatus()
    {
        while (_status == Status.PendingVerification)
        {
            yield return null;
        }
    }
}
