// Stand-in for Google Play Services Maps (Android.Gms.Maps): the map fragment, the map and its
// markers, polylines and camera. Only the members the map-view library calls, plus what a host needs
// to see the result: the map keeps what is put on it (Markers, Polylines, CameraBounds) and a
// marker tap can be raised on it (TapMarker). The map is handed to GetMapAsync's callback on the
// host's main thread once the fragment is attached.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using AndroidX.Fragment.App;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMapOptions : Java.Lang.Object { }

    public class SupportMapFragment : Fragment
    {
        private readonly List<IOnMapReadyCallback> _waiting = new List<IOnMapReadyCallback>();
        private GoogleMap _map;

        /// <summary>
        /// This stub ignores the options; the real NewInstance creates the map with them.
        /// </summary>
        public static SupportMapFragment NewInstance(GoogleMapOptions options) => new SupportMapFragment();

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (_map == null)
                _waiting.Add(callback);
            else
                HostActivity.MainContext.Post(_ => callback.OnMapReady(_map), null);
        }

        internal override void OnAttach(FragmentActivity activity)
        {
            base.OnAttach(activity);
            _map = new GoogleMap();
            _waiting.ForEach(callback => callback.OnMapReady(_map));
            _waiting.Clear();
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public class MarkerClickEventArgs : EventArgs
        {
            public Marker Marker { get; }
            public bool Handled { get; set; }

            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
        }

        /// <summary>
        /// This stub never reads Handled. On the real map, an unhandled click also runs the default
        /// action of showing the info window and centring on the marker.
        /// </summary>
        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        /// <summary>The markers on the map, in the order they were added.</summary>
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();
        /// <summary>The bounds the camera was last moved to; null until then.</summary>
        public LatLngBounds CameraBounds { get; private set; }
        public int CameraPadding { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options.Position, options.Title);
            Markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(this, options.Points.ToList());
            Polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            Markers.Clear();
            Polylines.Clear();
        }

        /// <summary>
        /// Only stores the bounds and padding; the real map moves its view to fit them.
        /// </summary>
        public void MoveCamera(CameraUpdate update)
        {
            CameraBounds = update.Bounds;
            CameraPadding = update.Padding;
        }

        /// <summary>What a user's tap on a marker does.</summary>
        public void TapMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLngBounds Bounds { get; set; }
        internal int Padding { get; set; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate { Bounds = bounds, Padding = padding };
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public double Latitude { get; }
        public double Longitude { get; }

        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public class Builder
        {
            private readonly List<LatLng> _points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                _points.Add(point);
                return this;
            }

            public LatLngBounds Build()
            {
                if (_points.Count == 0)
                    throw new InvalidOperationException("no included points");
                // Takes the plain minimum and maximum of each coordinate. The real builder can
                // return bounds that cross the 180th meridian, which this one never does.
                return new LatLngBounds(new LatLng(_points.Min(p => p.Latitude), _points.Min(p => p.Longitude)),
                    new LatLng(_points.Max(p => p.Latitude), _points.Max(p => p.Longitude)));
            }
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position { get; private set; }
        internal string Title { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        public LatLng Position { get; }
        public string Title { get; }

        internal Marker(GoogleMap map, LatLng position, string title)
        {
            _map = map;
            Position = position;
            Title = title;
        }

        public void Remove() => _map.Markers.Remove(this);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        internal List<LatLng> Points { get; } = new List<LatLng>();

        public PolylineOptions AddAll(Java.Util.ArrayList points)
        {
            Points.AddRange(points.Cast<LatLng>());
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        /// <summary>The line's points, in order.</summary>
        public List<LatLng> Points { get; }

        internal Polyline(GoogleMap map, List<LatLng> points)
        {
            _map = map;
            Points = points;
        }

        public void Remove() => _map.Polylines.Remove(this);
    }
}
