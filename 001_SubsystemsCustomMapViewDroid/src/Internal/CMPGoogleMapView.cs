/*
 * Shows a Google map in a support fragment added to a given container, and passes marker, route,
 * distance and place calls on to four manager objects. The constructor commits the fragment
 * transaction and requests the map asynchronously. OnMapReady then stores the map, builds every
 * manager with that map, the host activity and the key, and runs the ready callback. Every
 * forwarding method and the MarkerClickCallback setter rely on state created in OnMapReady, so
 * callers must wait for the ready callback before using them. All managers share the same map
 * instance and key, while each keeps its own state.
 */
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using AndroidX.Fragment.App;
using Java.Lang;
using Java.Util;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.CustomMapViewDroid.Internal.Google.Manager;
using Subsystems.HttpConnection.External;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal
{
    /// <summary>
    /// Google map helper class / wrapper class
    /// </summary>
    public class CMPGoogleMapView : Java.Lang.Object, IOnMapReadyCallback
    {
        // Members
        private string _apiProviderKeyString;
        /// <summary>
        /// Set only when both the key and the options pass the constructor checks, and added to the
        /// host's container in that same step.
        /// </summary>
        private SupportMapFragment _mapFragment;
        /// <summary>
        /// Held until OnMapReady runs. It may be null, and in that case no notification is sent.
        /// </summary>
        private MapReadyCallback _mapReadyCallback;
        /// <summary>
        /// The four manager fields stay null until OnMapReady creates them. Each forwarding method
        /// below dereferences one of them.
        /// </summary>
        private CMPMarkerManager _markerManager;
        private CMPDirectionManager _directionManager;
        private CMPDistanceManager _distanceManager;
        private CMPPlaceManager _placeManager;
        /// <summary>
        /// Given to each manager in OnMapReady.
        /// </summary>
        private Activity _hostActivity;
        /// <summary>
        /// Filled by OnMapReady. Before that, both Map and the MarkerClickCallback setter see null.
        /// </summary>
        private GoogleMap _googleMap;

        /// <summary>
        /// Return the underlying map 
        /// </summary>
        public GoogleMap Map
        {
            // Null until the asynchronous map request has completed.
            get
            {
                return _googleMap;
            } // get

        } // Map

        /// <summary>
        /// Repeatative callback
        /// </summary>
        public MarkerClickCallback MarkerClickCallback
        {
            // Assignment adds a new handler each time and never removes earlier ones. Setting it
            // twice therefore fires both callbacks for every click.
            set
            {
                // The setter needs the map from OnMapReady to exist already.
                _googleMap.MarkerClick += (sender, e) =>
                {
                    // Only the clicked Marker from the event arguments reaches the callback.
                    value(e.Marker);
                };

            } // set

        } // MarkerClickCallback

        /// <summary>
        /// Constructor
        /// </summary>
        public CMPGoogleMapView(string apiProviderKeyString, AndroidX.Fragment.App.FragmentActivity hostActivity,
            int containerViewId, GoogleMapOptions mapOptions, MapReadyCallback mapReadyCallback)
        {

            // An empty key leaves the instance without a fragment or map, and no ready callback
            // will ever arrive.
            if (string.IsNullOrEmpty(apiProviderKeyString))
            {
                return;

            } // if

            // The fragment is created from these options, so null options also stop setup with no
            // notification.
            if (mapOptions == null)
            {
                return;

            } // if

            // The field starts out null on a new instance, so this branch runs on every successful
            // construction.
            if (_mapFragment == null)
            {
                _hostActivity = hostActivity;
                _mapReadyCallback = mapReadyCallback;

                // The fragment goes into containerViewId through the host's support fragment
                // manager.
                AndroidX.Fragment.App.FragmentTransaction fragmentTransaction = hostActivity.SupportFragmentManager.BeginTransaction();

                _mapFragment = SupportMapFragment.NewInstance(mapOptions);
                fragmentTransaction.Add(containerViewId, _mapFragment);

                // Commit schedules the transaction; it does not run it at once. The map request
                // below arrives later through OnMapReady.
                fragmentTransaction.Commit();

            } // if

            // Stored before the map request, because OnMapReady passes the key to every manager.
            _apiProviderKeyString = apiProviderKeyString;

            // Async execution...
            _mapFragment.GetMapAsync(this);

        } // CMPGoogleMapView

        /// <summary>
        /// Calback when map is initialized / rendered
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            // Stored first, because the manager constructors below read it through the Map
            // property.
            _googleMap = googleMap;

            _markerManager = new CMPMarkerManager(Map, _hostActivity, _apiProviderKeyString);
            _directionManager = new CMPDirectionManager(Map, _hostActivity, _apiProviderKeyString);
            _distanceManager = new CMPDistanceManager(Map, _hostActivity, _apiProviderKeyString);
            _placeManager = new CMPPlaceManager(Map, _hostActivity, _apiProviderKeyString);

            // The ready callback runs only after all four managers exist, so any call made from it
            // can use them.
            if (_mapReadyCallback != null)
            {
                _mapReadyCallback();

            } // if

        } // OnMapReady

        /// <summary>
        /// Adds markers given their raw locations
        /// </summary>
        public List<Marker> AddMarkers(List<MarkerOptions> markerOptionsList)
        {
            // Returns every marker the manager holds, including markers from earlier calls.
            List<Marker> markersList = _markerManager.AddMarkers(markerOptionsList);
            return markersList;

        } // AddMarkers

        /// <summary>
        /// Add markers given places name
        /// </summary>
        public async Task<List<Marker>> AddMarkersForPlacesAsync(List<string> placesList)
        {
            // Resolves once the geocoding requests finish. Markers are added on the
            // synchronization context captured when the call starts.
            List<Marker> markersList = await _markerManager.AddMarkersForPlacesAsync(placesList);
            return markersList;

        } // AddMarkersForPlaces

        /// <summary>
        /// Reset marker bounds
        /// </summary>
        public void ResetBounds()
        {
            // Discards the positions gathered by earlier FitMarkers calls.
            _markerManager.ResetBounds();

        } // ResetBounds

        /// <summary>
        /// Fit markers inside view
        /// </summary>
        public void FitMarkers(List<Marker> markersList, int padding)
        {
            // Adds these markers to the shared bounds and moves the camera so all included
            // positions fit.
            _markerManager.FitMarkers(markersList, padding);

        } // FitMarkers

        /// <summary>
        /// Draw route polylines with given start and end location using additional parameters
        /// </summary>
        public async Task DrawRoutePolylinesAsync(string startLocationString, string endLocationString, 
            Dictionary<string, string> additionalParametersDictionary, DrawPolylinesCallback polylineCallback)
        {
            // The lambda forwards the options list and allows a null callback. Because the manager
            // always receives a non-null delegate, its own null check never stops it here.
            await _directionManager.DrawRoutePolylinesAsync(startLocationString, endLocationString, 
                additionalParametersDictionary, (routesList) => 
            {
                polylineCallback?.Invoke(routesList);

            });

        } // DrawRoutePolylines

        /// <summary>
        /// Finds multiple distances with additional parameters
        /// </summary>
        public async Task<JArray> FindDistancesAsync(List<string> startLocationsList, List<string> endLocationsList, 
            Dictionary<string, string> additionalParametersDictionary)
        {
            // The returned rows come from the Distance Matrix reply, or null when the input or the
            // response is unusable.
            JArray distancesArray = await _distanceManager.FindDistancesAsync(startLocationsList, endLocationsList, additionalParametersDictionary);
            return distancesArray;

        } // FindDistances

        /// <summary>
        /// Finds routes information with additional parameters
        /// </summary>
        public async Task<JArray> FindRoutesInformationAsync(string startLocationString, string endLocationString, 
            Dictionary<string, string> additionalParametersDictionary)
        {
            // Location strings are used as given here. Only the drawing path cleans them first.
            JArray routesArray = await _directionManager.FindRoutesInformationAsync(startLocationString, endLocationString, additionalParametersDictionary);
            return routesArray;

        } // FindRoutesInformation

        /// <summary>
        /// Get place details wzith additional parameters 
        /// </summary>
        public async Task<Dictionary<string, object>> GetPlaceDetailsAsync(string placeIDString, Dictionary<string, string> additionalParametersDictionary)
        {
            // Returns the reply's "result" object as a dictionary, or null.
            Dictionary<string, object> placeDetailsDictionary = await _placeManager.GetPlaceDetailsAsync(placeIDString, additionalParametersDictionary);
            return placeDetailsDictionary;

        } // GetPlaceDetails

        /// <summary>
        /// Download the place photo bytes 
        /// </summary>
        public async Task GetPlacePhotoAsync(string placeIdString, PlacePhotoCallback photoCallback)
        {
            // The callback may fire once per photo of the place, with null bytes when a download
            // fails.
            await _placeManager.DownloadPlacePhotoAsync(placeIdString, (imageBytes) =>
            {
                photoCallback?.Invoke(imageBytes);

            });

        } // GetPlacePhoto

        /// <summary>
        /// Perform place search with additional parameters with a enclosing radius
        /// </summary>
        public async Task SearchForNearByPlaces(string placeString, string typeString, 
            LatLng location, double radius, 
            Dictionary<string, string> additionalParametersDictionary, PlaceSearchCallback searchCallback)
        {
            // The callback is invoked once for each result page returned, as long as next-page
            // tokens keep coming.
            await _placeManager.SearchForNearByPlaces(placeString, typeString, location, radius,
                additionalParametersDictionary, (searchResults) => 
                {
                    searchCallback?.Invoke(searchResults);

                });


        } // SearchForNearByPlaces

    } // CMPGoogleMapView

} // Subsystems.CustomMapViewDroid.Internal
