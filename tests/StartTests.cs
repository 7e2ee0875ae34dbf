/*
 * Builds the app through AppHarness and checks the page's root grid and the file button's toggle,
 * then compares what the first start does on fresh data with what a later start does. The first
 * harness answers the manual prompt with "Yes", and the second, created after it, answers "No" and
 * gets a follow-up notice instead.
 */
using System.IO;
using System.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// The page as App builds it, the first start and a later start.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void AppBuildsThePageWithItsControlsWired()
        {
            using (var app = new AppHarness("No"))
            {
                Assert.Same(app.Get<Grid>("fullGrid"), app.Page.Content);
                Assert.False(app.Get<Grid>("gridFileContent").IsVisible);
                app.Tap("buttonFile");
                Assert.True(app.Get<Grid>("gridFileContent").IsVisible);
                Assert.False(app.Get<Grid>("gridMain").IsVisible);
            }
        }

        [Fact]
        public void FirstStartCopiesTheSampleDataAsksAboutTheManualAndListsTheFolders()
        {
            using (var app = new AppHarness("Yes"))
            {
                // The first start copies the sample project into the data folder.
                Assert.True(File.Exists(app.Data + "/NRG/Sample Project/Haul 2.nst"));
                Assert.Equal("Would you like to view the manual?", app.Dialogs[0]);
                Assert.Equal("http://www.manuals.example/downloads/alignmentviewer.pdf", app.Opened.Single());
                Assert.Contains("Sample Project", app.Get<Picker>("pickerFolder").Items);
                Assert.Equal("None Selected", app.Text("labelCurProject"));
                Assert.True(CrossSettings.Current.GetValueOrDefault("firstRun", false));
                // firstRun is written both to CrossSettings and to the file at the data path plus
                // ".settings".
                Assert.Contains("firstRun", File.ReadAllText(app.Data + ".settings"));
            }
            using (var app = new AppHarness("No"))
            {
                Assert.Equal(new[] { "Would you like to view the manual?", "Notice: You can view the manual at any time from the menu" }, app.Dialogs);
                // On a later start the scale label shows its default reading before any fix
                // arrives.
                Assert.Equal("40m", app.Text("labelScale"));
            }
        }
    }
}
