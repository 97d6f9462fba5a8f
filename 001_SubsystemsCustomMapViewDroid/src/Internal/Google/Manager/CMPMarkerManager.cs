/*
 * Keeps the markers this class adds to the map, and turns place names into markers through the
 * Google Geocoding web service. AddMarkers adds options to the map and records each marker in
 * _markersList, which the lookup and delete methods index into. AddMarkersForPlacesAsync sends one
 * geocoding request per place on background tasks and posts the handling of each reply back to the
 * captured synchronization context, where ProcessPlaceResponse builds options and AddMarkers draws
 * them. FitMarkers grows a shared bounds builder and moves the camera to it, and ResetBounds
 * starts a fresh builder.
 */
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
    /// <summary>
    /// Manage heavy duty work with markers when added to map.
    /// </summary>
    public class CMPMarkerManager : CMPGoogleMapManager
    {
        // Members
        private List<Marker> _markersList;
        /// <summary>
        /// Gathers every position passed to FitMarkers since the last ResetBounds, so a later fit
        /// also covers markers fitted earlier.
        /// </summary>
        private LatLngBounds.Builder _boundsBuilder;

        /// <summary>
        /// Priocess the place response
        /// </summary>
        private List<MarkerOptions> ProcessPlaceResponse(string placeResponseString, string placeString)
        {
            // An empty body or an empty place name gives null, and AddMarkers then does nothing.
            if (string.IsNullOrEmpty(placeResponseString))
            {
                return null;

            } // if

            if (string.IsNullOrEmpty(placeString))
            {
                return null;

            } // if
            
            // JObject.Parse throws on text that is not a JSON object.
            JObject jsonObject = JObject.Parse(placeResponseString);

            if (jsonObject == null || jsonObject.Count == 0)
            {
                return null;

            } // if

            // A geocoding reply may hold several matches, and each becomes its own marker option.
            JArray resultsArray = jsonObject[CMPMapConstants.KResultsString] as JArray;

            if (resultsArray == null || resultsArray.Count == 0)
            {
                return null;

            } // if

            List<MarkerOptions> resultsList = resultsArray.Select(result =>
            {
                // geometry.location is a dotted path, so SelectToken reaches the nested object. A
                // result without it leaves null in the list, which AddMarkers skips.
                var resultGeocode = result.SelectToken(CMPMapConstants.KGeometryLocationString);

                if (resultGeocode == null)
                {
                    return null;

                } // if

                double latitude = (double)resultGeocode[CMPMapConstants.KLatitudeString];
                double longitude = (double)resultGeocode[CMPMapConstants.KLongitudeString];

                MarkerOptions markerOption = new MarkerOptions();

                markerOption.SetPosition(new LatLng(latitude, longitude));
                // Every marker for this place uses the caller's original text as its title, not
                // the cleaned text.
                markerOption.SetTitle(placeString);

                return markerOption;

            }).ToList();

            return resultsList;

        } // ProcessPlaceResponse

        /// <summary>
        /// Constructor
        /// </summary>
        public CMPMarkerManager(GoogleMap googleMapView, Activity hostActivity, string apiProviderKeyString)
            : base(googleMapView, hostActivity, apiProviderKeyString)
        {
            _markersList = new List<Marker>();
            // ResetBounds also creates the first builder, so FitMarkers can include points right
            // after construction.
            ResetBounds();
        
        } // CMPMarkerManager

        /// <summary>
        /// Return all markers
        /// </summary>
        public List<Marker> GetAllMarkers()
        {
            // Returns a copy, so changes callers make to the result leave the stored list
            // untouched.
            List<Marker> markersList = new List<Marker>(_markersList);
            return markersList; 
        
        } // GetAllMarkers

        /// <summary>
        /// Get marker with index
        /// </summary>
        public Marker GetMarkerWithIndex(int markerIndex)
        {
            if (_markersList.Count == 0)
            {
                return null;

            } // if

            Marker marker = _markersList[markerIndex];
            return marker; 

        } // GetMarkerWithIndex

        /// <summary>
        /// Get index of marker
        /// </summary>
        public int GetMarkerIndex (Marker getMarker)
        {
            if (_markersList.Count == 0)
            {
                return -1;

            } // if

            // FindIndex returns -1 when no stored marker compares equal with ==.
            int markerIndex = _markersList.FindIndex((marker) =>
            {
                return marker == getMarker;

            }); // _markerList

            return markerIndex;

        } // GetMarkerIndex

        /// <summary>
        /// Add markers
        /// </summary>
        public List<Marker> AddMarkers(List<MarkerOptions> markerOptionsList)
        {
            // A null or empty list returns null, not the stored markers.
            if (markerOptionsList == null || markerOptionsList.Count == 0)
            {
                return null;

            } // if

            foreach (MarkerOptions markerOptions in markerOptionsList)
            {
                // Null options are skipped and produce no marker.
                if (markerOptions == null)
                {
                    continue;

                } // if

                // Add markerOption...
                Marker marker = _googleMapView.AddMarker(markerOptions);
                _markersList.Add(marker);

            } // foreach

            // Returns every stored marker, including markers from earlier calls, not only the new
            // ones.
            return _markersList;

        } // AddMarkers

        /// <summary>
        /// Delete marker
        /// </summary>
        public void DeleteMarker(Marker deleteMarker)
        {
            int markerIndex = GetMarkerIndex (deleteMarker);

            // Markers this manager never recorded are ignored.
            if (markerIndex < 0)
            {
                return;

            } // if

            Marker existingMarker = _markersList[markerIndex];

            if (existingMarker == null)
            {
                return; 
            
            } // if

            // Remove existing marker...
            existingMarker.Remove();
            // The marker is removed from the map first and then from its slot in the list, so both
            // stay in step.
            _markersList.RemoveAt(markerIndex);

        } // DeleteMarker

        /// <summary>
        /// Delete all markers
        /// </summary>
        public void DeleteAllMarkers()
        {
            // GoogleMap.Clear removes everything drawn on the map, including polylines added by
            // other managers, not only these markers.
            _googleMapView.Clear();
            _markersList.Clear();

        } // DeleteAllMarkers

        /// <summary>
        /// Add markers for the given places
        /// </summary>
        public async Task<List<Marker>> AddMarkersForPlacesAsync(List<string> placesList)
        {
            if (placesList == null || placesList.Count == 0)
            {
                return null;

            } // if

            List<Task> taskList = new List<Task>();
            // Captured on the calling thread so that map work from the background tasks can return
            // to it. Android map objects must be used on the UI thread.
            SynchronizationContext syncContext = SynchronizationContext.Current;

            // Run the tasks in-patch
            foreach (string placeString in placesList)
            {
                // Each place is cleaned on its own. An entry that is null or empty after cleaning
                // gets no request.
                string processedPlaceString = PrepareMapURL(placeString);

                if (string.IsNullOrEmpty(processedPlaceString))
                {
                    continue;

                } // if

                // Example, https://maps.googleapis.com/maps/api/geocode/json?address=SBA-Setif&key=YOUR_API_KEY
                string placeGeocodeURLString = string.Format(CMPMapConstants.KGeocodeURLString, processedPlaceString, _apiProviderKeyString);

                // Each place gets its own proxy, so the requests can run side by side.
                CMPHttpConnectionProxy httpClientProxy = new CMPHttpConnectionProxy(null);
                httpClientProxy.URL(placeGeocodeURLString).Build();

                // Have a look...
                Task geocodeTask = Task.Run(async () =>
                {
                    // The request runs on a thread-pool task. A null response adds no marker for
                    // this place.
                    CMPHttpResponse placesResponse = await httpClientProxy.GetAsync();

                    if (placesResponse == null)
                    {
                        return;

                    } // if

                    // Parsing and drawing go through Post on the captured context. The task
                    // completes once that work is queued, and the markers appear when the context
                    // runs it.
                    syncContext.Post((state) =>
                    {       
                        List<MarkerOptions> newMarkersList = ProcessPlaceResponse(placesResponse.ResponseString, placeString);
                        AddMarkers(newMarkersList);

                    }, null);

                });

                taskList.Add(geocodeTask);

            } // foreach

            // Wait for all the tasks to finnish...
            await Task.WhenAll(taskList.ToArray());
            // Returns the shared list as it stands after all requests finish. Posted marker work
            // that has not run yet adds to it later.
            return _markersList;

        } // AddMarkersForPlaces

        /// <summary>
        /// Reset bounds
        /// </summary>
        public void ResetBounds()
        {
             // Replacing the builder drops every position included so far.
             _boundsBuilder = new LatLngBounds.Builder();

        } // ResetBounds

        /// <summary>
        /// Fit markers arond with padding
        /// </summary>
        public void FitMarkers(List<Marker> markersList, int padding)
        {
            // A null or empty list leaves the camera where it is.
            if (markersList == null || markersList.Count == 0)
            {
                return;

            } // if

            // Include all markers in the bounds
            foreach (Marker marker in markersList)
            {
                // Null entries add nothing to the bounds.
                if (marker == null)
                {
                    continue;

                } // if

                // Positions add to any already included since the last reset, so the bounds only
                // grow.
                _boundsBuilder.Include(marker.Position);

            } // foreach

            LatLngBounds bounds = _boundsBuilder.Build();

            // Padding is in pixels around the computed bounds, and the camera jumps to them
            // without animation.
            _googleMapView.MoveCamera(CameraUpdateFactory.NewLatLngBounds(bounds, padding));

        } // FitMarkers

    } // CMPMarkerManager

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
