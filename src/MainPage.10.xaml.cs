/*
 * Declares three interfaces nested in MainPage: one scans a file by path, one sets up or
 * overwrites sample data, and one converts between postcodes and latitude/longitude coordinates.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using System.Threading.Tasks;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        public interface IScanFiles
        {
            void scanFile(string filepath);
        }

        public interface ISetupSampleData
        {
            void setupData();
            void overwriteFile();
        }

        public interface IPostCodeSearch
        {
            /// <summary>
            /// Both lookups are asynchronous and return their result as a string.
            /// </summary>
            Task<string> getLocation(string Postcode, string code);
            Task<string> getPostCode(double lat, double lng);
        }
    }
}
