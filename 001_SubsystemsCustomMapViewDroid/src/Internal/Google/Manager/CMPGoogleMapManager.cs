/*
 * Base class for the map managers. It holds the map, host activity and key given to the
 * constructor, and gives subclasses two string helpers for building web service URLs.
 * PrepareMapURL cleans a single value for use inside a URL, and
 * PrepareMapURLWithAdditionalParameters appends caller-supplied query pairs to a URL that is
 * already formatted.
 */
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Java.Lang;
using Java.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
    /// <summary>
    /// Helper manager class.
    /// </summary>
    public class CMPGoogleMapManager
    {
        // Members
        protected Activity _hostActivity;
        /// <summary>
        /// Filled into the key slot of every URL template the subclasses use.
        /// </summary>
        protected string _apiProviderKeyString;
        /// <summary>
        /// Subclasses draw markers and polylines and move the camera on this map.
        /// </summary>
        protected GoogleMap _googleMapView;

        /// <summary>
        /// Prepare map given URL
        /// </summary>
        protected string PrepareMapURL(string originalURLString)
        {
            // Null or empty input gives null, which callers check before building requests.
            if (string.IsNullOrEmpty(originalURLString))
            {
                return null;

            } // if

            // Format the string
            // Replace space with +, remove \n, remove &; commas stay, as in "lat,lng"
            string finalString = originalURLString.Replace("\n", string.Empty).Replace(@"&", string.Empty).Replace(@" ", @"+");
            return finalString;

        } // PrepareMapURL

        /// <summary>
        /// Prepare the map url with additional query parameters
        /// </summary>
        protected string PrepareMapURLWithAdditionalParameters(string originalURLString, Dictionary<string, string> additionalParametersDictionary)
        {
            if (string.IsNullOrEmpty(originalURLString))
            {
                return null;

            } // if

            // With no extra parameters the URL is returned unchanged.
            if (additionalParametersDictionary == null || additionalParametersDictionary.Count == 0)
            {
                return originalURLString;

            } // if

            string urlString = originalURLString;

            foreach (string key in additionalParametersDictionary.Keys)
            {
                string value = additionalParametersDictionary[key];

                // Pairs with a null value are skipped entirely.
                if (value == null)
                {
                    continue;

                } // if

                string finalString = key + "=" + value + "&";
                // With {mode: walking} the loop appends "&mode=walking&", and the trailing
                // ampersand is trimmed below, giving "...&key=K&mode=walking".
                urlString += ("&" + finalString);
            }

            if (urlString.EndsWith("&"))
            {
                urlString = urlString.Remove(urlString.Length - 1);

            } // if

            return urlString;

        } // PrepareMapURLWithAdditionalParameters

        /// <summary>
        /// Constructor
        /// </summary>
        public CMPGoogleMapManager(GoogleMap googleMapView, Activity hostActivity, string apiProviderKeyString)
        {
            // The map stays null if the manager is built before the map is ready.
            _googleMapView = googleMapView;
            _hostActivity = hostActivity;
            _apiProviderKeyString = apiProviderKeyString;
        
        } // CMPGoogleMapManager

    } // CMPGoogleMapManager

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
