// Plain stand-in for the Internet Reachability Verifier plugin: this machine has no internet, so the status is Offline,
// unless a test's own call sets it (NetVerified: a phone whose connection the plugin has verified).
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { Offline, PendingVerification, Error, Mismatch, NetVerified }

    public static InternetReachabilityVerifier Instance { get; private set; }

    public Status status { get; set; } = Status.Offline;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(Instance, this)) Instance = null;
    }
}
