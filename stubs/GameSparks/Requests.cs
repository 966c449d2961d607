// Plain stand-in for the GameSparks SDK's requests: every Send calls back once, at once, with a "service unavailable" error.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    internal static class Unreachable
    {
        internal static GSData Errors() => new GSData(new Dictionary<string, object> { { "error", "timeout" } });

        /// <summary>
        /// The SDK calls back only after the server replies, so later than Send returns. Here the
        /// callback runs inside Send, with no data and an error body of error=timeout.
        /// </summary>
        internal static void Answer<T>(string request, Action<T> callback) where T : GSTypedResponse, new()
        {
            var response = new T();
            response._errors = Errors();
            UnityEngine.Debug.Log("[GameSparks] " + request + ": service unavailable " + response.Errors.JSON);
            if (callback != null) callback(response);
        }
    }

    public class DeviceAuthenticationRequest
    {
        public void Send(Action<AuthenticationResponse> callback) => Unreachable.Answer("DeviceAuthenticationRequest", callback);
    }

    public class AccountDetailsRequest
    {
        public void Send(Action<AccountDetailsResponse> callback) => Unreachable.Answer("AccountDetailsRequest", callback);
    }

    public class GetPropertyRequest
    {
        string _shortCode;
        public GetPropertyRequest SetPropertyShortCode(string propertyShortCode) { _shortCode = propertyShortCode; return this; }
        public void Send(Action<GetPropertyResponse> callback) => Unreachable.Answer("GetPropertyRequest(" + _shortCode + ")", callback);
    }

    public class GetPropertySetRequest
    {
        string _shortCode;
        public GetPropertySetRequest SetPropertySetShortCode(string propertySetShortCode) { _shortCode = propertySetShortCode; return this; }
        public void Send(Action<GetPropertySetResponse> callback) => Unreachable.Answer("GetPropertySetRequest(" + _shortCode + ")", callback);
    }
}
