using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.Internal;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.External
{
    //CallBack methods to proxy some particular interface methods from map object views
    //But could be declared only as a delegates and methods implemented directly from context via subscribing and passing as parameters of types, which currently they are
    public delegate void MarkerClickCallback(Marker selectedMarker); //Delegate type for marker click method cross-communication between context and internal class
    /// <summary>
    /// Called once the internal map view reports that the map is ready.
    /// </summary>
    public delegate void MapReadyCallback(); //Delegate type for map view initialization finished and ready cross-communications between context and the map view internal class
    public delegate void DrawPolylinesCallback(List<PolylineOptions> routesList); //Delegate type for draw polylines method finished callback cross-communications between context and internal class
    /// <summary>
    /// One call per results page, so a multi-page nearby search calls it several times.
    /// </summary>
    public delegate void PlaceSearchCallback(List<Dictionary<string, object>> searchResults); //Delegate type for place finding and recommendations method finished callback cross-communications between context and internal class
    /// <summary>
    /// One call per photo of the place.
    /// </summary>
    public delegate void PlacePhotoCallback(byte[] imageBytes); //Delegate type for upon place photo downloaded available cross-communications between context and internal class

    //Class introducing a proxy for google map view
    public class CMPMapViewProxy
	{
		#region Private Properties
		/// <summary>
		/// Every public member forwards to this internal view, so the proxy adds no state of its
		/// own.
		/// </summary>
		private CMPGoogleMapView _googleMapView;
		#endregion


		#region Public Properties
		/// <summary>
		/// Exposes the underlying map for direct use by the host.
		/// </summary>
		public GoogleMap GoogleMapView => _googleMapView.Map;
		/// <summary>
		/// Write-only. The given delegate is captured in a wrapper, so setting null installs a
		/// handler that does nothing instead of clearing it.
		/// </summary>
		public MarkerClickCallback MarkerClickCallback
		{
			set
			{
				_googleMapView.MarkerClickCallback = (selectedMarker) =>
				{
					//Check if is subscribed to the callback and fire it if it is
					value?.Invoke(selectedMarker);
				};
			}
		}
		#endregion


		#region Lifecycle
		/// <summary>
		/// The map view is created here with the container id inside the host activity. The ready
		/// callback fires later, once the map is ready.
		/// </summary>
		public CMPMapViewProxy(string apiProviderKeyString, AndroidX.Fragment.App.FragmentActivity hostActivity, int containerViewId, GoogleMapOptions mapOptions, MapReadyCallback mapCallback)
		{
			//Set internal map view as a variable within the proxy to host and work it from within
			_googleMapView = new CMPGoogleMapView(apiProviderKeyString, hostActivity, containerViewId, mapOptions, mapCallback);
		}
		#endregion


		#region Public Methods
		public void AddMarkers(List<MarkerOptions> markersList)
		{
			_googleMapView.AddMarkers(markersList);
		}


		/// <summary>
		/// Returns the markers created for the given places so they can be passed on, for example
		/// to FitMarkers.
		/// </summary>
		public async Task<List<Marker>> AddMarkersForPlacesAsync(List<string> placesList)
		{
			List<Marker> markersList = await _googleMapView.AddMarkersForPlacesAsync(placesList);
			return markersList;
		}


		/// <summary>
		/// Padding is passed through unchanged to the internal view.
		/// </summary>
		public void FitMarkers(List<Marker> markersList, int padding)
		{
			_googleMapView.FitMarkers(markersList, padding);
		}


		public async Task DrawRoutePolylinesAsync(string startLocationString, string endLocationString, Dictionary<string, string> additionalParametersDictionary, DrawPolylinesCallback polylineCallback)
		{
			// Wrapped so callers may pass a null callback without the internal view invoking null.
			await _googleMapView.DrawRoutePolylinesAsync(startLocationString, endLocationString, additionalParametersDictionary, (routesList) =>
			{
				//Check if is subscribed to the callback and fire it if it is
				polylineCallback?.Invoke(routesList);
			});
		}


		public async Task<JArray> FindDistancesAsync(List<string> startLocationsList, List<string> endLocationsList, Dictionary<string, string> additionalParametersDictionary)
		{
			JArray distancesArray = await _googleMapView.FindDistancesAsync(startLocationsList, endLocationsList, additionalParametersDictionary);
			return distancesArray;
		}


		public async Task<JArray> FindRoutesInformationAsync(string startLocationString, string endLocationString, Dictionary<string, string> additionalParametersDictionary)
		{
			JArray routesArray = await _googleMapView.FindRoutesInformationAsync(startLocationString, endLocationString, additionalParametersDictionary);
			return routesArray;
		}


		public async Task<Dictionary<string, object>> GetPlaceDetailsAsync(string placeIDString, Dictionary<string, string> additionalParametersDictionary)
		{
			Dictionary<string, object> placeDetailsDictionary = await _googleMapView.GetPlaceDetailsAsync(placeIDString, additionalParametersDictionary);
			return placeDetailsDictionary;
		}


		public async Task GetPlacePhotoAsync(string placeIdString, PlacePhotoCallback photoCallback)
		{
			// A null callback is allowed. Downloaded photos are then dropped.
			await _googleMapView.GetPlacePhotoAsync(placeIdString, (imageBytes) =>
			{
				photoCallback?.Invoke(imageBytes);
			});
		}


		public async Task SearchForNearByPlaces(string placeString, string typeString, LatLng location, double radius, Dictionary<string, string> additionalParametersDictionary, PlaceSearchCallback searchCallback)
		{
			// Every results page reaches the caller through this wrapper. A null callback is fine
			// here, though the manager stops when its own callback is null.
			await _googleMapView.SearchForNearByPlaces(placeString, typeString, location, radius, additionalParametersDictionary, (searchResults) =>
			{
				//Check if is subscribed to the callback and fire it if it is
				searchCallback?.Invoke(searchResults);
			});
		}
		#endregion
	}
}
