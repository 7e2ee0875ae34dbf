/*
 * Builds the Xamarin.Forms application: the constructor starts the workspace's locator, sets its
 * data path to an NRG subfolder of the supplied path and passes the workspace by reference to the
 * main page, while static Init stores platform-supplied postcode search, file scanning and
 * sample-data services.
 */
using AlignmentViewer;
using nrgFileRead;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlignmentViewer
{
	public partial class App : Application
	{
		public static MainPage.IPostCodeSearch PostCodeSearch { get; private set; }
		public static MainPage.IScanFiles ScanFiles { get; private set; }
		public static MainPage.ISetupSampleData SetupFiles { get; private set; }

		IGeolocator locator;

		public static int screenWidth;
		public static int screenHeight;
		public static int density;
		public static string hdop;

		string dataPath = "";
		workspace nrgWorkspace = new workspace ();
		public App(string newDataPath)
		{
			InitializeComponent();

			dataPath = newDataPath;
			nrgWorkspace.startLocator();
			// For example, a newDataPath of "/data" gives "/data/NRG/".
			nrgWorkspace.datapath = dataPath+"/NRG/";
			MainPage = new MainPage(ref nrgWorkspace);
		}
		public static void Init(MainPage.IPostCodeSearch postCodeSearch, MainPage.IScanFiles scanFiles, MainPage.ISetupSampleData setupSampleData)
		{
			PostCodeSearch = postCodeSearch;
			ScanFiles = scanFiles;
			SetupFiles = setupSampleData;
		}

	}
	public class borderlessEntry : Entry
	{
		public borderlessEntry ()
		{


		}
	}
}
