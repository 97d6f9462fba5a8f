/*
 * Exercises the map view proxy against a local maps server supplied by the shared fixture: placing
 * and tapping markers, geocoding place names, routes and their polylines, distance matrices, place
 * details and photos, paged nearby search, and the null or no-callback results for bad input and a
 * dead network. Most tests go through OnMap, which runs the body on the main loop with a map
 * already opened by MapHost. The offline test flips a flag on the shared server and restores it in
 * a finally block, so later tests see it back online.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.Example;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.CustomMapViewDroid.Internal.Google.Manager;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace CustomMapViewDroid.Tests
{
    /// <summary>
    /// The xUnit collection makes these tests share one MapsServerFixture and keeps them from
    /// running in parallel, which the Offline toggle relies on.
    /// </summary>
    [Collection("Maps")]
    public class MapViewTests
    {
        private static readonly LatLng EiffelTower = new LatLng(48.85837, 2.29448);
        private readonly MapsServerFixture _maps;

        /// <summary>
        /// xUnit passes in the collection's fixture instance.
        /// </summary>
        public MapViewTests(MapsServerFixture maps) => _maps = maps;

        /// <summary>Runs the body on a main thread with a ready map, as the example does.</summary>
        private static void OnMap(Func<CMPMapViewProxy, Task> body) =>
            MainLoop.Run(async () => await body(await MapHost.OpenMapAsync("test-key")));

        private static void AssertAt(double latitude, double longitude, LatLng point)
        {
            // Precision 5 compares after rounding to five decimal places, so 48.858374 still
            // matches 48.85837.
            Assert.Equal(latitude, point.Latitude, 5);
            Assert.Equal(longitude, point.Longitude, 5);
        }

        [Fact]
        public void MapReadyCallbackOnTheMainThreadThenMarkerTapsReachTheCallback() => MainLoop.Run(async () =>
        {
            // Records the thread that runs the test body, so the map-ready callback can be checked
            // against it.
            int mainThread = Environment.CurrentManagedThreadId, readyThread = 0;
            var ready = new TaskCompletionSource();
            var mapView = new CMPMapViewProxy("test-key", new MapActivity(), MapActivity.MapContainerId, new GoogleMapOptions(),
                () => { readyThread = Environment.CurrentManagedThreadId; ready.SetResult(); });
            // Fails with a TimeoutException if the ready callback is not called within ten
            // seconds.
            await ready.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(mainThread, readyThread);

            Marker tapped = null;
            mapView.MarkerClickCallback = marker => tapped = marker;
            mapView.AddMarkers(new List<MarkerOptions> { new MarkerOptions().SetPosition(EiffelTower).SetTitle("Eiffel Tower") });
            // Simulates a tap on the first marker added; the callback set just above should
            // receive it.
            mapView.GoogleMapView.TapMarker(mapView.GoogleMapView.Markers[0]);
            Assert.Equal("Eiffel Tower", tapped?.Title);
        });

        [Fact]
        public void MarkersForPlaceNamesAreGeocodedAndTheCameraFitsThem() => OnMap(async mapView =>
        {
            // "Atlantis" is expected to fail geocoding and to be left out, so only two markers
            // come back.
            List<Marker> markers = await mapView.AddMarkersForPlacesAsync(new List<string> { "Eiffel Tower", "Sydney Opera House, Australia", "Atlantis" });

            Assert.Equal(new[] { "Eiffel Tower", "Sydney Opera House, Australia" }, markers.Select(marker => marker.Title).OrderBy(title => title));
            AssertAt(-33.85678, 151.2153, markers.Single(marker => marker.Title.StartsWith("Sydney")).Position);
            mapView.FitMarkers(markers, 32);
            // The fitted bounds take the minimum latitude (Sydney, -33.85678) and minimum
            // longitude (Eiffel Tower, 2.29448) for the southwest corner, and the maxima of the
            // two for the northeast; the 32 padding does not change them.
            AssertAt(-33.85678, 2.29448, mapView.GoogleMapView.CameraBounds.Southwest);
            AssertAt(48.85837, 151.2153, mapView.GoogleMapView.CameraBounds.Northeast);
        });

        [Fact]
        public void RouteInformationAndItsPolylineDrawnFromOriginToDestination() => OnMap(async mapView =>
        {
            JArray routes = await mapView.FindRoutesInformationAsync("Eiffel Tower", "Christ the Redeemer", null);
            Assert.Equal("Eiffel Tower to Christ the Redeemer", (string)routes.Single()["summary"]);

            List<PolylineOptions> drawn = null;
            await mapView.DrawRoutePolylinesAsync("Eiffel Tower", "Christ the Redeemer", null, polylines => drawn = polylines);
            Assert.Single(drawn);
            // The polyline drawn on the map should run from the origin's coordinates to the
            // destination's.
            List<LatLng> points = mapView.GoogleMapView.Polylines.Single().Points;
            AssertAt(48.85837, 2.29448, points.First());
            AssertAt(-22.95192, -43.21049, points.Last());
        });

        [Fact]
        public void DistancesGiveARowPerOriginAndAnElementPerDestination() => OnMap(async mapView =>
        {
            JArray rows = await mapView.FindDistancesAsync(new List<string> { "Eiffel Tower", "Louvre Museum" }, new List<string> { "Arc de Triomphe", "Atlantis" }, null);

            // One row per origin; each row holds one element per destination, in the order given.
            Assert.Equal(2, rows.Count);
            Assert.All(rows, row => Assert.Equal(new[] { "OK", "NOT_FOUND" }, row["elements"].Select(element => (string)element["status"])));
            // Distances are in metres: the first origin to the first destination lies between 1600
            // and 1800.
            Assert.InRange((int)rows[0]["elements"][0]["distance"]["value"], 1600, 1800);
            Assert.InRange((int)rows[1]["elements"][0]["distance"]["value"], 3300, 3600);

            // Names qualified with a comma and city also resolve.
            rows = await mapView.FindDistancesAsync(new List<string> { "Eiffel Tower,Paris" }, new List<string> { "Louvre Museum,Paris" }, null);
            Assert.Equal("OK", (string)rows.Single()["elements"][0]["status"]);
        });

        [Fact]
        public void PlaceDetailsAndOneCallbackPerPhotoWithItsImageBytes() => OnMap(async mapView =>
        {
            Dictionary<string, object> details = await mapView.GetPlaceDetailsAsync("place-eiffel-tower", null);
            Assert.Equal("Eiffel Tower", details["name"]);
            Assert.Equal(2, ((JArray)details["photos"]).Count);

            var photos = new List<byte[]>();
            await mapView.GetPlacePhotoAsync("place-eiffel-tower", photos.Add);
            var sizes = photos.Select(bytes =>
            {
                Assert.Equal((byte)'B', bytes[0]);
                // Checks a BMP header: "B" first, the file size at offset 2, then width and height
                // at offsets 18 and 22.
                Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 2));
                return $"{BitConverter.ToInt32(bytes, 18)}x{BitConverter.ToInt32(bytes, 22)}";
            });
            // Sorted so that the order in which photo callbacks arrive does not matter.
            Assert.Equal(new[] { "300x400", "400x300" }, sizes.OrderBy(size => size));
        });

        [Fact]
        public void NearbySearchCallsBackOncePerResultsPage() => OnMap(async mapView =>
        {
            var pages = new List<List<string>>();
            await mapView.SearchForNearByPlaces(null, "point_of_interest", EiffelTower, 5000, null,
                results => pages.Add(results.Select(result => (string)result["name"]).ToList()));

            // Three result pages of 3, 3 and 1 results, one callback each, with seven distinct
            // names overall.
            Assert.Equal(new[] { 3, 3, 1 }, pages.Select(page => page.Count));
            Assert.Equal("Eiffel Tower", pages[0][0]);
            Assert.Equal(7, pages.SelectMany(page => page).Distinct().Count());
        });

        [Fact]
        public void PolylineDecodingGivesEachPointAndDropsATrailingLatitude()
        {
            // The decoder is private, so it is reached by reflection; if renamed, GetMethod
            // returns null and Invoke throws.
            MethodInfo decode = typeof(CMPDirectionManager).GetMethod("DecodePolyline", BindingFlags.NonPublic | BindingFlags.Instance);
            var manager = new CMPDirectionManager(null, null, "test-key");

            var points = (List<LatLng>)decode.Invoke(manager, new object[] { "_p~iF~ps|U_ulLnnqC_mqNvxq`@" });
            Assert.Equal(3, points.Count);
            AssertAt(38.5, -120.2, points[0]);
            AssertAt(40.7, -120.95, points[1]);
            AssertAt(43.252, -126.453, points[2]);
            // The shorter string is a prefix of the first and is expected to yield just one point.
            Assert.Single((List<LatLng>)decode.Invoke(manager, new object[] { "_p~iF~ps|U_ulL" }));
        }

        [Fact]
        public void AdditionalParametersReachTheServiceAndNullValuesAreLeftOut() => OnMap(async mapView =>
        {
            var parameters = new Dictionary<string, string> { ["mode"] = "walking", ["avoid"] = null, ["units"] = "imperial" };
            JArray rows = await mapView.FindDistancesAsync(new List<string> { "Eiffel Tower" }, new List<string> { "Louvre Museum" }, parameters);

            JToken element = rows[0]["elements"][0];
            Assert.EndsWith(" mi", (string)element["distance"]["text"]);
            // Walking is taken as 5 km/h, about 1.389 m/s, so duration is distance divided by
            // that: 1700 m gives about 1224 s.
            Assert.Equal((int)element["distance"]["value"] / (5 / 3.6), (int)element["duration"]["value"], 0);
        });

        [Fact]
        public void PagingWithTheCallersOwnParametersFollowsEveryPage() => OnMap(async mapView =>
        {
            var pages = new List<int>();
            await mapView.SearchForNearByPlaces(null, "point_of_interest", EiffelTower, 5000, new Dictionary<string, string> { ["language"] = "en" },
                results => pages.Add(results.Count));

            Assert.Equal(new[] { 3, 3, 1 }, pages);
        });

        [Fact]
        public void NullAndEmptyInputsAndUnknownPlacesGiveNullOrNoCallback() => OnMap(async mapView =>
        {
            int callbacks = 0;
            Assert.Null(await mapView.AddMarkersForPlacesAsync(null));
            Assert.Null(await mapView.AddMarkersForPlacesAsync(new List<string>()));
            // A single empty origin makes the whole call return null, not a partial result.
            Assert.Null(await mapView.FindDistancesAsync(new List<string> { "Eiffel Tower", "" }, new List<string> { "Louvre Museum" }, null));
            Assert.Null(await mapView.FindRoutesInformationAsync("", "Louvre Museum", null));
            Assert.Null(await mapView.GetPlaceDetailsAsync("", null));
            Assert.Null(await mapView.GetPlaceDetailsAsync("place-atlantis", null));
            await mapView.DrawRoutePolylinesAsync("Eiffel Tower", null, null, polylines => callbacks++);
            await mapView.GetPlacePhotoAsync("place-atlantis", bytes => callbacks++);
            await mapView.SearchForNearByPlaces("museum", "", EiffelTower, 5000, null, results => callbacks++);
            Assert.Equal(0, callbacks);
            // The HTTP proxy returns null for a host that cannot be reached rather than throwing.
            Assert.Null(await new CMPHttpConnectionProxy().URL("https://nowhere.invalid/").Build().GetAsync());
        });

        [Fact]
        public void WithoutNetwork_RoutesGiveNull_AndDrawingCallsNoCallback() => OnMap(async mapView =>
        {
            int callbacks = 0;
            // While Offline is set the fixture's server answers nothing, so route lookups return
            // null.
            _maps.Server.Offline = true;
            try
            {
                Assert.Null(await mapView.FindRoutesInformationAsync("Eiffel Tower", "Louvre Museum", null));
                await mapView.DrawRoutePolylinesAsync("Eiffel Tower", "Louvre Museum", null, polylines => callbacks++);
            }
            finally { _maps.Server.Offline = false; }
            Assert.Equal(0, callbacks);
        });
    }
}
