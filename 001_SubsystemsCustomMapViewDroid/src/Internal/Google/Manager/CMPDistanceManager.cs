/*
 * Asks the Google Distance Matrix web service for distances between several origins and several
 * destinations, and returns the rows array from its reply. FindDistancesAsync joins each location
 * list into one pipe-separated string with GetAggregratedLocations, cleans it, and fills the
 * distance URL template with both strings and the key. It then appends extra query parameters,
 * performs a GET and passes the body to ProcessDistanceInfomationResponse. An empty list, an empty
 * entry, a missing response or a missing rows array all end the call with null.
 */
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
    /// <summary>
    /// Manage distances betweem origin and destination
    /// </summary>
    public class CMPDistanceManager : CMPGoogleMapManager
    {
        /// <summary>
        /// Processed distance information
        /// </summary>
        private JArray ProcessDistanceInfomationResponse(string distancesInformationString)
        {
            // An empty body gives null before parsing.
            if (string.IsNullOrEmpty(distancesInformationString))
            {
                return null;

            } // if

            // JObject.Parse throws on text that is not a JSON object, so such a body surfaces as
            // an exception, not as null.
            JObject jsonObject = JObject.Parse(distancesInformationString);

            if (jsonObject == null)
            {
                return null;
            }
            
            // Rows follow the order of the origins in the request. The as cast gives null when
            // rows is missing or is not an array.
            JArray distancesArray = jsonObject[CMPMapConstants.KRowsString] as JArray;
            return distancesArray;

        } // ProcessDistanceInfomationResponse

        /// <summary>
        /// Merge into string | string
        /// </summary>
        private string GetAggregratedLocations(List<string> locationsList)
        {
            // Null or empty lists give null, and FindDistancesAsync also guards against this
            // first.
            if (locationsList == null || locationsList.Count == 0)
            {
                return null;

            } // if
            
            // Aggregate folds left, so earlier entries run through PrepareMapURL again; that
            // repeat changes nothing because the result has no spaces or ampersands left.
            // One element is returned as is, without preparation.
            string locationsString = locationsList.Aggregate((str1, str2) =>
            {
                // Once any fold step returns null, every later step sees a null str1 and returns
                // null as well. One empty entry anywhere therefore nulls the whole result.
                if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                {
                    return null;

                } // if

                string preparedString1 = PrepareMapURL(str1);
                string preparedString2 = PrepareMapURL(str2);

                // For example, ["Washington DC", "New York"] folds into "Washington+DC|New+York".
                string finalString = preparedString1 + @"|" + preparedString2;
                return finalString;

            });

            return locationsString;

        } // GetAggregratedLocations

        /// <summary>
        /// Constructor
        /// </summary>
        public CMPDistanceManager(GoogleMap googleMapView, Activity hostActivity, string apiProviderKeyString)
            : base(googleMapView, hostActivity, apiProviderKeyString)
        { 
        
        } // CMPDistanceManager

        /// <summary>
        /// Find distances between many points with additional parameters
        /// </summary>
        public async Task<JArray> FindDistancesAsync(List<string> startLocationsList, List<string> endLocationsList,
            Dictionary<string, string> additionalParametersDictionary)
        {
            // Both lists must hold at least one entry. Otherwise no request is made.
            if (startLocationsList == null || startLocationsList.Count == 0)
            {
                return null;

            } // if

            if (endLocationsList == null || endLocationsList.Count == 0)
            {
                return null;

            } // if

            // A null result here means an empty entry somewhere in the list.
            string startLocationsString = GetAggregratedLocations(startLocationsList);

            if (string.IsNullOrEmpty(startLocationsString))
            {
                return null;

            } // if

            // Prepare URL
            startLocationsString = PrepareMapURL(startLocationsString);

            string endLocationsString = GetAggregratedLocations(endLocationsList);

            if (string.IsNullOrEmpty(endLocationsString))
            {
                return null;

            } // if

            // Prepare URL
            endLocationsString = PrepareMapURL(endLocationsString);

            // Example, https://maps.googleapis.com/maps/api/distancematrix/json?origins=Washington,+DC|New+York+City,+NY&destinations=San+Francisco,+CA|Toronto,+ON&key=YOUR_API_KEY
            string distanceURLString = string.Format(CMPMapConstants.KDistanceURLString, startLocationsString, endLocationsString, _apiProviderKeyString);

            // Process the additional parameters...
            distanceURLString = PrepareMapURLWithAdditionalParameters(distanceURLString, additionalParametersDictionary);

            // One proxy per request. The URL is built before the GET is awaited.
            CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(distanceURLString).Build();

            CMPHttpResponse distancesResponse = await httpClientProxy.GetAsync();

            // A null response returns null, just as an unusable body does.
            if (distancesResponse == null)
            {
                return null;

            } // if

            JArray distancesArray = ProcessDistanceInfomationResponse(distancesResponse.ResponseString);
            return distancesArray;

        } // FindDistances

    } // CMPDistanceManager

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
