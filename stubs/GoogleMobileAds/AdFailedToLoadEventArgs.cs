// Stand-in for Google Mobile Ads' AdFailedToLoadEventArgs.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
