// The map-view library's example: opens the map and, once it is ready, makes each public call of
// CMPMapViewProxy on the place names given on the command line, printing what comes back.
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.FormattableString;

namespace Subsystems.CustomMapViewDroid.Example
{
    /// <summary>
    /// Everything runs inside MainLoop.Run, so the awaits below resume on the one thread that owns
    /// the map. The activity made in OpenMapAsync reads that thread's SynchronizationContext and
    /// throws without it.
    /// </summary>
    public static class Program
    {
        private const string ApiKey = "example-api-key";
        private const string NearbyType = "point_of_interest";

        public static void Main(string[] args)
        {
            // Run blocks until the task of RunAsync ends, then rethrows any exception that task
            // ended with.
            MainLoop.Run(() => RunAsync(args.ToList()));
        }

        /// <summary>
        /// Culture-invariant text with at most five decimals and no trailing zeros: (48.85660,
        /// 2.35222) prints as (48.8566, 2.35222), and 10.0 prints as 10.
        /// </summary>
        private static string Text(LatLng point) => Invariant($"({point.Latitude:0.#####}, {point.Longitude:0.#####})");

        private static async Task RunAsync(List<string> places)
        {
            // The map, its ready and marker-click callbacks
            CMPMapViewProxy mapView = await MapHost.OpenMapAsync(ApiKey);
            Console.WriteLine("map ready");
            // Set before TapMarker is called below, so that tap prints a line.
            mapView.MarkerClickCallback = marker => Console.WriteLine($"marker tapped: {marker.Title} {Text(marker.Position)}");

            // Markers for the places, the camera fitted to them, one marker more, then taken off
            List<Marker> markers = await mapView.AddMarkersForPlacesAsync(places);
            // A null list ends the run here. An empty list goes on, skipping the marker steps but
            // still asking for routes and distances.
            if (markers == null)
            {
                Console.WriteLine("markers for places: none came back (null)");
                return;
            }
            foreach (Marker marker in markers)
                Console.WriteLine($"marker {marker.Title} {Text(marker.Position)}");
            Console.WriteLine($"{markers.Count} marker(s) for {places.Count} place name(s)");
            if (markers.Count > 0)
            {
                mapView.FitMarkers(markers, 64);
                LatLngBounds bounds = mapView.GoogleMapView.CameraBounds;
                Console.WriteLine($"camera fitted to {Text(bounds.Southwest)} - {Text(bounds.Northeast)}, padding {mapView.GoogleMapView.CameraPadding}");
                mapView.GoogleMapView.TapMarker(markers[0]);

                // Plain mean of the latitudes and of the longitudes: markers at (10, 20) and (20,
                // 40) give (15, 30).
                var centre = new LatLng(markers.Average(marker => marker.Position.Latitude), markers.Average(marker => marker.Position.Longitude));
                mapView.AddMarkers(new List<MarkerOptions> { new MarkerOptions().SetPosition(centre).SetTitle("Centre") });
                Console.WriteLine($"added marker {markers.Last().Title} {Text(markers.Last().Position)}; the map holds {mapView.GoogleMapView.Markers.Count}");
                markers.Last().Remove();
                Console.WriteLine($"removed it; the map holds {mapView.GoogleMapView.Markers.Count}");
            }

            // Route information and polylines between each place and the next
            for (int i = 0; i + 1 < places.Count; i++)
            {
                JArray routes = await mapView.FindRoutesInformationAsync(places[i], places[i + 1], null);
                Console.WriteLine($"routes {places[i]} -> {places[i + 1]}: {routes?.Count.ToString() ?? "null"}");
                // A null answer is read as no routes, so only the count line above shows it.
                foreach (JToken route in routes ?? new JArray())
                    Console.WriteLine($"route \"{route["summary"]}\": {route["legs"]?[0]?["distance"]?["text"]}, {route["legs"]?[0]?["duration"]?["text"]}");

                // Counted first, so the Skip below prints only the polylines this call adds.
                int before = mapView.GoogleMapView.Polylines.Count;
                await mapView.DrawRoutePolylinesAsync(places[i], places[i + 1], null, polylines => Console.WriteLine($"polylines callback: {polylines.Count} polyline(s)"));
                foreach (var polyline in mapView.GoogleMapView.Polylines.Skip(before))
                    Console.WriteLine($"polyline drawn: {string.Join(" ", polyline.Points.Select(Text))}");
            }

            // Distances from every place to every place
            JArray rows = await mapView.FindDistancesAsync(places, places, null);
            Console.WriteLine($"distance rows: {rows?.Count.ToString() ?? "null"}");
            for (int i = 0; rows != null && i < rows.Count; i++)
            {
                // Distance and duration are read only for elements whose status is OK. Any other
                // element shows its status instead.
                var elements = rows[i]["elements"].Select((element, j) => $"{places[j]}: " + ((string)element["status"] == "OK" ? $"{element["distance"]["text"]}, {element["duration"]["text"]}" : (string)element["status"]));
                Console.WriteLine($"from {places[i]} to {string.Join("; ", elements)}");
            }

            // Each place found by a nearby search at its marker, then its details and photos
            foreach (string place in places)
            {
                // Markers are matched by a title equal to the place name. With a repeated name the
                // first marker wins, and a place with no such marker is skipped.
                Marker marker = markers.FirstOrDefault(candidate => candidate.Title == place);
                if (marker == null)
                {
                    Console.WriteLine($"no marker for {place}: no nearby search");
                    continue;
                }
                var found = new List<Dictionary<string, object>>();
                // Each page handed to the callback is appended to found, which is printed after
                // the await.
                await mapView.SearchForNearByPlaces(place, NearbyType, marker.Position, 500, null, page => found.AddRange(page));
                Console.WriteLine($"nearby \"{place}\" within 500 m: {string.Join(", ", found.Select(result => result["name"]))}");
                if (found.Count == 0)
                    continue;

                // Details and the photo are asked for only for the first nearby result, by its
                // place_id.
                Dictionary<string, object> details = await mapView.GetPlaceDetailsAsync((string)found[0]["place_id"], null);
                Console.WriteLine(details == null ? "details: null"
                    : $"details {details["name"]}: {details["formatted_address"]}; types {string.Join(",", (JArray)details["types"])}; {((JArray)details["photos"]).Count} photo(s)");
                // A body that starts with BM and is longer than 26 bytes is read as a BMP. Its
                // width and height are the 32-bit values at offsets 18 and 22, which BitConverter
                // reads in the machine's byte order.
                await mapView.GetPlacePhotoAsync((string)found[0]["place_id"], bytes => Console.WriteLine(bytes == null ? "photo: null"
                    : bytes.Length > 26 && bytes[0] == 'B' && bytes[1] == 'M' ? $"photo: {BitConverter.ToInt32(bytes, 18)}x{BitConverter.ToInt32(bytes, 22)} bitmap, {bytes.Length} bytes"
                    : $"photo: {bytes.Length} bytes, not an image"));
            }

            // Every point of interest within 5 km of the first marker, a page at a time
            if (markers.Count > 0)
            {
                // Captured by the callback and raised once per page, so pages print as 1, 2, 3 in
                // arrival order.
                int page = 0;
                await mapView.SearchForNearByPlaces(null, NearbyType, markers[0].Position, 5000, null,
                    results => Console.WriteLine($"page {++page} within 5 km of {markers[0].Title}: {string.Join(", ", results.Select(result => result["name"]))}"));
            }
        }
    }
}
