// Stand-in for Google's Maps web services: geocode, directions, distance matrix, place details,
// place photo and nearby search, each answer computed from the places in places.json. Routes are
// straight lines between two places; distances are great-circle distances, durations follow from a
// speed for each travel mode; photos are bitmaps of the listed size. A request without a key is
// refused with REQUEST_DENIED.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static System.FormattableString;

namespace GoogleMapsServer
{
    public record Photo(string Ref, int Width, int Height);

    public record Place(string Id, string Name, string Address, double Lat, double Lng, string[] Types, Photo[] Photos);

    public sealed class MapsApi
    {
        /// <summary>Results a nearby-search page holds (Google's hold 20; the places file is small).</summary>
        public const int PageSize = 3;
        private const int RouteSteps = 4;
        private static readonly Dictionary<string, double> SpeedsKmH = new Dictionary<string, double>
            { ["driving"] = 40, ["walking"] = 5, ["bicycling"] = 15, ["transit"] = 25 };

        private readonly List<Place> _places;

        public MapsApi(string placesPath)
        {
            _places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(placesPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>The answer to a GET of the target (path and query): status, content type, body.</summary>
        public (int Status, string ContentType, byte[] Body) Answer(string target)
        {
            int mark = target.IndexOf('?');
            string path = mark < 0 ? target : target.Substring(0, mark);
            var query = new Dictionary<string, string>();
            foreach (string pair in (mark < 0 ? "" : target.Substring(mark + 1)).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                query[Decode(equals < 0 ? pair : pair.Substring(0, equals))] = equals < 0 ? "" : Decode(pair.Substring(equals + 1));
            }
            bool keyed = !string.IsNullOrEmpty(query.GetValueOrDefault("key"));
            if (path == "/maps/api/place/photo")
                return keyed ? PlacePhoto(query) : (403, "text/plain", Encoding.UTF8.GetBytes("The request has no API key."));

            string list = path switch
            {
                "/maps/api/geocode/json" or "/maps/api/place/nearbysearch/json" => "results",
                "/maps/api/directions/json" => "routes",
                "/maps/api/distancematrix/json" => "rows",
                "/maps/api/place/details/json" => "html_attributions",
                _ => null
            };
            if (list == null)
                return (404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            JsonObject answer = !keyed ? Status("REQUEST_DENIED", list) : path switch
            {
                "/maps/api/geocode/json" => Geocode(query),
                "/maps/api/directions/json" => Directions(query),
                "/maps/api/distancematrix/json" => DistanceMatrix(query),
                "/maps/api/place/details/json" => PlaceDetails(query),
                _ => NearbySearch(query)
            };
            return (200, "application/json; charset=UTF-8", Encoding.UTF8.GetBytes(answer.ToJsonString()));
        }

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        private static JsonObject Status(string status, string list)
        {
            var answer = new JsonObject { [list] = new JsonArray(), ["status"] = status };
            if (status == "REQUEST_DENIED")
                answer["error_message"] = "You must use an API key to authenticate each request.";
            return answer;
        }

        private static string[] Words(string text) => Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(word => word.Length > 0).ToArray();

        /// <summary>The places whose name and address hold every word of the text.</summary>
        private IEnumerable<Place> Find(string text)
        {
            string[] words = Words(text ?? "");
            return words.Length == 0 ? Enumerable.Empty<Place>() : _places.Where(place => words.All(Words(place.Name + " " + place.Address).Contains));
        }

        private static JsonObject Location(double lat, double lng) => new JsonObject { ["lat"] = lat, ["lng"] = lng };

        private static JsonArray Array(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.ToArray());

        private static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }

        private static JsonObject Distance(double metres, bool imperial) => new JsonObject
        {
            ["text"] = imperial ? (metres < 161 ? Invariant($"{metres * 3.28084:0} ft") : Invariant($"{metres / 1609.344:0.#} mi"))
                : (metres < 1000 ? Invariant($"{metres:0} m") : Invariant($"{metres / 1000:0.#} km")),
            ["value"] = (long)Math.Round(metres)
        };

        private static JsonObject Duration(double seconds)
        {
            long minutes = Math.Max(1, (long)Math.Round(seconds / 60));
            string Count(long count, string unit) => $"{count} {unit}{(count == 1 ? "" : "s")}";
            string text = minutes < 60 ? Count(minutes, "min") : minutes < 1440 ? Count(minutes / 60, "hour") + " " + Count(minutes % 60, "min")
                : Count(minutes / 1440, "day") + " " + Count(minutes / 60 % 24, "hour");
            return new JsonObject { ["text"] = text, ["value"] = (long)Math.Round(seconds) };
        }

        /// <summary>The travel legs' distance and duration from one place to another, under the mode and units asked.</summary>
        private static void Travel(JsonObject into, Place from, Place to, double speedKmH, bool imperial)
        {
            double metres = Metres(from.Lat, from.Lng, to.Lat, to.Lng);
            into["distance"] = Distance(metres, imperial);
            into["duration"] = Duration(metres / (speedKmH / 3.6));
        }

        private JsonObject Geocode(Dictionary<string, string> query)
        {
            // Matching is done word by word against the places file, so only the listed places can
            // be found. Each result carries no address_components, which Google's geocoding
            // results include.
            var results = Find(query.GetValueOrDefault("address")).Select(place => (JsonNode)new JsonObject
            {
                ["formatted_address"] = place.Address,
                ["geometry"] = new JsonObject { ["location"] = Location(place.Lat, place.Lng) },
                ["place_id"] = place.Id,
                ["types"] = Array(place.Types.Select(type => (JsonNode)type))
            }).ToList();
            return new JsonObject { ["results"] = Array(results), ["status"] = results.Count == 0 ? "ZERO_RESULTS" : "OK" };
        }

        private static bool Mode(Dictionary<string, string> query, out double speedKmH, out bool imperial)
        {
            imperial = query.GetValueOrDefault("units") == "imperial";
            return SpeedsKmH.TryGetValue(query.GetValueOrDefault("mode") ?? "driving", out speedKmH);
        }

        private JsonObject Directions(Dictionary<string, string> query)
        {
            if (!Mode(query, out double speed, out bool imperial) || string.IsNullOrEmpty(query.GetValueOrDefault("origin")) || string.IsNullOrEmpty(query.GetValueOrDefault("destination")))
                return Status("INVALID_REQUEST", "routes");
            Place from = Find(query["origin"]).FirstOrDefault(), to = Find(query["destination"]).FirstOrDefault();
            if (from == null || to == null)
                return Status("NOT_FOUND", "routes");

            var points = Enumerable.Range(0, RouteSteps + 1).Select(step =>
                (from.Lat + (to.Lat - from.Lat) * step / RouteSteps, from.Lng + (to.Lng - from.Lng) * step / RouteSteps));
            var leg = new JsonObject
            {
                ["start_address"] = from.Address,
                ["end_address"] = to.Address,
                ["start_location"] = Location(from.Lat, from.Lng),
                ["end_location"] = Location(to.Lat, to.Lng)
            };
            Travel(leg, from, to, speed, imperial);
            var route = new JsonObject
            {
                ["summary"] = $"{from.Name} to {to.Name}",
                ["legs"] = new JsonArray(leg),
                ["overview_polyline"] = new JsonObject { ["points"] = EncodePolyline(points) }
            };
            // Unlike Google's answer, this one has no geocoded_waypoints. Only origin,
            // destination, mode and units shape the route; waypoints, alternatives and
            // departure_time are ignored.
            return new JsonObject { ["routes"] = new JsonArray(route), ["status"] = "OK" };
        }

        /// <summary>Google's encoded polyline: each coordinate in 1e-5 degrees as the change from the
        /// previous point, zig-zag signed, in 5-bit chunks from the low end, each plus 63, 0x20 marking
        /// that another chunk follows.</summary>
        public static string EncodePolyline(IEnumerable<(double Lat, double Lng)> points)
        {
            var encoded = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            void Put(long change)
            {
                long value = change < 0 ? ~(change << 1) : change << 1;
                for (; value >= 0x20; value >>= 5)
                    encoded.Append((char)((0x20 | (value & 0x1f)) + 63));
                encoded.Append((char)(value + 63));
            }
            foreach (var (lat, lng) in points)
            {
                long latE5 = (long)Math.Round(lat * 1e5, MidpointRounding.AwayFromZero), lngE5 = (long)Math.Round(lng * 1e5, MidpointRounding.AwayFromZero);
                Put(latE5 - lastLat);
                Put(lngE5 - lastLng);
                (lastLat, lastLng) = (latE5, lngE5);
            }
            return encoded.ToString();
        }

        private JsonObject DistanceMatrix(Dictionary<string, string> query)
        {
            if (!Mode(query, out double speed, out bool imperial) || string.IsNullOrEmpty(query.GetValueOrDefault("origins")) || string.IsNullOrEmpty(query.GetValueOrDefault("destinations")))
                return Status("INVALID_REQUEST", "rows");
            List<Place> origins = query["origins"].Split('|').Select(text => Find(text).FirstOrDefault()).ToList();
            List<Place> destinations = query["destinations"].Split('|').Select(text => Find(text).FirstOrDefault()).ToList();
            var rows = origins.Select(from => (JsonNode)new JsonObject
            {
                ["elements"] = Array(destinations.Select(to =>
                {
                    var element = new JsonObject { ["status"] = from == null || to == null ? "NOT_FOUND" : "OK" };
                    if (from != null && to != null)
                        Travel(element, from, to, speed, imperial);
                    return (JsonNode)element;
                }))
            });
            return new JsonObject
            {
                ["destination_addresses"] = Array(destinations.Select(place => (JsonNode)(place?.Address ?? ""))),
                ["origin_addresses"] = Array(origins.Select(place => (JsonNode)(place?.Address ?? ""))),
                ["rows"] = Array(rows),
                ["status"] = "OK"
            };
        }

        private JsonObject PlaceDetails(Dictionary<string, string> query)
        {
            // Only the placeid parameter is read, so a request naming place_id, as Google's
            // service accepts, gets INVALID_REQUEST here. The fields parameter is ignored, so
            // every answer carries the same fields.
            Place place = _places.FirstOrDefault(candidate => candidate.Id == query.GetValueOrDefault("placeid"));
            if (place == null)
                return Status(query.ContainsKey("placeid") ? "NOT_FOUND" : "INVALID_REQUEST", "html_attributions");
            var result = new JsonObject
            {
                ["place_id"] = place.Id,
                ["name"] = place.Name,
                ["formatted_address"] = place.Address,
                ["geometry"] = new JsonObject { ["location"] = Location(place.Lat, place.Lng) },
                ["types"] = Array(place.Types.Select(type => (JsonNode)type)),
                ["photos"] = Array(place.Photos.Select(photo => (JsonNode)new JsonObject
                    { ["width"] = photo.Width, ["height"] = photo.Height, ["photo_reference"] = photo.Ref }))
            };
            return new JsonObject { ["html_attributions"] = new JsonArray(), ["result"] = result, ["status"] = "OK" };
        }

        /// <summary>The photo scaled down to fit maxwidth and maxheight, as a 24-bit bitmap.</summary>
        private (int, string, byte[]) PlacePhoto(Dictionary<string, string> query)
        {
            // A photo is found by its reference alone. The answer is a generated bitmap coloured
            // from each pixel's position and the reference, whereas Google's service returns the
            // actual photograph.
            Photo photo = _places.SelectMany(place => place.Photos).FirstOrDefault(candidate => candidate.Ref == query.GetValueOrDefault("photoreference"));
            double Limit(string name, int size) => double.TryParse(query.GetValueOrDefault(name), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double limit) && limit >= 1 ? Math.Min(1, limit / size) : 1;
            if (photo == null || !(query.ContainsKey("maxwidth") || query.ContainsKey("maxheight")))
                return (400, "text/plain", Encoding.UTF8.GetBytes("Bad photo request"));

            double scale = Math.Min(Limit("maxwidth", photo.Width), Limit("maxheight", photo.Height));
            int width = Math.Max(1, (int)(photo.Width * scale)), height = Math.Max(1, (int)(photo.Height * scale));
            int rowBytes = (width * 3 + 3) & ~3, tint = photo.Ref.Sum(c => c) % 256;
            byte[] image = new byte[54 + rowBytes * height];
            image[0] = (byte)'B';
            image[1] = (byte)'M';
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(2), image.Length);
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(10), 54);
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(14), 40);
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(18), width);
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(22), height);
            image[26] = 1;
            image[28] = 24;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int at = 54 + y * rowBytes + x * 3;
                    (image[at], image[at + 1], image[at + 2]) = ((byte)(255 * x / width), (byte)(255 * y / height), (byte)tint);
                }
            return (200, "image/bmp", image);
        }

        private JsonObject NearbySearch(Dictionary<string, string> query)
        {
            int offset = 0;
            // A page token here works at once. Google's becomes valid only after a short delay and
            // answers INVALID_REQUEST until then.
            if (query.TryGetValue("pagetoken", out string token))
            {
                // A page token holds the search it continues and where the next page starts.
                try
                {
                    string[] parts = Encoding.UTF8.GetString(Convert.FromHexString(token)).Split('\n');
                    offset = int.Parse(parts[0]);
                    query = new Dictionary<string, string> { ["location"] = parts[1], ["radius"] = parts[2], ["type"] = parts[3], ["keyword"] = parts[4] };
                }
                catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException)
                {
                    return Status("INVALID_REQUEST", "results");
                }
            }
            string[] location = (query.GetValueOrDefault("location") ?? "").Split(',');
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            if (location.Length != 2 || !double.TryParse(location[0], System.Globalization.NumberStyles.Float, invariant, out double lat)
                || !double.TryParse(location[1], System.Globalization.NumberStyles.Float, invariant, out double lng)
                || !double.TryParse(query.GetValueOrDefault("radius"), System.Globalization.NumberStyles.Float, invariant, out double radius))
                return Status("INVALID_REQUEST", "results");

            string type = query.GetValueOrDefault("type") ?? "", keyword = query.GetValueOrDefault("keyword") ?? "";
            string[] keywords = Words(keyword);
            // Results are ordered by distance from the location, whereas Google's default ranks
            // them by prominence. rankby is ignored and radius has no upper bound. Pages keep
            // coming until the matches run out, whereas Google stops at 60 results.
            List<Place> found = _places
                .Where(place => Metres(lat, lng, place.Lat, place.Lng) <= radius)
                .Where(place => type.Length == 0 || place.Types.Contains(type))
                .Where(place => keywords.All(Words(place.Name + " " + place.Address + " " + string.Join(" ", place.Types)).Contains))
                .OrderBy(place => Metres(lat, lng, place.Lat, place.Lng)).ToList();
            var results = found.Skip(offset).Take(PageSize).Select(place => (JsonNode)new JsonObject
            {
                ["place_id"] = place.Id,
                ["name"] = place.Name,
                ["vicinity"] = place.Address,
                ["geometry"] = new JsonObject { ["location"] = Location(place.Lat, place.Lng) },
                ["types"] = Array(place.Types.Select(t => (JsonNode)t))
            }).ToList();
            var answer = new JsonObject { ["html_attributions"] = new JsonArray(), ["results"] = Array(results), ["status"] = results.Count == 0 ? "ZERO_RESULTS" : "OK" };
            if (offset + PageSize < found.Count)
                answer["next_page_token"] = Convert.ToHexString(Encoding.UTF8.GetBytes(string.Join("\n", offset + PageSize, query["location"], query["radius"], type, keyword)));
            return answer;
        }
    }
}
