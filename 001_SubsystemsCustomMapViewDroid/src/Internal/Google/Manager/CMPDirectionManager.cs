/*
 * Fetches directions between an origin and a destination from the Google Directions web service,
 * and turns each route's encoded overview polyline into points drawn on the map.
 * FindRoutesInformationAsync fills the route URL template, appends extra query parameters,
 * performs a GET and returns the routes array. DrawRoutePolylinesAsync cleans both location
 * strings, reuses that method, decodes every route with DecodePolyline, passes the resulting
 * PolylineOptions to the caller's callback and then adds them to the map. Lines drawn earlier stay
 * on the map until RemovePolyline is given their Polyline object.
 */
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Java.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
    /// <summary>
    /// Routes and directory manager.
    /// </summary>
    public class CMPDirectionManager : CMPGoogleMapManager
    {
        // Members
        private List<PolylineOptions> _polylinesList;

        /// <summary>
        /// Process the response...
        /// </summary>
        private JArray ProcessRouteInfomationResponse(string routeInformationString)
        {
            // Empty text counts as no usable response, so null is returned before any parsing.
            if (string.IsNullOrEmpty(routeInformationString))
            {
                return null;

            } // if

            // Json.NET stores nested arrays inside an object-typed dictionary as JArray values.
            // That is why the routes entry is read back with an as cast.
            Dictionary<string, object> jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(routeInformationString);

            // A body such as {} deserializes to an empty dictionary and is treated the same as no
            // response.
            if (jsonObject == null || jsonObject.Count == 0)
            {
                return null;

            } // if

            // A routes value that is not an array becomes null through the as cast.
            JArray routesArray = jsonObject[CMPMapConstants.KRoutesString] as JArray;
            return routesArray;

        } // ProcessRouteInfomationResponse

        /// <summary>
        /// Decode encoded points int to line patch points
        /// </summary>
        private List<LatLng> DecodePolyline(string encodedPoints)
        {
            // Blank input gives null, not an empty list.
            if (string.IsNullOrWhiteSpace(encodedPoints))
            {
                return null;

            } // if

            // Encoded polyline format: each character minus 63 gives a six-bit chunk. The low five
            // bits carry data and bit 32 marks that another chunk follows.
            int index = 0;
            char[] polylineChars = encodedPoints.ToCharArray();

            var polylineList = new List<LatLng>();

            // Running totals. Each decoded value is a delta from the previous point, in units of
            // 1e-5 degrees.
            int currentLat = 0;
            int currentLng = 0;

            while (index < polylineChars.Length)
            {
                // calculate next latitude
                int sum = 0;
                int shifter = 0;

                int next5Bits;

                do
                {
                    // For example, 'A' (65) gives 2, which has no continuation bit, so the value
                    // ends with sum 2.
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 31) << shifter;

                    // Each further chunk lands five bits higher, so a second chunk fills bits 5 to
                    // 9.
                    shifter += 5;

                } while (next5Bits >= 32 && index < polylineChars.Length);

                // Input that ends right after a latitude stops decoding without adding a point for
                // it.
                if (index >= polylineChars.Length)
                {
                    break;

                } // if

                // The lowest bit carries the sign: sum 2 gives +1, sum 1 gives ~0 = -1, and sum 0
                // gives 0.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                // calculate next longitude
                sum = 0;
                shifter = 0;

                do
                {
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 31) << shifter;

                    shifter += 5;

                } while (next5Bits >= 32 && index < polylineChars.Length);

                // Decoding stops here only when the longitude ran out of characters while its
                // continuation bit was still set.
                if (index >= polylineChars.Length && next5Bits >= 32)
                {
                    break;

                } // if

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                // Create new patch...
                LatLng patch = new LatLng(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
                // The totals were divided by 100000, so a running total of 3850000 becomes 38.5
                // degrees in this point.
                polylineList.Add(patch);

            } // while

            return polylineList;

        } // DecodePolyline

        /// <summary>
        /// Constructor
        /// </summary>
        public CMPDirectionManager(GoogleMap googleMapView, Activity hostActivity, string apiProviderKeyString)
            : base(googleMapView, hostActivity, apiProviderKeyString)
        {
        
        } // CMPDirectionManager

        /// <summary>
        /// Remove polyline 
        /// </summary>
        public void RemovePolyline(Polyline polyLine)
        {
            // A null polyline is ignored.
            if (polyLine == null)
            {
                return;

            } // if

            // Remove drawn polyline
            polyLine.Remove();

        } // RemovePolyline

        /// <summary>
        /// Finds routes information
        /// </summary>
        public async Task<JArray> FindRoutesInformationAsync(string startLocationString, string endLocationString,
            Dictionary<string, string> additionalParametersDictionary)
        {
            // Both ends are required. Without either one, no request is made and null is returned.
            if (string.IsNullOrEmpty(startLocationString) || string.IsNullOrEmpty(endLocationString))
            {
                return null;

            } // if

            // Example, https://maps.googleapis.com/maps/api/directions/json?origin=Toronto&destination=Montreal&key=YOUR_API_KEY
            string routeURLString = string.Format(CMPMapConstants.KRouteURLString, startLocationString, endLocationString, _apiProviderKeyString);

            // Process the additional parameters...
            routeURLString = PrepareMapURLWithAdditionalParameters(routeURLString, additionalParametersDictionary);

            // A new connection proxy is built for each request, and the URL chain is built before
            // GetAsync is awaited.
            CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(routeURLString).Build();

            CMPHttpResponse routeInformationResponse = await httpClientProxy.GetAsync();

            // A null response returns null, the same result as a missing routes array, so callers
            // cannot tell the two apart.
            if (routeInformationResponse == null)
            {
                return null;

            } // if

            JArray routeInfomationArray = ProcessRouteInfomationResponse(routeInformationResponse.ResponseString);
            return routeInfomationArray;

        } // FindRoutesInformation

        /// <summary>
        /// Draws route poly lines given start and end location
        /// </summary>
        public async Task DrawRoutePolylinesAsync(string startLocationString, string endLocationString,
            Dictionary<string, string> additionalParametersDictionary, DrawPolylinesCallback polylineCallback)
        {
            if (string.IsNullOrEmpty(startLocationString) || string.IsNullOrEmpty(endLocationString))
            {
                return;

            } // if

            // Without a callback nothing is fetched or drawn.
            if (polylineCallback == null)
            {
                return;

            } // if

            // Prepare URL
            startLocationString = PrepareMapURL(startLocationString);
            // Spaces become +, and newlines and ampersands are dropped, so "New York" is sent as
            // "New+York".
            endLocationString = PrepareMapURL(endLocationString);

            JArray routeInformationArray = await FindRoutesInformationAsync(startLocationString, endLocationString, additionalParametersDictionary);

            // No routes array means no callback call and nothing drawn.
            if (routeInformationArray == null)
            {
                return;

            } // if

            // A route without overview_polyline yields a null entry.
            List<string> routesList = routeInformationArray.Select(routeInfoToken =>
            {
                if (routeInfoToken == null)
                {
                    return null;

                } // if

                // Routes keep the reply's order. A null token, or one without overview_polyline,
                // leaves a null entry in that position.
                var overviewPolyline = routeInfoToken[CMPMapConstants.KOverviewPolylineString];

                if (overviewPolyline == null)
                {
                    return null;
                
                } // if

                // SelectToken reads the encoded "points" string of the route's overview polyline.
                string routeString = (string)overviewPolyline.SelectToken(CMPMapConstants.KPointsString);
                return routeString;

            }).ToList();

            // Compute the polyline line options...
            _polylinesList = routesList
            .Select(routePath =>
            {
                // Each encoded string becomes a list of points at 1e-5 degree precision.
                List<LatLng> polyLatLongList = DecodePolyline(routePath);

                var polyOptions = new PolylineOptions();

                // AddAll takes a Java collection, so the .NET list is wrapped in a
                // java.util.ArrayList.
                polyOptions.AddAll(new ArrayList(polyLatLongList));
                return polyOptions;

            }).ToList();

            // The callback gets the options before anything is drawn, and it is called even when
            // the list is empty.
            polylineCallback(_polylinesList);

            if (_polylinesList == null || _polylinesList.Count == 0)
            {
                return;

            } // if

            // Draw all the polylines...
            foreach (PolylineOptions polyOptions in _polylinesList)
            {
                // AddPolyline returns the drawn Polyline, which is not kept. The options stay in
                // _polylinesList until the next call replaces them.
                _googleMapView.AddPolyline(polyOptions);

            } // foreach

        } // DrawRoutePolylines

    } // CMPDirectionManager

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
