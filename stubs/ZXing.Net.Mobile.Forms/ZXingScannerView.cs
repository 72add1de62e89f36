// Stand-in for the ZXing.Net.Mobile.Forms plug-in (not served by NuGet). The camera is a device: the phone
// hands the view what the camera saw, and the view reports it as a scan while it is scanning and shown,
// for the formats its options allow.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public bool IsScanning { get; set; }
        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; }
        public event Action<Result> OnScanResult;

        /// <summary>
        /// The camera saw a code with this text and format.
        /// </summary>
        public void See(string text, BarcodeFormat format)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
            }
            if (IsScanning && Options.PossibleFormats.Contains(format))
                OnScanResult?.Invoke(new Result(text, null, null, format));
        }
    }
}
