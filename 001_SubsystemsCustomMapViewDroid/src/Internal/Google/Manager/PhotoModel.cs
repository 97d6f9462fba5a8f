using Android.Gms.Maps;
using Android.Gms.Maps.Model;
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

} // Subsystems.CustomMapViewDroid.Internal.Google.Manager
