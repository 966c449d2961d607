// Plain stand-in for the GameSparks SDK's responses: an error (or no data) as sent back by an unreachable server.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        internal GSData _errors;

        public bool HasErrors => _errors != null;
        public GSData Errors => _errors;
        public string JSONString
        {
            get
            {
                var body = new Dictionary<string, object> { { "@class", "." + GetType().Name } };
                if (_errors != null) body["error"] = _errors;
                return new GSData(body).JSON;
            }
        }
    }

    public class AuthenticationResponse : GSTypedResponse { }

    public class AccountDetailsResponse : GSTypedResponse { }

    public class GetPropertyResponse : GSTypedResponse
    {
        public GSData Property => null;
    }

    public class GetPropertySetResponse : GSTypedResponse
    {
        public GSData PropertySet => null;
    }
}
