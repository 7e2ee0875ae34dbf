// Stand-in for the postcode web service behind MainPage.IPostCodeSearch (the phone heads' lookup):
// a small fixed table of UK postcodes with approximate centroids (landmark postcodes, several in
// Gwynedd near the map's default start). getLocation ignores the country code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace AlignmentViewer.Host
{
    public class PostCodeTable : MainPage.IPostCodeSearch
    {
        static readonly (string PostCode, double Lat, double Lng)[] table =
        {
            ("LL55 1SH", 53.139700, -4.275700),  // Caernarfon, Shirehall Street
            ("LL55 2AY", 53.139300, -4.276800),  // Caernarfon Castle
            ("LL55 4TY", 53.117500, -4.120500),  // Llanberis
            ("LL57 2DG", 53.228700, -4.129300),  // Bangor, College Road
            ("LL57 2PW", 53.210000, -4.161000),  // Bangor, Penrhosgarnedd
            ("LL58 8AP", 53.264600, -4.089800),  // Beaumaris
            ("LL32 8AY", 53.280100, -3.825500),  // Conwy
            ("CF10 3RB", 51.482200, -3.181200),  // Cardiff, Castle Street
            ("M60 2LA", 53.479400, -2.244500),   // Manchester, Albert Square
            ("EH1 2NG", 55.948600, -3.199900),   // Edinburgh, Castlehill
            ("BT1 5GS", 54.596700, -5.930100),   // Belfast, Donegall Square
            ("SW1A 0AA", 51.499500, -0.124800),  // London, Westminster
            ("SW1A 1AA", 51.501000, -0.141600),  // London, Buckingham Palace
            ("SW1A 2AA", 51.503400, -0.127600),  // London, Downing Street
            ("W1A 1AA", 51.518800, -0.143900),   // London, Portland Place
        };

        // "lat,lng" with 6 decimals for a postcode in the table (spaces and case ignored); a
        // faulted task otherwise.
        public Task<string> getLocation(string Postcode, string code)
        {
            string key = Normalise(Postcode);
            foreach (var row in table)
            {
                if (Normalise(row.PostCode) == key)
                    return Task.FromResult(row.Lat.ToString("0.000000", CultureInfo.InvariantCulture) + ","
                        + row.Lng.ToString("0.000000", CultureInfo.InvariantCulture));
            }
            return Task.FromException<string>(new KeyNotFoundException("Unknown postcode: " + Postcode));
        }

        // The postcode in the table nearest to the point.
        public Task<string> getPostCode(double lat, double lng)
        {
            string nearest = null;
            double best = double.MaxValue;
            double cosLat = Math.Cos(lat * Math.PI / 180.0);
            foreach (var row in table)
            {
                double dLat = row.Lat - lat;
                double dLng = (row.Lng - lng) * cosLat;
                double d = dLat * dLat + dLng * dLng;
                if (d < best)
                {
                    best = d;
                    nearest = row.PostCode;
                }
            }
            return Task.FromResult(nearest);
        }

        static string Normalise(string postcode)
        {
            return (postcode ?? "").Replace(" ", "").ToUpperInvariant();
        }
    }
}
