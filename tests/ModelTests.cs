/*
 * Runs the model layer without any screen: the static file reader, the GPF point-file parser,
 * field-code parsing, number and geometry helpers, alignments loaded from NST text and LandXML,
 * and the grid transformations. xUnit builds a new class instance for each test, so each test gets
 * its own temporary folder. The constructor creates that folder and Dispose deletes it with
 * everything in it. Tests write their input files there through write, and most alignment tests
 * start from the road constant through loadRoad. Parallel runs are switched off for the whole
 * assembly, and the two tests that change the current culture put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AlignmentViewer;
using alignments;
using nrgFileRead;
using Xunit;
using static AlignmentViewer.workspace.dataTypes;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// The file reader, the GPF reader, the alignment geometry and loaders, and the conversions.
    /// </summary>
    public class ModelTests : IDisposable
    {
        // A haul road: straight, entry transition, 200 m right-hand arc, exit transition, straight.
        const string road =
            "H,0,0,249467.421,362001.545,0.5235987756,0,0\n" +
            "H,150,150,249542.421,362131.4488,0.5235987756,200,12000\n" +
            "H,210,210,249574.9475,362181.796,0.6735987756,200,0\n" +
            "H,330,390,249731.4739,362260.0106,1.4235987756,200,12000\n" +
            "H,390,390,249731.4739,362260.0106,1.4235987756,0,0\n" +
            "H,550,550,249889.7437,362283.4772,1.4235987756,0,0\n" +
            "V,0,20.5,0\nV,200,24.5,-1500\nV,550,23.5,0\n";

        /// <summary>
        /// A GUID in the "N" format is 32 hex digits with no dashes, so the folder name is unique
        /// for each instance and holds no path separators.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "avtest-" + Guid.NewGuid().ToString("N"));

        public ModelTests()
        {
            // Must exist before write or reader calls touch it, since File.WriteAllText does not
            // create missing folders.
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive flag is needed because tests leave files and a Project subfolder
            // behind.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Overwrites any file of the same name and returns the full path, which is what the
        /// loaders and the reader take.
        /// </summary>
        string write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Writes road.nst again on every call and returns a fresh alignment, so tests never share
        /// geometry state.
        /// </summary>
        alignment loadRoad()
        {
            var a = new alignment();
            a.loadNST(write("road.nst", road));
            return a;
        }

        [Fact]
        public void ReaderListsFullPathsAndSkipsTheGpfHeader()
        {
            // An empty subfolder gives listFolders one entry and shows that listFiles leaves
            // folders out.
            Directory.CreateDirectory(Path.Combine(folder, "Project"));
            string gpf = write("a.gpf", ";BELMETO GROUND PLOT FILE VERSION 2\n1,PS,1,2,3\n");
            // Both lists hold full paths, built by joining the folder passed in, trailing slash
            // included, with each name.
            Assert.Equal(new List<string> { folder + "/a.gpf" }, reader.listFiles(folder + "/"));
            Assert.Equal(new List<string> { folder + "/Project" }, reader.listFolders(folder + "/"));
            Assert.True(reader.fileExists(gpf));
            Assert.False(reader.fileExists(folder + "/missing.gpf"));
            // With true the leading ';' header line is dropped. With false both lines come back,
            // which gives the count of 2.
            Assert.Equal(new List<string> { "1,PS,1,2,3" }, reader.loadAsciiToStringList(gpf, true));
            Assert.Equal(2, reader.loadAsciiToStringList(gpf, false).Count);
        }

        [Fact]
        public void GpfLayerKeepsPointsCodesAndLeavesNoLevelOutOfTheBounds()
        {
            // Point 1 has a quoted code with a switch and a quoted note, point 2 has a level of
            // -999, and point 3 sets the lowest easting.
            string gpf = write("pts.gpf", ";BELMETO GROUND PLOT FILE VERSION 2\n1,\"KB/ST\",100.5,200.25,10,\"kerb\"\n2,TR,110,190,-999\n3,KB,90,210,12\n");
            var layer = helpers.GPFFiletoGPFLayer(gpf);
            Assert.Equal(3, layer.nrgPointsList.Count);
            // majorCode is the part of "KB/ST" before the slash, with the quotes removed.
            Assert.Equal("KB", layer.nrgPointsList[0].fieldCodeList[0].majorCode);
            Assert.Equal("kerb", layer.nrgPointsList[0].notesList[0]);
            // The -999 level is kept on the point itself.
            Assert.Equal(-999, layer.nrgPointsList[1].coord.Z);
            // minZ is 10, not -999, so point 2's level does not widen the Z bounds. maxZ of 12
            // comes from point 3.
            Assert.Equal(10, layer.nrgVector3Bounds.minZ);
            Assert.Equal(12, layer.nrgVector3Bounds.maxZ);
            // minX of 90 comes from point 3's first coordinate.
            Assert.Equal(90, layer.nrgVector3Bounds.minX);
            // As pins: name,note,E,N and the level as a tag.
            Assert.Equal("1,kerb,100.5,200.25,10", new alignment().loadGPF(gpf)[0]);
        }

        [Fact]
        public void FieldCodesKeepThePlusSwitchAndSkipEmptySwitches()
        {
            // Both parsers get the same input and must give the same switches.
            foreach (var import in new Func<string, List<fieldCode>>[] { helpers.importFieldCodeStringToList, workspace.dataTypes.importFieldCodeStringToList })
            {
                // Codes are split on spaces, and each switch follows a '/'.
                var codes = import("KB/+ TR/- KB/ST/ KB/CL//RGB1");
                // "+" and "-" survive as switches. A trailing slash adds nothing, and "//" adds no
                // empty switch, so "KB/CL//RGB1" gives exactly CL and RGB1.
                Assert.Equal(new[] { "+", "-", "ST", "CL RGB1" }, codes.Select(c => string.Join(" ", c.codeSwitchList.Select(s => s.code))));
            }
        }

        [Fact]
        public void ExponentNumbersRisingLevelsAndCrossingLinesComeOutRight()
        {
            // 'D' marks the exponent: 1.5 × 10^-2 = 0.015, checked to 12 decimal places.
            Assert.Equal(0.015, helpers.convertMXNumberToDouble("1.5D-02"), 12);
            Assert.Equal(-0.11234582, helpers.convertMXNumberToDouble("-1.1234582000D-01"), 12);
            // A positive exponent: -2.5 × 10^2 = -250.
            Assert.Equal(-250, helpers.convertMXNumberToDouble("-2.5D+02"), 12);
            // Halfway along a line rising from 10 to 20.
            Assert.Equal(15, helpers.getLevelFromLineKnownPoints(new nrgVertex { X = 0, Y = 0, Z = 10 }, new nrgVertex { X = 10, Y = 20, Z = 20 }, new nrgVector3(5, 10, 0)), 9);
            // Two diagonals crossing at (5, 5), the second taken either way.
            var a = new nrgVector3(0, 0, 0);
            // a–b runs along y = x.
            var b = new nrgVector3(10, 10, 0);
            // c–d runs along y = 10 − x, so the two lines meet where x = 10 − x, that is at (5,
            // 5).
            var c = new nrgVertex { X = 0, Y = 10 };
            var d = new nrgVertex { X = 10, Y = 0 };
            // The second line is passed as c, d and then as d, c. The crossing must not depend on
            // its direction. 1e-9 is the tolerance argument.
            foreach (var cross in new[] { helpers.LineIntersectionPoint(a, b, c, d, 1e-9), helpers.LineIntersectionPoint(a, b, d, c, 1e-9) })
            {
                Assert.Equal(5, cross.X, 9);
                Assert.Equal(5, cross.Y, 9);
            }
        }

        [Fact]
        public void ChainageAndOffsetRoundTripOnEveryElementAndFailOffTheEnds()
        {
            // The six H records give the elements. Only the first five have their types checked.
            var h = loadRoad().horizontal;
            Assert.Equal(new[] { helpers.HorizontalElementType.Straight, helpers.HorizontalElementType.Spiral, helpers.HorizontalElementType.Arc,
                helpers.HorizontalElementType.Spiral, helpers.HorizontalElementType.Straight }, h.elements.Take(5).Select(e => e.ElementType));
            // One chainage inside each element, going by the element start chainages in the road
            // text: 75 on the straight, 180 on the entry spiral (150–210), 270 on the arc
            // (210–330), 360 on the exit spiral (330–390) and 470 on the last straight.
            foreach (double ch in new[] { 75.0, 180, 270, 360, 470 })
            {
                // A negative offset lies left of the line and a positive one lies right.
                foreach (double off in new[] { -8.5, 6.0 })
                {
                    var result = new nrgAlignmentVector5();
                    // Coordinates are computed from chainage and offset, then fed back through
                    // getChainageAndOffset, which must find a position and reproduce both values.
                    Assert.True(h.getChainageAndOffset(h.CoordsAtChAndOffset(ch, off), ref result));
                    // Three decimal places means agreement to the millimetre.
                    Assert.Equal(ch, result.chainage, 3);
                    Assert.Equal(off, result.offset, 3);
                }
            }
            // Right is positive: 6 m right of the first straight (bearing 30°) lies to the south-east.
            var right = h.CoordsAtChAndOffset(0, 6);
            // The first straight runs 75 m east and 129.9 m north, a bearing of 30° from north.
            // Its right-hand normal is at 120°, giving ΔE = 6 sin 120° ≈ +5.2 and ΔN = 6 cos 120°
            // = −3.
            Assert.True(right.X > h.elements[0].East && right.Y < h.elements[0].North);
            // Using the start bearing turned by π, from the first element's point, gives a point
            // behind the start. after uses the last element's own bearing, so its point lies past
            // the end.
            var before = helpers.PRC(h.elements[0].East, h.elements[0].North, h.elements[0].BrgOrigin + Math.PI, 10, 1);
            var after = helpers.PRC(h.elements.Last().East, h.elements.Last().North, h.elements.Last().BrgOrigin, 10, 1);
            var none = new nrgAlignmentVector5();
            Assert.False(h.getChainageAndOffset(before, ref none));
            Assert.False(h.getChainageAndOffset(after, ref none));
            // An alignment with no elements finds nothing and returns false instead of throwing.
            Assert.False(new alignment().horizontal.getChainageAndOffset(before, ref none));
            // Past the 550 m end, CoordsAtChAndOffset throws instead of returning a value.
            Assert.Throws<ArgumentOutOfRangeException>(() => h.CoordsAtChAndOffset(600, 0));
            // Compare looks only at the elements it is given, and writes into the result passed.
            var onArc = h.CoordsAtChAndOffset(270, 3);
            var compared = new nrgAlignmentVector5();
            // Element 2 is the arc, which holds chainage 270, so Compare finds the point and fills
            // in the object passed to it.
            Assert.True(h.Compare(onArc, 2, compared, 1));
            Assert.Equal(3, compared.offset, 3);
            // Starting from element 0, the first straight, with -1, the same point on the arc is
            // not found.
            Assert.False(h.Compare(onArc, 0, new nrgAlignmentVector5(), -1));
        }

        [Fact]
        public void SavedNstAndTheSameRoadInLandXmlGiveTheSamePoints()
        {
            var a = loadRoad();
            string saved = Path.Combine(folder, "saved.nst");
            // Writing and reloading must keep the geometry. The vertical list must keep the three
            // V records.
            a.saveNST(saved);
            var b = new alignment();
            b.loadNST(saved);
            Assert.Equal(3, b.vertical.elements.Count);

            var e = a.horizontal.elements;
            // Gives a point as northing then easting, in the invariant culture, which is the order
            // and number format the LandXML below needs.
            Func<int, string> point = i => e[i].North.ToString(CultureInfo.InvariantCulture) + " " + e[i].East.ToString(CultureInfo.InvariantCulture);
            // Element lengths are the chainage differences of the road: 150, 210−150, 330−210,
            // 390−330 and 550−390. "cw" matches the right-hand curve. The profile is only a
            // stand-alone pair of PVIs, since only plan positions are compared.
            string xml = "<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\"><Units><Metric angularUnit=\"radians\"/></Units><Alignments>" +
                "<Alignment name=\"Haul\" staStart=\"0\" length=\"550\"><CoordGeom>" +
                $"<Line length=\"150\"><Start>{point(0)}</Start><End>{point(1)}</End></Line>" +
                $"<Spiral length=\"60\" radiusStart=\"INF\" radiusEnd=\"200\" rot=\"cw\" spiType=\"clothoid\"><Start>{point(1)}</Start><End>{point(2)}</End></Spiral>" +
                $"<Curve length=\"120\" radius=\"200\" rot=\"cw\"><Start>{point(2)}</Start><End>{point(3)}</End></Curve>" +
                $"<Spiral length=\"60\" radiusStart=\"200\" radiusEnd=\"INF\" rot=\"cw\" spiType=\"clothoid\"><Start>{point(3)}</Start><End>{point(4)}</End></Spiral>" +
                $"<Line length=\"160\"><Start>{point(4)}</Start><End>{point(5)}</End></Line>" +
                "</CoordGeom><Profile><ProfAlign><PVI>0 20.5</PVI><PVI>550 23.5</PVI></ProfAlign></Profile></Alignment></Alignments></LandXML>";
            var parser = new LandXmlParser();
            parser.LoadLandXmlFile(write("road.xml", xml));
            Assert.Equal(1, parser.GetNrgAlignmentCount);
            var c = parser.GetNrgAlignment(0);
            Assert.Equal("Haul", c.stringName);
            // The chainages cover both ends and at least one point on every element.
            foreach (double ch in new[] { 0.0, 120, 180, 260, 350, 500, 550 })
            {
                // The reference is the road loaded from the NST text, at 4 m left.
                var expected = a.horizontal.CoordsAtChAndOffset(ch, -4);
                // The saved and reloaded NST and the LandXML alignment must both land within a
                // millimetre of the reference.
                foreach (var other in new[] { b, c })
                {
                    var got = other.horizontal.CoordsAtChAndOffset(ch, -4);
                    Assert.Equal(expected.X, got.X, 3);
                    Assert.Equal(expected.Y, got.Y, 3);
                }
            }
        }

        // One alignment with the given attributes, plan geometry and profile elements.
        string landXml(string name, string attributes, string geometry, string profile = "")
        {
            // Leaves out the Units element, and always writes a Profile, even an empty one, so
            // each file holds exactly one alignment.
            return write(name, "<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\"><Alignments><Alignment " + attributes + ">" + geometry +
                "<Profile><ProfAlign>" + profile + "</ProfAlign></Profile></Alignment></Alignments></LandXML>");
        }

        [Fact]
        public void LandXmlLoadsOneLineOrNoPlanAgainAndBuildsNothingFromABadAlignment()
        {
            // A line from (0, 0) to (100, 100), whose length is 100√2 ≈ 141.4213562.
            string line = "<CoordGeom><Line length=\"141.4213562\"><Start>0 0</Start><End>100 100</End></Line></CoordGeom>";
            var parser = new LandXmlParser();
            parser.LoadLandXmlFile(landXml("line.xml", "name=\"A\" staStart=\"0\"", line));
            var h = parser.GetNrgAlignment(0).horizontal;
            // A single line gives two elements, its start and its end.
            Assert.Equal(2, h.elements.Count);
            // Northing and easting both grow by 100, so the bearing is 45°, or π/4.
            Assert.Equal(Math.PI / 4, h.elements[1].BrgOrigin, 6);
            // The same parser again, on a profile with no plan geometry.
            parser.LoadLandXmlFile(landXml("profile.xml", "name=\"B\" staStart=\"0\"", "", "<PVI>0 10</PVI><PVI>100 12</PVI>"));
            // The count is 1, not 2: loading again replaces the earlier alignments instead of
            // adding to them.
            Assert.Equal(1, parser.GetNrgAlignmentCount);
            Assert.Empty(parser.GetNrgAlignment(0).horizontal.elements);
            // The two PVIs are still read even without any plan geometry.
            Assert.Equal(2, parser.GetNrgAlignment(0).vertical.elements.Count);
            // staStart, which an alignment must have, missing.
            parser.LoadLandXmlFile(landXml("nostart.xml", "name=\"C\"", line));
            // The bad alignment is dropped, and the earlier one is gone as well, so nothing is
            // left.
            Assert.Equal(0, parser.GetNrgAlignmentCount);
        }

        [Fact]
        public void LandXmlKeepsTheElementAfterAnIrregularLineAndTurnsASagCurveUp()
        {
            var parser = new LandXmlParser();
            // An IrregularLine with three points, followed by a 100 m Line. The first coordinate
            // is northing, so both run north.
            parser.LoadLandXmlFile(landXml("road.xml", "name=\"A\" staStart=\"0\"",
                "<CoordGeom><IrregularLine><Start>0 0</Start><End>100 0</End><PntList2D>0 0 50 0 100 0</PntList2D></IrregularLine>" +
                "<Line length=\"100\"><Start>100 0</Start><End>200 0</End></Line></CoordGeom>",
                "<PVI>0 12</PVI><CircCurve length=\"100\" radius=\"5000\">200 10</CircCurve><PVI>400 12</PVI>"));
            var a = parser.GetNrgAlignment(0);
            // Three elements come from the irregular line's start and end plus the end of the
            // Line.
            Assert.Equal(3, a.horizontal.elements.Count);
            // elements[2] ends at northing 200, so the Line after the irregular one is still
            // there.
            Assert.Equal(200, a.horizontal.elements[2].North);
            // -1% in, +1% out: the curve ends as high as it starts.
            Assert.Equal(5000, a.vertical.elements[1].Radius);
            // Half the 100 m curve is 50 m either side of the PVI. At 150 m the level is 12 − 1% ×
            // 150 = 10.5, and at 250 m it is 10 + 1% × 50 = 10.5.
            Assert.Equal(10.5, a.vertical.elements[1].Level, 3);
            Assert.Equal(10.5, a.vertical.elements[2].Level, 3);
        }

        [Fact]
        public void LandXmlReadsPointDecimalsOnADecimalCommaDevice()
        {
            var parser = new LandXmlParser();
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma for decimals, so any parse that follows the current culture would
            // misread "0.5".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                parser.LoadLandXmlFile(landXml("de.xml", "name=\"A\" staStart=\"0.5\"",
                    "<CoordGeom><Line length=\"100.5\"><Start>0.5 0</Start><End>101 0</End></Line></CoordGeom>", "<PVI>0.5 10.25</PVI><PVI>101 12.5</PVI>"));
            }
            finally
            {
                // Restored even when loading throws, so later code on this thread sees the old
                // culture.
                CultureInfo.CurrentCulture = culture;
            }
            var a = parser.GetNrgAlignment(0);
            // The chainages start at staStart 0.5 and end at 0.5 + 100.5 = 101.
            Assert.Equal(new[] { 0.5, 101 }, a.horizontal.elements.Select(e => e.Chainage));
            // The first coordinate of each point is stored as North.
            Assert.Equal(new[] { 0.5, 101 }, a.horizontal.elements.Select(e => e.North));
            Assert.Equal(new[] { 10.25, 12.5 }, a.vertical.elements.Select(e => e.Level));
        }

        [Fact]
        public void TransformationsProjectAsTheOrdnanceSurveyExampleAndRoundTrip()
        {
            var al = new alignment();
            // The default transformation, built in code instead of read from a file.
            var os = al.createOSTrans();
            var h = new helpers();
            // 52°39′27.2531″ N and 1°43′4.5177″ E turned into decimal degrees.
            double lat = 52 + 39 / 60.0 + 27.2531 / 3600, lng = 1 + 43 / 60.0 + 4.5177 / 3600;
            // PHIO and LAMO are stored in radians, but the projection calls here take degrees.
            double phi0 = os.PHIO * 180 / Math.PI, lam0 = os.LAMO * 180 / Math.PI;
            // Expected easting and northing to the millimetre. The easting call is an instance
            // method and the northing call is static.
            Assert.Equal(651409.903, h.Lat_Long_to_East(lat, lng, os.P_A, os.P_B, os.P_EO, os.P_FO, phi0, lam0), 3);
            Assert.Equal(313177.270, helpers.Lat_Long_to_North(lat, lng, os.P_A, os.P_B, os.P_EO, os.P_NO, os.P_FO, phi0, lam0), 3);

            // A key=value file with ellipsoid, projection and datum-shift values, plus a site
            // shift of +2.5 E and −1.5 N and a site scale.
            string dat = write("Site.dat", "name=Site\nWGS84_A=6378137\nWGS84_B=6356752.3141\nP_A=6377563.396\nP_B=6356256.909\nP_FO=0.9996012717\n" +
                "P_EO=400000\nP_NO=-100000\nPHIO=0.855211333477221\nLAMO=-0.0349065850398866\np_translation_parallel_to_X=-446.448\n" +
                "p_translation_parallel_to_Y=125.157\np_translation_parallel_to_Z=-542.06\np_scale_change=20.4894\np_rotation_about_X=-0.1502\n" +
                "p_rotation_about_Y=-0.247\np_rotation_about_Z=-0.8421\nsiteShiftE=2.5\nsiteShiftN=-1.5\nsiteScale=1.0002\n");
            // ReadTransformation reads every key, including the name and siteScale checked next.
            var site = al.ReadTransformation(dat);
            Assert.Equal("Site", site.name);
            Assert.Equal(1.0002, site.siteScale);
            var osEN = h.ENLFromLatLongAlt(53.135436, -4.250162, 0, 0, 0, 0, os);
            var siteEN = h.ENLFromLatLongAlt(53.135436, -4.250162, 0, 0, 0, 0, site);
            // The site easting is the default one divided by the scale and then moved by the
            // shift: E / 1.0002 − 2.5.
            Assert.Equal(osEN.Key / 1.0002 - 2.5, siteEN.Key, 6);
            // Both transformations must round-trip from lat/long to E/N and back to 7 decimal
            // places of a degree.
            foreach (var ts in new[] { os, site })
            {
                var en = h.ENLFromLatLongAlt(53.135436, -4.250162, 0, 0, 0, 0, ts);
                var back = h.LatLongAltFromENL(en.Key, en.Value, 0, 0, 0, 0, ts);
                Assert.Equal(53.135436, back.Key, 7);
                Assert.Equal(-4.250162, back.Value, 7);
            }
            // A shift of 10 km: the inverse adds it back before the scale.
            site.siteShiftE = 10000;
            // siteShiftE is changed on the object already read, so the file is not read again.
            var far = h.ENLFromLatLongAlt(53.135436, -4.250162, 0, 0, 0, 0, site);
            Assert.Equal(53.135436, h.LatLongAltFromENL(far.Key, far.Value, 0, 0, 0, 0, site).Key, 7);
            Assert.Equal(-4.250162, h.LatLongAltFromENL(far.Key, far.Value, 0, 0, 0, 0, site).Value, 7);
        }
    }
}
