// Stand-in for Google Mobile Ads' AdErrorEventArgs.
using System;

namespace GoogleMobileAds.Api
{
    public class AdErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
