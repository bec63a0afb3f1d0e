// Stand-in for Google Mobile Ads' AdRequest and its Builder (the request's extras are kept; nothing is fetched).
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public const string TestDeviceSimulator = "SIMULATOR";

        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public List<string> TestDevices { get; } = new List<string>();

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();

            public Builder AddExtra(string key, string value)
            {
                request.Extras[key] = value;
                return this;
            }

            public Builder AddTestDevice(string deviceId)
            {
                request.TestDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                // Each Build returns the same request, unlike the plugin, whose Build makes a new
                // one.
                return request;
            }
        }
    }
}
