using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
    /// <summary>
    /// Photo data model containing the width, height and photo reference
    /// </summary>
    internal class PhotoModel
    {
        /// <summary>
        /// Photo width
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Photo height
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Photo reference
        /// </summary>
        [JsonProperty(CMPMapConstants.KPhotoReferenceString)]
        public string PhotoReference { get; set; }

    } // PhotoModel

    /// <summary>
    /// Place manager for places to get place information such as the photo, place details
    /// </summary>
    public class CMPPlaceManager : CMPGoogleMapManager
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        public CMPPlaceManager(GoogleMap googleMapView, Android.App.Activity hostActivity, string apiProviderKeyString)
            :  base(googleMapView, hostActivity, apiProviderKeyString)
        { 
        
        } // CMPPlaceManager

        /// <summary>
        /// Get the place details 
        /// </summary>
        public async Task<Dictionary<string, object>> GetPlaceDetailsAsync(string placeIDString, Dictionary<string, string> additionalParametersDictionary)
        {
            // The place ID goes into the URL unprepared and unencoded.
            if (string.IsNullOrWhiteSpace(placeIDString))
            {
                return null;

            } // if

            // Example, https://maps.googleapis.com/maps/api/place/details/json?placeid=ChIJBQXv4uUayUwRzuICuHa7lw4&key=YOUR_API_KEY
            string placeURLString = string.Format(CMPMapConstants.KPlaceDetailsURLString, placeIDString, _apiProviderKeyString);
            placeURLString = PrepareMapURLWithAdditionalParameters(placeURLString, additionalParametersDictionary);

            CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(placeURLString).Build();

            CMPHttpResponse placeDetailsResponse = await httpClientProxy.GetAsync();

            if (placeDetailsResponse == null)
            {
                return null;

            } // if

            // Perform the actual string conversion...
            Dictionary<string, object> placeDetailsDictionary = 
            JObject.Parse(placeDetailsResponse.ResponseString)
            .ToObject<Dictionary<string, object>>();

            return placeDetailsDictionary;

        } // GetPlaceDetails

        /// <summary>
        /// Download the place photo
        /// </summary>
        public async Task DownloadPlacePhotoAsync(string placeIDString, PlacePhotoCallback photoCallback)
        {
            if (string.IsNullOrEmpty(placeIDString))
            {
                return;

            } // if

            // Example, https://maps.googleapis.com/maps/api/place/details/json?placeid=ChIJBQXv4uUayUwRzuICuHa7lw4&key=YOUR_API_KEY
            string placeDetailsURLString = string.Format(CMPMapConstants.KPlaceDetailsURLString, placeIDString, _apiProviderKeyString);

            CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(placeDetailsURLString).Build();

            CMPHttpResponse placeDetailsResponse = await httpClientProxy.GetAsync();

            if (placeDetailsResponse == null)
            {
                return;

            } // if

            JObject placeDetailsObject = JObject.Parse(placeDetailsResponse.ResponseString);

            if (placeDetailsObject == null)
            {
                return;

            } // if

            var resultObject = placeDetailsObject[CMPMapConstants.KPlaceResultString];

            if (resultObject == null)
            {
                return;

            } // if

            JArray photosArray = resultObject[CMPMapConstants.KPlacePhotosString] as JArray;

            if (photosArray == null || photosArray.Count == 0)
            {
                return;

            } // if

            // Only the first photo is used, at its full reported size.
            PhotoModel[] photoModels = photosArray.ToObject<PhotoModel[]>();

            if (photoModels == null || photoModels.Length == 0)
            {
                return;

            } // if

            double width = photoModels[0].Width;
            double height = photoModels[0].Height;
            string photoRefString = photoModels[0].PhotoReference;

            // Example, https://maps.googleapis.com/maps/api/place/photo?maxwidth=400&photoreference=PHOTO_REFERENCE&key=YOUR_API_KEY
            string photoURLString = string.Format(CMPMapConstants.KPlacePhotosURLString, width, height, photoRefString, _apiProviderKeyString);

            httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(photoURLString).Build();

            // The photo endpoint answers with image bytes, so the bytes-based call is used instead
            // of the string one.
            CMPHttpResponse photoResponse = await httpClientProxy.GetPhotoAsync();

            if (photoResponse == null)
            {
                return;

            } // if

            // Invoke the callback...
            if (photoCallback != null)
            {
                photoCallback (photoResponse.ResponseBytes);
             
            } // if

        } // DownloadPlacePhoto

        /// <summary>
        /// Perform place search
        /// </summary>
        public async Task SearchForNearByPlaces(string placeString, string typeString,
            LatLng location, double radius, Dictionary<string, string> additionalParametersDictionary,
            PlaceSearchCallback searchCallback)
        {
            if (string.IsNullOrEmpty(placeString))
            {
                return;

            } // if

            // Encode the place string...
            placeString = PrepareMapURL(placeString);

            // Example, https://maps.googleapis.com/maps/api/place/nearbysearch/json?location=48.871050,2.305761&radius=500&type=department_store&keyword=printing&key=YOUR_API_KEY
            string geoLocationString = string.Format(CultureInfo.InvariantCulture, @"{0},{1}", location.Latitude, location.Longitude);
            string finalURLString = string.Format(CultureInfo.InvariantCulture, CMPMapConstants.KNearBySearchString, geoLocationString, radius, typeString, placeString, _apiProviderKeyString);
            finalURLString = PrepareMapURLWithAdditionalParameters(finalURLString, additionalParametersDictionary);

            CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
            httpClientProxy.URL(finalURLString).Build();

            // Have a look...
            CMPHttpResponse searchResponse = await httpClientProxy.GetAsync();

            if (searchResponse == null)
            {
                return;

            } // if

            JObject searchObject = JObject.Parse(searchResponse.ResponseString);

            if (searchObject == null)
            {
                return;

            } // if

            JArray resultsArray = searchObject[CMPMapConstants.KResultsString] as JArray;

            // No results means the callback is never called, the same as on failure.
            if (resultsArray == null || resultsArray.Count == 0)
            {
                return;

            } // if

            // Only the current page is returned; next_page_token is not followed.
            List<Dictionary<string, object>> placeResults = 
            resultsArray.Select(resultObject =>
            {
                Dictionary<string, object> searchResult =
                JObject.Parse(resultObject.ToString())
                .ToObject<Dictionary<string, object>>();

                return searchResult;

            }).ToList();

            // Callback the results...
            if (searchCallback != null)
            {
                searchCallback(placeResults);

            } // if

        } // SearchForNearByPlaces

    } // CMPPlaceManager

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
