namespace Subsystems.CustomMapViewDroid.Internal
{
    /// <summary>
    /// Contains requigred URL string paths
    /// </summary>
    public class CMPMapConstants
    {
        /// <summary>
        /// Address/Geo code url
        /// </summary>
        public const string KGeocodeURLString = @"https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}";

        /// <summary>
        /// Route url
        /// </summary>
        public const string KRouteURLString = @"https://maps.googleapis.com/maps/api/directions/json?origin={0}&destination={1}&key={2}";

        /// <summary>
        /// Distance (multiple points) url
        /// </summary>
        public const string KDistanceURLString = @"https://maps.googleapis.com/maps/api/distancematrix/json?origins={0}&destinations={1}&key={2}";

        /// <summary>
        /// Place detail url
        /// </summary>
        public const string KPlaceDetailsURLString = @"https://maps.googleapis.com/maps/api/place/details/json?placeid={0}&key={1}";

        /// <summary>
        /// Place photos url
        /// </summary>
        public const string KPlacePhotosURLString = @"https://maps.googleapis.com/maps/api/place/photo?maxwidth={0}&maxheight={1}&photoreference={2}&key={3}";

        /// <summary>
        /// Near by / text search
        /// </summary>
        public const string KNearBySearchString = @"https://maps.googleapis.com/maps/api/place/nearbysearch/json?location={0}&radius={1}&type={2}&keyword={3}&key={4}";

        /// <summary>
        /// Results key
        /// </summary>
        public const string KResultsString = "results";

        /// <summary>
        /// Geometry key
        /// </summary>
        public const string KGeometryString = "geometry";

        /// <summary>
        /// Location key
        /// </summary>
        public const string KLocationString = "location";

        /// <summary>
        /// Latitude key
        /// </summary>
        public const string KLatitudeString = "lat";

        /// <summary>
        /// Longitude key
        /// </summary>
        public const string KLongitudeString = "lng";

        /// <summary>
        /// Routes key
        /// </summary>
        public const string KRoutesString = "routes";

        /// <summary>
        /// Polyline object key
        /// </summary>
        public const string KOverviewPolylineString = "overview_polyline";

        /// <summary>
        /// Path points key
        /// </summary>
        public const string KPointsString = "points";

        /// <summary>
        /// Location geometry key
        /// </summary>
        public const string KGeometryLocationString = "geometry.location";

        /// <summary>
        /// Rows key
        /// </summary>
        public const string KRowsString = "rows";

        /// <summary>
        /// Place result key
        /// </summary>
        public const string KPlaceResultString = "result";

        /// <summary>
        /// Key of the photo array inside a place details result; each element carries width, height
        /// and photo_reference.
        /// </summary>
        public const string KPlacePhotosString = "photos";

        /// <summary>
        /// Query parameter name a caller can pass through the additional parameters to fetch a
        /// later page of nearby results.
        /// </summary>
        public const string KPageTokenString = "pagetoken";

        /// <summary>
        /// Response key that holds the token for the next page of nearby search results.
        /// </summary>
        public const string KNextPageTokenString = "next_page_token";

        /// <summary>
        /// Photo width key
        /// </summary>
        public const string KWidthString = "width";

        public const string KHeightString = "height";

        /// <summary>
        /// Bound to PhotoModel.PhotoReference through JsonProperty, so renaming this value changes
        /// the photo deserialization.
        /// </summary>
        public const string KPhotoReferenceString = "photo_reference";
    } // CMPMapConstants
} // Subsystems.CustomMapViewDroid.Internal
