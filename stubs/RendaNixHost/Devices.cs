// Stands in for the phone's devices that the app reaches: the fingerprint reader behind RendaNix.TouchIdInterface
// (registered with DependencyService; the user answers whether the finger is recognised) and the GPS, whose position
// the user sets (Xamarin.Essentials.Geolocation.Position of the Essentials stand-in; null = location off).
using System.Threading.Tasks;
using RendaNix;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RendaNixHost
{
    sealed class FingerprintReader : TouchIdInterface
    {
        public Task<bool> touchIdValidation()
        {
            var finger = new TaskCompletionSource<bool>();
            Phone.Current.Show(new Dialog
            {
                Kind = "fingerprint", Title = "Touch the sensor",
                Buttons = new[] { "recognised", "not recognised" },
                Answer = b => finger.SetResult(b == "recognised")
            });
            return finger.Task;
        }
    }

    static class Devices
    {
        public static void Register() => DependencyService.RegisterSingleton<TouchIdInterface>(new FingerprintReader());

        public static void SetPosition(double? latitude, double? longitude) =>
            Geolocation.Position = latitude == null ? null : new Location(latitude.Value, longitude.Value);
    }
}
