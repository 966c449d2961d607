// Plain stand-in for the Internet Reachability Verifier plugin: it verifies the connection by asking the address set in
// the environment variable INTERNET_CHECK_URL (an answer 2xx: NetVerified; none or another: Offline), again every few
// seconds. Unset, this machine counts as offline. A test's own call may set the status too.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { Offline, PendingVerification, Error, Mismatch, NetVerified }

    const float CheckInterval = 5f;
    static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

    public static InternetReachabilityVerifier Instance { get; private set; }

    public Status status { get; set; } = Status.Offline;

    string _url;
    Task<bool> _check;
    float _nextCheck;

    void Awake()
    {
        if (Instance == null) Instance = this;
        _url = Environment.GetEnvironmentVariable("INTERNET_CHECK_URL");
    }

    void Update()
    {
        if (string.IsNullOrEmpty(_url)) return;
        if (_check == null && Time.unscaledTime >= _nextCheck) _check = Check(_url);
        if (_check == null || !_check.IsCompleted) return;
        status = _check.Result ? Status.NetVerified : Status.Offline;
        _check = null;
        _nextCheck = Time.unscaledTime + CheckInterval;
    }

    static async Task<bool> Check(string url)
    {
        try
        {
            using (var response = await Client.GetAsync(url)) return response.IsSuccessStatusCode;
        }
        catch (Exception) { return false; }
    }

    void OnDestroy()
    {
        if (ReferenceEquals(Instance, this)) Instance = null;
    }
}
