// The phone head's sample-data installer (MainPage.ISetupSampleData, handed to App.Init): copies the
// sample data bundled with the app (src/NRG/**, copied to the output folder like a phone app's assets)
// into DATA_FOLDER/NRG/.
using System;
using System.IO;

namespace AlignmentViewer.Host
{
    public class SetupSampleData : MainPage.ISetupSampleData
    {
        readonly string bundled = Path.Combine(AppContext.BaseDirectory, "NRG");
        readonly string target;

        public SetupSampleData(string dataFolder)
        {
            target = Path.Combine(dataFolder, "NRG");
        }

        // First run: put the sample data into the data folder.
        public void setupData()
        {
            Copy(bundled, target);
        }

        // Before a project is listed: the bundled sample files go back over their copies.
        public void overwriteFile()
        {
            Copy(bundled, target);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
