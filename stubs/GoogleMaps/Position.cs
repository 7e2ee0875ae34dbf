// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): Position, Distance and MapSpan,
// with the geometry of the package's own types.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        /// <summary>
        /// Kilometers is internal in this stub, while the package's Distance exposes it publicly,
        /// along with FromKilometers and FromMiles.
        /// </summary>
        internal double Kilometers => Meters / 1000.0;

        public static Distance FromMeters(double meters)
        {
            return new Distance(Math.Max(meters, 0));
        }
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;
        const double EarthCircumferenceKm = EarthRadiusKm * 2 * Math.PI;
        const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360; // 1 metre

        /// <summary>
        /// Private here, unlike the package's public constructor, so in this stub spans come only
        /// from FromCenterAndRadius.
        /// </summary>
        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // Half the shorter side of the span.
        public Distance Radius
        {
            get
            {
                double latKm = EarthCircumferenceKm * LatitudeDegrees / 360;
                double lngKm = LatitudeCircumferenceKm(Center) * LongitudeDegrees / 360;
                return Distance.FromMeters(1000 * Math.Min(latKm, lngKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = radius.Kilometers / EarthCircumferenceKm * 360;
            double lngDegrees = radius.Kilometers / LatitudeCircumferenceKm(center) * 360;
            return new MapSpan(center, 2 * latDegrees, 2 * lngDegrees);
        }

        static double LatitudeCircumferenceKm(Position position)
        {
            return EarthCircumferenceKm * Math.Cos(position.Latitude * Math.PI / 180.0);
        }

        public override bool Equals(object obj)
        {
            return obj is MapSpan other && Center.Equals(other.Center)
                && LatitudeDegrees.Equals(other.LatitudeDegrees) && LongitudeDegrees.Equals(other.LongitudeDegrees);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Center, LatitudeDegrees, LongitudeDegrees);
        }

        public static bool operator ==(MapSpan left, MapSpan right) => Equals(left, right);
        public static bool operator !=(MapSpan left, MapSpan right) => !Equals(left, right);
    }
}
