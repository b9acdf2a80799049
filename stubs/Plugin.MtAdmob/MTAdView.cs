// Stands in for Plugin.MtAdmob, an ad service: the banner view, which shows no ad.
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView));
        public static readonly BindableProperty PersonalizedAdsProperty = BindableProperty.Create(nameof(PersonalizedAds), typeof(bool), typeof(MTAdView), false);

        public string AdsId { get => (string)GetValue(AdsIdProperty); set => SetValue(AdsIdProperty, value); }
        public bool PersonalizedAds { get => (bool)GetValue(PersonalizedAdsProperty); set => SetValue(PersonalizedAdsProperty, value); }
    }
}
