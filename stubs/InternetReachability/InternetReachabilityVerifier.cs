// Stand-in for the Internet Reachability Verifier plugin's InternetReachabilityVerifier (global namespace):
// a component holding this machine's verified connectivity status. It probes no outside host; the status is
// whatever its caller (the host) sets up, starting as pending, and each change is reported to statusChangedDelegate.
using System;
using System.Collections;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        NetVerified
    }

    public Action<Status> statusChangedDelegate;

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

    // Waits (a frame at a time) while the status is still pending.
    public IEnumerator waitForNetVerifiedStatus()
    {
        while (_status == Status.PendingVerification)
        {
            yield return null;
        }
    }
}
