using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json.Linq;
using Subsystems.CustomMapViewDroid.External;
using Subsystems.HttpConnection.External;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Internal.Google.Manager
{
	public class CMPPlaceManager : CMPGoogleMapManager
	{
		#region Private Methods

		/// <summary>
		/// Returns only the "result" object of the details response as a dictionary, or null when
		/// the text is empty or has no "result" object. Nested values such as "photos" stay JSON
		/// tokens, which is why callers test for JArray.
		/// </summary>
		private Dictionary<string, object> ProcessPlaceDetailsResponse(string placeDetailsString)
		{
			//Check if string is valid
			if (string.IsNullOrEmpty(placeDetailsString))
			{
				return null;
			}

			//Parsing complete string to a JSON object
			JObject responseJson = JObject.Parse(placeDetailsString);
			if (responseJson == null)
			{
				return null;
			}

			//Parsing result from complete JSON object
			if (!(responseJson[CMPMapConstants.KPlaceResultString] is JObject resultJson))
			{
				return null;
			}

			//Parsing dictionary from JSON object
			Dictionary<string, object> detailsDictionary = resultJson.ToObject<Dictionary<string, object>>();
			return detailsDictionary;
		}

		/// <summary>
		/// A null token yields a null entry instead of being dropped, so the list keeps one entry
		/// per array element, and the download step returns null for that entry.
		/// </summary>
		private List<PhotoModel> ProcessPlaceDetailsPhotosResponse(JArray placeDetailsPhotosArray)
		{
			//Parsing photos urls from endpoint response JSON parameters
			var photosList = placeDetailsPhotosArray.Select(photoToken =>
			{
				//Check if token is valid
				if (photoToken == null)
				{
					return null;
				}

				//Model photo details from JSON properties
				PhotoModel photoModel = new PhotoModel
				{
					Width = (double)photoToken.SelectToken(CMPMapConstants.KWidthString),
					Height = (double)photoToken.SelectToken(CMPMapConstants.KHeightString),
					PhotoReference = (string)photoToken.SelectToken(CMPMapConstants.KPhotoReferenceString)
				};
				return photoModel;
			}).ToList();
			return photosList;
		}

		/// <summary>
		/// Builds the photo request from the model's size limits and reference and returns null on
		/// a null model, a null response or an empty body.
		/// </summary>
		private async Task<byte[]> DownloadPlacePhotoAsync(PhotoModel photoModel)
		{
			//Check if photo model is valid
			if (photoModel == null)
			{
				return null;
			}

			//Preparing bytes download url string from photo models properties
			string downloadURLString = string.Format(CMPMapConstants.KPlacePhotosURLString, photoModel.Width, photoModel.Height, photoModel.PhotoReference, _apiProviderKeyString);

			//Preparing endpoint fire request along with creating http connection instance
			CMPHttpConnectionProxy connectionProxy = new CMPHttpConnectionProxy();
			connectionProxy.URL(downloadURLString).Build();

			//Executing async GET method from http connection 
			CMPHttpResponse connectionResponse = await connectionProxy.GetPhotoAsync();
			if (connectionResponse == null)
			{
				return null;
			}

			//Checking if response contains any result data
			byte[] imageBytes = connectionResponse.ResponseBytes;
			if (imageBytes == null || imageBytes.Length == 0)
			{
				return null;
			}
			return imageBytes;
		}

		/// <summary>
		/// Fires the callback once per results page, in page order, then follows "next_page_token"
		/// by calling itself until no token comes back. Any null or empty step ends the chain
		/// without calling the callback again.
		/// </summary>
		private async Task PerformSearchAsync(string searchURLString, Dictionary<string, string> additionalParametersDictionary, PlaceSearchCallback searchCallback)
		{
			//Check if URL string is valid
			if (string.IsNullOrEmpty(searchURLString))
			{
				return;
			}

			//Check if result found callback parameter is valid
			if (searchCallback == null)
			{
				return;
			}

			//Create overall request url string from base and additional parameters
			string locationSearchURLString = PrepareMapURLWithAdditionalParameters(searchURLString, additionalParametersDictionary);

			//Preparing endpoint fire request along with creating http connection instance
			CMPHttpConnectionProxy connectionProxy = new CMPHttpConnectionProxy();
			connectionProxy.URL(locationSearchURLString).Build();

			//Executing async GET method from http connection 
			CMPHttpResponse connectionResponse = await connectionProxy.GetAsync();
			if (connectionResponse == null)
			{
				return;
			}

			//Checking if response contains any result data
			string responseString = connectionResponse.ResponseString;
			if (string.IsNullOrEmpty(responseString))
			{
				return;
			}

			//Parsing complete string to a JSON object
			JObject responseJson = JObject.Parse(responseString);
			if (responseJson == null)
			{
				return;
			}

			//Parsing results dictionary from JSON object
			if (!(responseJson[CMPMapConstants.KResultsString] is JArray resultsJson))
			{
				return;
			}

			//Extract page token value
			string pageTokenString = (string)responseJson[CMPMapConstants.KNextPageTokenString];

			//Selecting desired search result
			List<Dictionary<string, object>> resultsDictionary = resultsJson.ToObject<List<Dictionary<string, object>>>();

			//Call result callback method
			searchCallback(resultsDictionary);

			//Check if there is another results page token and cancel the rest of the calls if it is not
			if (string.IsNullOrEmpty(pageTokenString))
			{
				return;
			}

			// An empty dictionary passed by the caller is replaced here, but a non-empty one is
			// changed in place and keeps the "pagetoken" entry after the search.
			if (additionalParametersDictionary == null || additionalParametersDictionary.Count == 0)
			{
				additionalParametersDictionary = new Dictionary<string, string>();
			}

			//Preparing next page request
			if (additionalParametersDictionary.ContainsKey(CMPMapConstants.KPageTokenString))
			{
				additionalParametersDictionary[CMPMapConstants.KPageTokenString] = pageTokenString;
			}
			else
			{
				additionalParametersDictionary.Add(CMPMapConstants.KPageTokenString, pageTokenString);
			}

			//Starting with next page request
			await PerformSearchAsync(searchURLString, additionalParametersDictionary, searchCallback);
		}
		#endregion


		#region Lifecycle
		/// <summary>
		/// The map, host activity and key are kept by the base class. The key is read here as
		/// _apiProviderKeyString.
		/// </summary>
		public CMPPlaceManager(GoogleMap googleMapView, Activity hostActivity, string apiProviderKeyString) : base(googleMapView, hostActivity, apiProviderKeyString)
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns null for an empty id or a null response. Extra parameters are appended to the
		/// details URL.
		/// </summary>
		public async Task<Dictionary<string, object>> GetPlaceDetailsAsync(string placeIDString, Dictionary<string, string> additionalParametersDictionary)
		{
			//Check if provided place id is valid
			if (string.IsNullOrEmpty(placeIDString))
			{
				return null;
			}

			//Define place details request url string
			string placeDetailsRequestURLString = string.Format(CMPMapConstants.KPlaceDetailsURLString, placeIDString, _apiProviderKeyString);
			placeDetailsRequestURLString = PrepareMapURLWithAdditionalParameters(placeDetailsRequestURLString, additionalParametersDictionary);

			//Preparing endpoint fire request along with creating http connection instance
			CMPHttpConnectionProxy connectionProxy = new CMPHttpConnectionProxy();
			connectionProxy.URL(placeDetailsRequestURLString).Build();

			//Executing async GET method from http connection 
			CMPHttpResponse connectionResponse = await connectionProxy.GetAsync();
			if (connectionResponse == null)
			{
				return null;
			}

			//Processing response string into model object
			Dictionary<string, object> detailsDictionary = ProcessPlaceDetailsResponse(connectionResponse.ResponseString);
			return detailsDictionary;
		}

		/// <summary>
		/// Calls the callback once per photo of the place, posted to the context captured on entry.
		/// The order follows download completion, not the order of the photos array.
		/// </summary>
		public async Task DownloadPlacePhotoAsync(string placeIdString, PlacePhotoCallback photoCallback)
		{
			//Check if place id is valid
			if (string.IsNullOrEmpty(placeIdString))
			{
				return;
			}

			//Get details about it from parent method
			Dictionary<string, object> placeDetailsDictionary = await GetPlaceDetailsAsync(placeIdString, null);
			if (placeDetailsDictionary == null)
			{
				return;
			}

			//Extract the photos list from the main details dictionary
			if (!placeDetailsDictionary.TryGetValue(CMPMapConstants.KPlacePhotosString, out object photosObject) || !(photosObject is JArray jsonPhotos))
			{
				return;
			}

			//Capturing current synchronization context
			var mainContext = SynchronizationContext.Current;

			//Extracting photo models from the photos list
			var photoModelList = ProcessPlaceDetailsPhotosResponse(jsonPhotos);

			//Iterate through all photo models, downloading each on a background task
			var photoTasks = photoModelList.Select(photoModel =>
			{
				// Each photo runs on its own pool task and waits there for its download, so the
				// caller's thread is not held.
				return Task.Run(() =>
				{
					//Download photo bytes data with parent method
					var photoBytes = DownloadPlacePhotoAsync(photoModel).Result;

					//Post to captured context and fire callback with results from it
					mainContext.Post(state =>
					{
						var imageBytes = (byte[])state;
						photoCallback(imageBytes);
					}, photoBytes);
				});
			}).ToArray();
			// The returned task completes once all downloads are done. Posted callbacks may still
			// be waiting on the captured context at that point.
			await Task.WhenAll(photoTasks);
		}

		/// <summary>
		/// A type and a callback are required. A missing keyword becomes an empty one instead of
		/// ending the search.
		/// </summary>
		public async Task SearchForNearByPlaces(string placeString, string typeString, LatLng location, double radius, Dictionary<string, string> additionalParametersDictionary, PlaceSearchCallback searchCallback)
		{
			//Check is type string valid
			if (string.IsNullOrEmpty(typeString))
			{
				return;
			}

			//Check is result found callback parameter valid
			if (searchCallback == null)
			{
				return;
			}

			//Check is place string valid
			if (string.IsNullOrEmpty(placeString))
			{
				// Uri.EscapeDataString throws on null, so the keyword must be a string before it
				// is escaped.
				placeString = string.Empty;
			}

			//Preparing geo location as string from latLng value
			// Invariant culture keeps a dot as the decimal separator whatever the device locale,
			// e.g. 52.52,13.405 instead of 52,52,13,405.
			string locationString = location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);

			//Preparing radius as string
			string radiusString = radius.ToString(CultureInfo.InvariantCulture);

			//Preparing the complete nears search url endpoint string
			string locationSearchURLString = string.Format(CMPMapConstants.KNearBySearchString, locationString, radiusString, typeString, Uri.EscapeDataString(placeString), _apiProviderKeyString);

			//Start surching at the endpoint
			await PerformSearchAsync(locationSearchURLString, additionalParametersDictionary, searchCallback);
		}
		#endregion
	}
}
