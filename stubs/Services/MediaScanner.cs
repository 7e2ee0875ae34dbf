// Stand-in for the Android media scanner behind MainPage.IScanFiles: does nothing, because a desktop
// sees new files at once.

namespace AlignmentViewer.Host
{
    public class MediaScanner : MainPage.IScanFiles
    {
        public void scanFile(string filepath)
        {
        }
    }
}
