/*
 * Collects static geometry, parsing and conversion helpers for survey points, triangulated
 * surfaces, road alignments and map projections. Field-code text is split into fieldCode records
 * whose break-line flag comes from checkIfBreakLine, and parseFieldCodeListToString turns the
 * records back into text. Bearings throughout are radians measured clockwise from +Y (north), with
 * X as east: RPC and rectangularToPolarCoord produce them, PRC consumes them, and the
 * intersection, offset and alignment routines follow the same convention. Intersection routines
 * report failure through the shared static nullPointValue, which getNextTriByEdgeIntersection
 * tests for. Several of the projection conversions, ENLFromLatLongAlt and LatLongAltFromENL among
 * them, are instance methods, so they need a helpers instance even though the class keeps no
 * instance state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static AlignmentViewer.workspace.dataTypes;

namespace AlignmentViewer
{
    public class helpers
    {
        // major enum values for belmetoTypes
        public enum belmetoFileTypes
        {
            /// <summary>
            /// Values are explicit so the enum can be stored or compared as an int; nullLayer sits
            /// at 0, which is also what an unassigned field of this enum type holds.
            /// </summary>
            nullLayer = 0,
            GPFV2 = 1,
            XYZ = 2,
            LAS = 3,
            PDF = 4,
            OBJ = 5,
            MX = 6
        }

        // HORIZONTAL *************************************
        public enum HorizontalElementType
        {
            /// <summary>
            /// geometry2Coords picks among these: Straight when rl is 0 and the radius is 0 or
            /// larger than 1e8 in size, Arc for any other radius with rl 0, and Spiral whenever rl
            /// is non-zero.
            /// </summary>
            Straight,
            Arc,
            Spiral
        }

        public enum verticalElementType
        {
            Straight,
            Parabola
        }

        // general values 
        public static double singlePointMultiplier = 10000;
        /// <summary>
        /// Sentinel for "no point": LineIntersectionPoint, IntersectTwoBrgLines and
        /// Intersect3DLines write it into the coordinates they cannot compute, and
        /// getNextTriByEdgeIntersection compares X against it with ==, which works because the
        /// value is assigned directly rather than calculated.
        /// </summary>
        public static double nullPointValue = -1E8;

        public enum triangleTypes
        {
            good = 0,
            ok = 1,
            prettyCrappy = 2,
        }

        /// <summary>
        /// coordsOnCurve uses this as the spiral parameter when the length from the origin is 0, so
        /// the later divisions by it give 0 instead of dividing by zero.
        /// </summary>
        public static double infinity()
        {
            return (double.PositiveInfinity);
        }

        /// <summary>
        /// Instance counterpart of the static degToRad further down; both multiply by π and divide
        /// by 180.
        /// </summary>
        public double DegreeToRadian(double angle)
        {
            return (Math.PI) * angle / 180.0;
        }

        /// <summary>
        /// Multiplies by 180/π written out as a literal; the same literal turns radians into
        /// degrees in GetBearing, the geodetic conversions and TrueAzimuth.
        /// </summary>
        public double RadianToDegree(double angle)
        {
            return (angle * 57.29577951308232);
        }

        /// <summary>
        /// Converts a padding of amount pixels into whole coordinate units at the scale that fits
        /// the bounds into the view. The axis is picked by comparing maxX with maxY, the upper
        /// values rather than the extents. Example: X 1000..1500, Y 200..400, pixelWidth 1000,
        /// amount 50: 1500 &gt; 400, so (500 / 1000) * 50 = 25. Anything under 1 becomes 2, and the
        /// int cast truncates, so 25.9 gives 25.
        /// </summary>
        public static int paddingCalc(nrgVector3Bounds bounds, int pixelWidth, int pixelHeight, int amount = 50)
        {
            double paddingMeters = 0;

            if (bounds.maxX > bounds.maxY)
            {
                paddingMeters = ((bounds.maxX - bounds.minX) / pixelWidth) * amount;
            }
            else
            {
                paddingMeters = ((bounds.maxY - bounds.minY) / pixelHeight) * amount;
            }
            if (paddingMeters < 1)
            {
                paddingMeters = 2;
            }
            return (int)paddingMeters;
        }

        /// <summary>
        /// Parses numbers that use D or F as the exponent letter. A leading minus sign is taken off
        /// and the value negated once at the end; the exponent keeps its own sign. A string that
        /// fails to parse returns 0.
        /// </summary>
        public static double convertMXNumberToDouble(string stringNumber)
        {
            var negative = false;
            var decimalValue = 0.0;
            string editString = stringNumber;

            // -1.1234582000D-01
            if (editString.StartsWith("-", StringComparison.Ordinal))
            {
                // only the number's sign: an exponent like E-2 keeps its minus
                editString = editString.Substring(1);
                // xamarin cant convert "0" or -0
                negative = true;
            }

            // Plus signs are dropped anywhere in the text, so an exponent written D+03 becomes D03
            // before the letter swap below.
            editString = editString.Replace("+", "");
            // Both D and F exponent letters become E so the invariant-culture parser sees ordinary
            // scientific notation. Worked through: -1.1234582000D-01 loses its minus, becomes
            // 1.1234582000E-01, parses to 0.11234582 and is negated to -0.11234582.
            editString = editString.Replace('D', 'E');
            editString = editString.Replace('F', 'E');
            // Removes the first zero after E, so an exponent written E0x loses its leading zero.
            editString = editString.Replace("E0", "E");

            // NumberStyles.Float allows surrounding white space, a leading sign, a decimal point
            // and an exponent, but no thousands separators, so a text such as 1,000 does not
            // parse.
            Double.TryParse(editString,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out decimalValue);

            if (negative)
            {
                decimalValue = -decimalValue;
            }

            return decimalValue;
        }

        /// <summary>
        /// Linear scan by plan distance; Z plays no part. Only a strictly smaller distance replaces
        /// the best, so among equally near points the first wins. An empty list returns 0, which is
        /// not a valid index, so callers should check Count. Example: searching from (0,0) over
        /// (5,0), (3,4), (1,1) gives distances 5, 5 and 1.41, so index 2.
        /// </summary>
        public static int findNearestVector3InList(nrgVector3 searchPoint, ref List<nrgVector3> pointsList)
        {
            // Starting best distance; when every point lies farther than this, no candidate beats
            // it and index 0 is returned.
            var nd = 9999999999.0;
            int foundIndex = 0;

            int index = 0;
            foreach (nrgVector3 point in pointsList)
            {
                var dn1 = (double)(searchPoint.X - point.X);
                var dn2 = (double)(searchPoint.Y - point.Y);
                var n = (double)System.Math.Sqrt(dn1 * dn1 + dn2 * dn2);
                if (n < nd)
                {
                    nd = n;
                    foundIndex = index;
                }
                index++;
            }

            return foundIndex;
        }

        /// <summary>
        /// Same rules as the nrgVector3 overload, comparing against each point's coord.
        /// </summary>
        public static int findNearestVector3InList(nrgVector3 searchPoint, ref List<nrgSimplePoint> pointsList)
        {
            var nd = 9999999999.0;
            int foundIndex = 0;

            int index = 0;
            foreach (nrgSimplePoint point in pointsList)
            {
                var dn1 = (double)(searchPoint.X - point.coord.X);
                var dn2 = (double)(searchPoint.Y - point.coord.Y);
                var n = (double)System.Math.Sqrt(dn1 * dn1 + dn2 * dn2);
                if (n < nd)
                {
                    nd = n;
                    foundIndex = index;
                }
                index++;
            }

            return foundIndex;
        }

        /// <summary>
        /// Turns text such as "PS/RGB255 LS" into one fieldCode per space-separated token. The
        /// whole text is upper-cased and only trailing spaces are trimmed, so a leading space or
        /// two spaces in a row yield a fieldCode with an empty majorCode. Unlike
        /// parseFieldCodeStringToList, the switches are filtered and reduced to a short set of kept
        /// codes.
        /// </summary>
        public static List<fieldCode> importFieldCodeStringToList(string inputCodeString)
        {
            List<fieldCode> newFieldCodeList = new List<fieldCode>();
            var majorCode = "";
            foreach (var fieldCodeString in inputCodeString.ToUpper().TrimEnd(' ').Split(' '))
            {

                bool breakLine_ = false;

                // The major code is whatever precedes the first '/'; a token without '/' gives a
                // one-element array and so no switches.
                var switchCodeList = fieldCodeString.Split('/');
                majorCode = switchCodeList[0].ToString();
                breakLine_ = checkIfBreakLine(majorCode);

                string pEditCode = "";
                List<codeSwitch> listCodeSwitch = new List<codeSwitch>();

                // Switches are read only when the first one is non-empty, so "PS//RGB1" keeps none
                // even though RGB1 follows.
                if (switchCodeList.GetLength(0) > 1 && switchCodeList[1].Length > 0)
                {
                    for (int i = 1; i < switchCodeList.GetLength(0); i++)
                    {
                        // Each switch runs through every test in order and the last match wins:
                        // STCV first sets ST and is then cleared, a switch containing CL after RGB
                        // becomes just CL, and one beginning with '-' or '+' becomes that sign
                        // whatever else it holds. Only ST, CL, the full RGB switch text, '-' and
                        // '+' are kept; TR, TX, TY and STCV are dropped. Example: "PS/RGB255/TX"
                        // gives majorCode PS with the single switch RGB255.
                        pEditCode = "";
                        if (switchCodeList[i].Contains("ST")) { pEditCode = "ST"; }
                        if (switchCodeList[i].Contains("STCV")) { pEditCode = ""; }
                        if (switchCodeList[i].Contains("RGB")) { pEditCode = switchCodeList[i]; }
                        if (switchCodeList[i].Contains("CL")) { pEditCode = "CL"; }
                        if (switchCodeList[i].Contains("TR")) { pEditCode = ""; }
                        if (switchCodeList[i].Contains("TX")) { pEditCode = ""; }
                        if (switchCodeList[i].Contains("TY")) { pEditCode = ""; }
                        if (switchCodeList[i].StartsWith("-", StringComparison.Ordinal)) { pEditCode = "-"; }
                        if (switchCodeList[i].StartsWith("+", StringComparison.Ordinal)) { pEditCode = "+"; }
                        // A switch matching no test leaves pEditCode empty and is skipped, since
                        // pEditCode is reset at the top of each pass.
                        if (pEditCode.Length > 0)
                        {
                            listCodeSwitch.Add(new codeSwitch
                            {
                                code = pEditCode
                            });
                        }
                    }
                }


                newFieldCodeList.Add(new fieldCode
                {
                    majorCode = majorCode,
                    codeSwitchList = listCodeSwitch,
                    isBreakLine = breakLine_
                });
            }

            return newFieldCodeList;
        }

        /// <summary>
        /// Packs channels as (ib &lt;&lt; 16) + (ig &lt;&lt; 8) + ir, so the red argument lands in
        /// the lowest byte. Negatives are clamped to 0, but values over 255 are not masked and
        /// spill into the next byte. Example: ir 255, ig 128, ib 0 gives 128 * 256 + 255 = 33023.
        /// </summary>
        public static int RGBtoInt(int ir, int ig, int ib)
        {
            int r = ib;
            int g = ig;
            int b = ir;

            if (r < 0)
                r = 0;
            if (g < 0)
                g = 0;
            if (b < 0)
                b = 0;

            int val = (((r << 8) + g) << 8) + b;
            return val;
        }

        /// <summary>
        /// Same tokenising and break-line flag as importFieldCodeStringToList, but every
        /// '/'-separated piece after the major code is kept verbatim, including empty ones: "PS//X"
        /// gives the switches "" and "X".
        /// </summary>
        public static List<fieldCode> parseFieldCodeStringToList(string inputCodeString)
        {
            List<fieldCode> newFieldCodeList = new List<fieldCode>();
            var majorCode = "";
            foreach (var fieldCodeString in inputCodeString.ToUpper().TrimEnd(' ').Split(' '))
            {

                bool breakLine_ = false;

                var switchCodeList = fieldCodeString.Split('/');
                majorCode = switchCodeList[0].ToString();
                breakLine_ = checkIfBreakLine(majorCode);

                List<codeSwitch> listCodeSwitch = new List<codeSwitch>();
                if (switchCodeList.GetLength(0) > 1)
                {
                    for (int i = 1; i < switchCodeList.GetLength(0); i++)
                    {
                        listCodeSwitch.Add(new codeSwitch
                        {
                            code = switchCodeList[i].ToString()
                        });
                    }
                }


                newFieldCodeList.Add(new fieldCode
                {
                    majorCode = majorCode,
                    codeSwitchList = listCodeSwitch,
                    isBreakLine = breakLine_
                });
            }

            return newFieldCodeList;
        }

        /// <summary>
        /// Rebuilds text from records: majorCode, then "/code" per switch, then a space after every
        /// record, so a non-empty list always ends with a space and an empty list gives an empty
        /// string. Example: PS with switch RGB1 and LS with none give "PS/RGB1 LS ".
        /// parseFieldCodeStringToList trims that trailing space and splits the result back into the
        /// same two records.
        /// </summary>
        public static string parseFieldCodeListToString(List<fieldCode> fieldCodeList)
        {
            string returnString = "";
            foreach (fieldCode fieldCodeThis in fieldCodeList)
            {
                returnString = returnString + fieldCodeThis.majorCode;
                foreach (codeSwitch switchCode in fieldCodeThis.codeSwitchList)
                {
                    returnString = returnString + "/";
                    returnString = returnString + switchCode.code;
                }
                returnString = returnString + " ";
            }
            return returnString;
        }

        /// <summary>
        /// Returns true for a break-line code and false for a single-point code. Only the first
        /// four characters count: the code is upper-cased and padded with spaces to at least four,
        /// and it is a single-point code when any listed entry occurs anywhere inside those four
        /// characters. Failing that, the exact text "L" also counts as single-point; that test is
        /// case-sensitive and uses the unpadded input.
        /// </summary>
        public static bool checkIfBreakLine(string featureCodeString)
        {
            var breakLinesList = new List<string>();
            breakLinesList.Add("LS");
            breakLinesList.Add("PK");
            breakLinesList.Add("PZ");
            breakLinesList.Add("PG");
            breakLinesList.Add("PGA");
            breakLinesList.Add("PGA");
            breakLinesList.Add("PHS");
            breakLinesList.Add("PW");
            breakLinesList.Add("PGMC");
            breakLinesList.Add("PI");
            breakLinesList.Add("PH");
            breakLinesList.Add("PP");
            breakLinesList.Add("PP");
            breakLinesList.Add("PR");
            breakLinesList.Add("PS");
            breakLinesList.Add("PD");
            breakLinesList.Add("PB");
            breakLinesList.Add("PIB");
            breakLinesList.Add("NULL");
            breakLinesList.Add("LE");
            breakLinesList.Add("PC");
            breakLinesList.Add("PCTV");
            breakLinesList.Add("PFL");
            breakLinesList.Add("PSP");
            breakLinesList.Add("BOL");

            breakLinesList.Add("PBA");
            breakLinesList.Add("PBH");
            breakLinesList.Add("PBIN");
            breakLinesList.Add("PCO");
            breakLinesList.Add("PCU");
            breakLinesList.Add("PDE");
            breakLinesList.Add("PEB");
            breakLinesList.Add("PEP");
            breakLinesList.Add("PER");
            breakLinesList.Add("PES");
            breakLinesList.Add("PFH");
            breakLinesList.Add("PGR");
            breakLinesList.Add("PGS");
            breakLinesList.Add("PGL");
            breakLinesList.Add("PGU");
            breakLinesList.Add("PGV");
            breakLinesList.Add("PHT");
            breakLinesList.Add("PIC");
            breakLinesList.Add("PINV");
            breakLinesList.Add("PIR");
            breakLinesList.Add("PIS");
            breakLinesList.Add("PIT");
            breakLinesList.Add("PL");
            breakLinesList.Add("PLP");
            breakLinesList.Add("PMA");
            breakLinesList.Add("PMR");
            breakLinesList.Add("PMS");
            breakLinesList.Add("PMT");
            breakLinesList.Add("PNT");
            breakLinesList.Add("POB");
            breakLinesList.Add("POS");
            breakLinesList.Add("POST");
            breakLinesList.Add("POT");
            breakLinesList.Add("PPY");
            breakLinesList.Add("PRE");
            breakLinesList.Add("PRG");
            breakLinesList.Add("PSC");
            breakLinesList.Add("PSE");
            breakLinesList.Add("PSL");
            breakLinesList.Add("PSN");
            breakLinesList.Add("PSS");
            breakLinesList.Add("PSV");
            breakLinesList.Add("PT");
            breakLinesList.Add("PT1");
            breakLinesList.Add("PT2");
            breakLinesList.Add("PT3");
            breakLinesList.Add("PTB");
            breakLinesList.Add("PTM");
            breakLinesList.Add("PTNL");
            breakLinesList.Add("PTP");
            breakLinesList.Add("PTR");
            breakLinesList.Add("PTS");
            breakLinesList.Add("PWM");
            breakLinesList.Add("PWR");
            breakLinesList.Add("PWS");
            breakLinesList.Add("PRS");
            breakLinesList.Add("PMK");
            // Any receives the four-character string's Contains as its predicate, so each list
            // entry is tested as a substring of the prefix. Examples: "PS1" pads to "PS1 ",
            // contains PS and returns false; "KERB" contains no entry and returns true; "XPSX"
            // also returns false because PS appears inside it.
            bool singlePoint = breakLinesList.Any((featureCodeString.ToUpper() + "        ").Substring(0, 4).Contains);
            if (singlePoint == false)
            {
                singlePoint = featureCodeString.Equals("L");
            }

            return !singlePoint;
        }

        /// <summary>
        /// Builds one line per point, numbered from 0, in the comma layout GPFFiletoGPFLayer reads:
        /// number, quoted code PS, X, Y, Z and an empty quoted note. Numbers are formatted with the
        /// current culture, which double.Parse in the reader also uses.
        /// </summary>
        public static void exportVectorListToGPF(ref List<nrgVector3> points, string filename)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");
            int pointNumber = 0;
            foreach (nrgVector3 model_point in points)
            {
                gpfString.Append(pointNumber);
                gpfString.Append(",\"");
                gpfString.Append("PS");
                gpfString.Append("\",");
                gpfString.Append(model_point.X);
                gpfString.Append(",");
                gpfString.Append(model_point.Y);
                gpfString.Append(",");
                gpfString.Append(model_point.Z);
                gpfString.Append(",\"");
                gpfString.Append("");
                gpfString.AppendLine("\"");
                pointNumber = pointNumber + 1;
            }
        }

        /// <summary>
        /// Crossing-number test: each edge, from the previous vertex (the last one for index 0) to
        /// the current vertex, is shifted so checkPoint is the origin, and counts when it crosses
        /// the positive east half of the line north = 0. An odd count means inside. The polygon is
        /// closed implicitly, and a repeated closing vertex adds a zero-length edge that never
        /// counts. Fewer than two vertices gives false.
        /// </summary>
        public static bool inPoly2(List<nrgVector3> polyPoints, nrgVector3 checkPoint)
        {
            bool returnValue = false;
            int currentPoint = 0;
            int nextPoint = 0;
            double east1 = 0;
            double north1 = 0;
            double east2 = 0;
            double north2 = 0;
            int count = 0;
            int pointCount = polyPoints.Count;
            if (pointCount < 2)
                return false;

            count = 0;
            nextPoint = 0;

            for (; nextPoint < pointCount; nextPoint++)
            {
                currentPoint = nextPoint - 1;
                if (currentPoint == -1)
                    currentPoint = pointCount - 1;
                east1 = polyPoints[currentPoint].X - checkPoint.X;
                north1 = polyPoints[currentPoint].Y - checkPoint.Y;
                east2 = polyPoints[nextPoint].X - checkPoint.X;
                north2 = polyPoints[nextPoint].Y - checkPoint.Y;
                // Only an exact vertex hit is short-circuited; a point lying on an edge between
                // vertices gets no such shortcut and can come out either way.
                if (east1 == 0 && north1 == 0)
                    return true;  // point is on one of the polygon points
                if (east2 == 0 && north2 == 0)
                    return true;  // point is on one of the polygon points
                // The half-open test, one end strictly above 0 and the other at or below, counts a
                // vertex lying exactly on the ray once rather than twice, and guarantees north1
                // differs from north2, so the division cannot be by zero.
                if (north2 > 0 && north1 <= 0)
                {
                    // The quotient is the east offset where the edge meets north = 0. Example:
                    // square (0,0), (2,0), (2,2), (0,2) and point (1,1) give offsets (-1,-1),
                    // (1,-1), (1,1), (-1,1); only the edge from (1,-1) to (1,1) crosses, at east
                    // 1, and the closing edge crosses at east -1, so the count is 1 and the point
                    // is inside.
                    if (((east2 * north1) - (east1 * north2)) / (north1 - north2) > 0)
                        count = count + 1;
                }
                if (north1 > 0 && north2 <= 0)
                {
                    if (((east2 * north1) - (east1 * north2)) / (north1 - north2) > 0)
                        count = count + 1;
                }
            }
            if (count % 2 == 1)
            {
                returnValue = true;
            }
            else { returnValue = false; }

            return returnValue;
        }

        /// <summary>
        /// Same crossing-number test as inPoly2, with the point passed as separate X and Y.
        /// </summary>
        public static bool inPoly3(List<nrgVector3> polyPoints, double X, double Y)
        {
            bool returnValue = false;
            int lastPoint = 0;
            int thisPoint = 0;
            double EU1 = 0;
            double NO1 = 0;
            double EU2 = 0;
            double NO2 = 0;
            int count = 0;
            int NoPoints = polyPoints.Count;
            if (NoPoints < 2)
                return false;

            count = 0;
            thisPoint = 0;

            for (; thisPoint < NoPoints; thisPoint++)
            {
                lastPoint = thisPoint - 1;
                if (lastPoint == -1)
                    lastPoint = NoPoints - 1;
                EU1 = polyPoints[lastPoint].X - X;
                NO1 = polyPoints[lastPoint].Y - Y;
                EU2 = polyPoints[thisPoint].X - X;
                NO2 = polyPoints[thisPoint].Y - Y;
                if (EU1 == 0 && NO1 == 0)
                    return true;  // point is on one of the polygon points
                if (EU2 == 0 && NO2 == 0)
                    return true;  // point is on one of the polygon points
                if (NO2 > 0 && NO1 <= 0)
                {
                    if (((EU2 * NO1) - (EU1 * NO2)) / (NO1 - NO2) > 0)
                        count = count + 1;
                }
                if (NO1 > 0 && NO2 <= 0)
                {
                    if (((EU2 * NO1) - (EU1 * NO2)) / (NO1 - NO2) > 0)
                        count = count + 1;
                }
            }
            if (count % 2 == 1)
            {
                returnValue = true;  // point is in polygon
            }
            else { returnValue = false; }

            return returnValue;
        }

        /// <summary>
        /// Same crossing-number test, matching inPoly2 step for step.
        /// </summary>
        public static bool inPoly3(List<nrgVector3> polyPoints, nrgVector3 checkPoint)
        {
            bool returnValue = false;
            int lastPoint = 0;
            int thisPoint = 0;
            double EU1 = 0;
            double NO1 = 0;
            double EU2 = 0;
            double NO2 = 0;
            int count = 0;
            int NoPoints = polyPoints.Count;
            if (NoPoints < 2)
                return false;  // shouldnt happen

            count = 0;
            thisPoint = 0;

            for (; thisPoint < NoPoints; thisPoint++)
            {               
                lastPoint = thisPoint - 1;
                if (lastPoint == -1)
                    lastPoint = NoPoints - 1;
                EU1 = polyPoints[lastPoint].X - checkPoint.X;
                NO1 = polyPoints[lastPoint].Y - checkPoint.Y;
                EU2 = polyPoints[thisPoint].X - checkPoint.X;
                NO2 = polyPoints[thisPoint].Y - checkPoint.Y;
                if (EU1 == 0 && NO1 == 0)
                    return true;  // point is on one of the polygon points
                if (EU2 == 0 && NO2 == 0)
                    return true;  // point is on one of the polygon points
                if (NO2 > 0 && NO1 <= 0)
                {
                    if (((EU2 * NO1) - (EU1 * NO2)) / (NO1 - NO2) > 0)
                        count = count + 1;
                }
                if (NO1 > 0 && NO2 <= 0)
                {                  
                    if (((EU2 * NO1) - (EU1 * NO2)) / (NO1 - NO2) > 0)
                        count = count + 1;
                }           
            }
            if (count % 2 == 1)
            {
                returnValue = true;
            }
            else { returnValue = false; }
            return returnValue;
        }

        /// <summary>
        /// Reassembles four bytes into an Int32 in BitConverter's machine byte order and divides by
        /// 10000, undoing colourFloatToByte. Example: the bytes colourFloatToByte makes from 1.2345
        /// hold 12345, which comes back as 1.2345; digits past the fourth decimal were already cut
        /// off by the encoder's int cast.
        /// </summary>
        public static float colourByteToFloat(byte byte1, byte byte2, byte byte3, byte byte4)
        {
            var myInt = (float)BitConverter.ToInt32(new byte[4] { byte1, byte2, byte3, byte4 }, 0);
            myInt = myInt / 10000;
            return myInt;
        }

        /// <summary>
        /// Maps a world coordinate to integer pixels. X and Z are offset from the bounds minimum
        /// and scaled; Y is measured down from the top, so maxY maps to row 0 and minY to row (maxY
        /// - minY) * scale. Example: minX 100, minY 200, maxY 300, scale 2, point (110, 250): x =
        /// 220 - 200 = 20, y = 200 - (500 - 400) = 100. Math.Round rounds halves to the nearest
        /// even integer.
        /// </summary>
        public static intVertex coordToPixel(nrgVector3 inputCoord, nrgVector3Bounds coordBounds, float scale)
        {
            var pixel = new intVertex();

            double maxY = (coordBounds.maxY - coordBounds.minY) * scale;

            int x = (int)Math.Round(inputCoord.X * scale - (coordBounds.minX * scale));
            int y = (int)Math.Round(maxY - (inputCoord.Y * scale - (coordBounds.minY * scale)));
            int z = (int)Math.Round(inputCoord.Z * scale - (coordBounds.minZ * scale));

            pixel.X = x;
            pixel.Y = y;
            pixel.Z = z;

            return pixel;

        }

        /// <summary>
        /// Reverse of coordToPixel, exact apart from the rounding done there: each value is shifted
        /// back by the scaled minimum and divided by scale, with Y flipped back. The pixel (20,
        /// 100) from that example gives X (20 + 200) / 2 = 110 and Y (200 - 100 + 400) / 2 = 250. A
        /// scale of 0 gives non-finite results.
        /// </summary>
        public static nrgVector3 pixeltoCoord(intVertex inputCoord, nrgVector3Bounds coordBounds, float scale)
        {
            var coordinate = new nrgVector3();

            double maxY = (coordBounds.maxY - coordBounds.minY) * scale;

            double x = (inputCoord.X + (coordBounds.minX * scale)) / scale;
            double y = (maxY - (inputCoord.Y) + (coordBounds.minY * scale)) / scale;
            double z = (inputCoord.Z + (coordBounds.minZ * scale)) / scale;

            coordinate.X = x;
            coordinate.Y = y;
            coordinate.Z = z;

            return coordinate;
        }

        /// <summary>
        /// Linear rescale of s from a1..a2 onto b1..b2; values outside the source range extrapolate
        /// rather than clamp, and a1 equal to a2 divides by zero, giving Infinity or NaN. Example:
        /// map(5, 0, 10, 100, 200) = 100 + 5 * 100 / 10 = 150.
        /// </summary>
        public static double map(double s, double a1, double a2, double b1, double b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }

        /// <summary>
        /// Fixed-point encoding with four decimals: the value times 10000, truncated toward zero by
        /// the int cast, in BitConverter's byte order. Values whose scaled size exceeds the int
        /// range cannot be held.
        /// </summary>
        public static byte[] colourFloatToByte(float inputNumber)
        {
            var returnByte = BitConverter.GetBytes((int)(inputNumber * 10000.0));
            return returnByte;
        }

        /// <summary>
        /// Lays out a text record: a header line, a line of source pairs x1,y1 separated by ';', a
        /// line of destination pairs x2,y2 in the same order, then shiftX, shiftY, rotation and
        /// scale one per line. Both lines follow list order, so the n-th source pair belongs with
        /// the n-th destination pair.
        /// </summary>
        public static void saveTransformationData(ref transformationData tData, string file)
        {
            StringBuilder sb = new StringBuilder();
            // header
            sb.AppendLine(";Transformation File V1");

            // source points
            foreach (eastNorthTransform pointGroup in tData.pointList)
            {
                sb.Append(pointGroup.x1);
                sb.Append(",");
                sb.Append(pointGroup.y1);
                sb.Append(";");
            }
            // Takes off the ';' written after the last pair so the separator only sits between
            // pairs.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine("");


            // destination points
            foreach (eastNorthTransform pointGroup in tData.pointList)
            {
                sb.Append(pointGroup.x2);
                sb.Append(",");
                sb.Append(pointGroup.y2);
                sb.Append(";");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine("");


            // footer
            sb.AppendLine(tData.shiftX.ToString());
            sb.AppendLine(tData.shiftY.ToString());
            sb.AppendLine(tData.rotation.ToString());
            sb.AppendLine(tData.scale.ToString());
        }

        /// <summary>
        /// Strips leading repeats of searchChar one character at a time and stops at the first
        /// different one. Each step compares a one-character substring with searchChar, so a
        /// searchChar longer than one character never matches and the text comes back unchanged.
        /// Example: ("000123", "0") gives "123"; ("000", "0") gives an empty string.
        /// </summary>
        public static string removePrefix(string source, string searchChar)
        {
            bool foundCharacter = false;
            string modifiedString = source;
            while (foundCharacter == false && modifiedString.Length > 0)
            {
                if (modifiedString.Substring(0, 1).Equals(searchChar))
                {
                    modifiedString = modifiedString.Substring(1, modifiedString.Length - 1);
                }
                else
                {
                    foundCharacter = true;
                }
            }
            return modifiedString;
        }

        /// <summary>
        /// Creates an array of the same element type with the new sizes and copies the first
        /// min(old, new) elements in flat row-major order. Multi-dimensional elements keep their
        /// linear position, not their indices: resizing 2x3 to 2x4 moves old [1,0], flat index 3,
        /// to new [0,3]. A newSizes length different from the rank throws ArgumentException.
        /// </summary>
        public static Array ResizeArray(Array arr, int[] newSizes)
        {
            if (newSizes.Length != arr.Rank)
                throw new ArgumentException("arr must have the same number of dimensions " +
                                            "as there are elements in newSizes", "newSizes");

            var temp = Array.CreateInstance(arr.GetType().GetElementType(), newSizes);
            int length = arr.Length <= temp.Length ? arr.Length : temp.Length;
            Array.ConstrainedCopy(arr, 0, temp, 0, length);
            return temp;
        }

        /// <summary>
        /// Same packing and clamping as the three-int RGBtoInt, taking the channels from the
        /// colour's r, g and b.
        /// </summary>
        public static int RGBtoInt(RGBColor inputColour)
        {
            int r = inputColour.b;
            int g = inputColour.g;
            int b = inputColour.r;

            if (r < 0)
                r = 0;
            if (g < 0)
                g = 0;
            if (b < 0)
                b = 0;

            int val = (((r << 8) + g) << 8) + b;
            return val;
        }

        public static string loadFileDialog(string fileExtension, string path)
        {
            return "";
        }

        public static string loadFileDialog(string fileExtension)
        {
            return "";
        }

        public static string saveFileDialog(string fileExtension, string path)
        {
            return "NOFILE";
        }

        /// <summary>
        /// Builds a header row and one comma-joined row per report; fields are not quoted, so a
        /// surfaceName holding a comma adds a column.
        /// </summary>
        public static void exportVolumeCSV(List<volumeReport> volumeList)
        {

            var csvString = new StringBuilder();
            csvString.AppendLine("Surface ID"+","+ "Surface Name" + "," +"Cut Volume"+ "," + "Fil Volume");

            foreach (volumeReport item in volumeList)
            {
                csvString.AppendLine(item.surfaceID + "," + item.surfaceName + "," + item.cutVolume + "," + item.fillVolume);
            }

            saveFileDialog("csv", "").Contains("NOFILE");
        }

        /// <summary>
        /// Builds lines of the form "Point n, PL,X,Y,Z": the number is prefixed with "Point", the
        /// code is unquoted and there is no note field.
        /// </summary>
        public static void exportVector3ListToGPF(string filename,ref List<nrgVector3> pointList)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            foreach (nrgVector3 newPoint in pointList)
            {
                gpfString.AppendLine("Point " + pointCount + ", PL," + newPoint.X + "," + newPoint.Y + "," + newPoint.Z);

                pointCount = pointCount + 1;
            }
        }

        /// <summary>
        /// Same line layout as the overload above.
        /// </summary>
        public static void exportVector3ListToGPF(ref List<nrgVector3> pointList)
        {

            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            foreach (nrgVector3 newPoint in pointList)
            {
                gpfString.AppendLine("Point " + pointCount + ", PL," + newPoint.X + "," + newPoint.Y + "," + newPoint.Z);

                pointCount = pointCount + 1;
            }

            saveFileDialog("gpf", "").Contains("NOFILE");
        }

        /// <summary>
        /// Each line carries the point's colour, packed by RGBtoInt, as a /RGB switch in the code
        /// field, e.g. "Point 0, /RGB33023, 1,2,3". pointCount always equals i here.
        /// </summary>
        public static void exportFullPointCloudGPF(string filename, ref List<pointCloudPoint> pcData)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            for (int i = 0; i < pcData.Count; i++)
            {
                var codedColour = RGBtoInt(pcData[i].CodedColour).ToString();
                gpfString.AppendLine("Point " + pointCount + ", /RGB" + codedColour + ", " + pcData[i].coord.X + "," + pcData[i].coord.Y + "," + pcData[i].coord.Z);

                pointCount = pointCount + 1;
            }
        }

        /// <summary>
        /// A non-empty prefix is written followed by '/', and "/RGB" adds its own slash, so prefix
        /// PS gives the code field "PS//RGB…"; an empty prefix gives "/RGB…" as in the overload
        /// without one.
        /// </summary>
        public static void exportFullPointCloudGPF(string filename, ref List<pointCloudPoint> pcData,string prefix)
        {

            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            string prefixEdit = "";
            if (prefix.Length > 0)
            {
                prefixEdit = prefix + "/";
            }
            for (int i = 0; i < pcData.Count; i++)
            {
                var codedColour = RGBtoInt(pcData[i].CodedColour).ToString();
                gpfString.AppendLine("Point " + pointCount + ", " + prefixEdit + "/RGB" + codedColour + ", " + pcData[i].coord.X + "," + pcData[i].coord.Y + "," + pcData[i].coord.Z);

                pointCount = pointCount + 1;
            }
        }

        public static bool fileExist(string filename)
        {
            return true;

        }

        public static void exportPointCloudListToGPF(string filename, ref List<pointCloudPoint> pcData)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            for (int i = 0; i < pcData.Count; i++)
            {
                var codedColour = RGBtoInt(pcData[i].CodedColour).ToString();

                gpfString.AppendLine("Point " + pointCount + ", /RGB" + codedColour + ", " + pcData[i].coord.X + "," + pcData[i].coord.Y + "," + pcData[i].coord.Z);

                pointCount = pointCount + 1;
            }
        }

        /// <summary>
        /// Same line as the prefixed exportFullPointCloudGPF except that no space follows the comma
        /// after the point number.
        /// </summary>
        public static void exportPointCloudListToGPF(string filename, ref List<pointCloudPoint> pcData, string prefix)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            string prefixEdit = "";
            if (prefix.Length > 0)
            {
                prefixEdit = prefix + "/";
            }
            for (int i = 0; i < pcData.Count; i++)
            {
                var codedColour = RGBtoInt(pcData[i].CodedColour).ToString();

                gpfString.AppendLine("Point " + pointCount + "," + prefixEdit + "/RGB" + codedColour + ", " + pcData[i].coord.X + "," + pcData[i].coord.Y + "," + pcData[i].coord.Z);

                pointCount = pointCount + 1;
            }
        }

        public static void exportPointCloudListHeightMapToGPF(string filename, ref List<pointCloudPoint> pcData, ref pointCloud mainPC, string prefix)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            string prefixEdit = "";
            if (prefix.Length > 0)
            {
                prefixEdit = prefix + "/";
            }
            for (int i = 0; i < pcData.Count; i++)
            {
                pointCount = pointCount + 1;
            }
        }

        /// <summary>
        /// Walks outputPointIndexList instead of points. An entry other than -1 indexes
        /// pcData.points and produces a line; a -1 entry writes nothing but still advances
        /// pointCount, so each written number is the entry's position in outputPointIndexList.
        /// Example: entries [4, -1, 7] give lines numbered 0 and 2 for points 4 and 7.
        /// </summary>
        public static void exportPointCloudListToGPF(string filename, ref pointCloud pcData, string prefix)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            string prefixEdit = "";
            if (prefix.Length > 0)
            {
                prefixEdit = prefix + "/";
            }
            for (int i = 0; i < pcData.outputPointIndexList.Count; i++)
            {
                if (pcData.outputPointIndexList[i] != -1)
                {
                    var codedColour = RGBtoInt(pcData.points[pcData.outputPointIndexList[i]].CodedColour).ToString();
                    gpfString.AppendLine("Point " + pointCount + ", " + prefixEdit + "/RGB" + codedColour + ", " + pcData.points[pcData.outputPointIndexList[i]].coord.X + "," + pcData.points[pcData.outputPointIndexList[i]].coord.Y + "," + pcData.points[pcData.outputPointIndexList[i]].coord.Z);

                    pointCount = pointCount + 1;
                }
                else
                {
                    pointCount = pointCount + 1;
                    // no point, its a TTM file?
                }
            }
        }

        public static void exportPointCloudListHeightMapToGPF(string filename, ref pointCloud pcData, string prefix)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            string prefixEdit = "";
            if (prefix.Length > 0)
            {
                prefixEdit = prefix + "/";
            }
            for (int i = 0; i < pcData.outputPointIndexList.Count; i++)
            {

                if (pcData.outputPointIndexList[i] != -1)
                {

                    pointCount = pointCount + 1;
                }
                else
                {
                    pointCount = pointCount + 1;
                    // no point, its a TTM file?
                }
            }
        }

        /// <summary>
        /// Same walk over outputPointIndexList as the prefixed overload, with the code field
        /// holding only the /RGB switch.
        /// </summary>
        public static void exportPointCloudListToGPF(string filename, ref pointCloud pcData)
        {

            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            for (int i = 0; i < pcData.outputPointIndexList.Count; i++)
            {
                if (pcData.outputPointIndexList[i] != -1)
                {
                    var codedColour = RGBtoInt(pcData.points[pcData.outputPointIndexList[i]].CodedColour).ToString();
                    gpfString.AppendLine("Point " + pointCount + ", /RGB" + codedColour + ", " + pcData.points[pcData.outputPointIndexList[i]].coord.X + "," + pcData.points[pcData.outputPointIndexList[i]].coord.Y + "," + pcData.points[pcData.outputPointIndexList[i]].coord.Z);

                    pointCount = pointCount + 1;
                }
                else
                {
                    pointCount = pointCount + 1;
                    // no point, its a TTM file?
                }
            }
        }

        /// <summary>
        /// Writes every entry of pcData.points in stored order, without consulting
        /// outputPointIndexList.
        /// </summary>
        public static void exportPointIndexListToGPF(string filename, ref pointCloud pcData)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            int pointCount = 0;
            foreach (pointCloudPoint mainPoint in pcData.points)
            {
                var codedColour = RGBtoInt(mainPoint.CodedColour).ToString();

                gpfString.AppendLine("Point " + pointCount + ", /RGB" + codedColour + ", " + mainPoint.coord.X + "," + mainPoint.coord.Y + "," + mainPoint.coord.Z);

                pointCount = pointCount + 1;
            }
        }
        /// <summary>
        /// Emits a line per grid cell whose Z is not exactly 0, so 0 stands for an empty cell;
        /// inputListX and inputListY must be at least as large as inputListZ in both dimensions.
        /// Each line is numbered x + y and coded PL.
        /// </summary>
        public static void exportPointCloudGridToGPF(double[,] inputListX, double[,] inputListY, double[,] inputListZ)
        {
            var gpfString = new StringBuilder();
            gpfString.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");

            for (int x = 0; x < inputListZ.GetLength(0); x++)
            {
                for (int y = 0; y < inputListZ.GetLength(1); y++)
                {
                    if (inputListZ[x, y] != 0)
                    {
                        gpfString.AppendLine((x + y) + ",PL," + inputListX[x, y] + "," + inputListY[x, y] + "," + inputListZ[x, y]);
                    }
                }
            }

            saveFileDialog("gpf", "").Contains("NOFILE");
        }

        /// <summary>
        /// Splits a flat index into firstDim, the position within a row of length increment, and
        /// secondDim, the row. Example: LongIndex 25, increment 10 gives secondDim 2 and firstDim
        /// 5. A negative index always gives secondDim -1, so -3 maps to firstDim 7 while -13 gives
        /// firstDim -3. An increment of 0 reaches the integer division and throws
        /// DivideByZeroException.
        /// </summary>
        public static void ConvertLongArrayIndex(int LongIndex, short increment, ref short firstDim, ref short secondDim)
        {
            firstDim = 0;
            secondDim = 0;
            if (LongIndex < increment && LongIndex > (-1))
            { 
                firstDim = (short)LongIndex;
                secondDim = 0;
            }
            else
            {
                float TempIndex = 0;
                float moreDims;                
                // Both operands are integers, so this is integer division and the float only
                // receives the truncated quotient.
                moreDims = LongIndex / increment;
                if (LongIndex < 0)
                {
                    secondDim = (short)(secondDim - 1);
                }
                else
                {
                    secondDim = (short)moreDims;
                }               
                TempIndex = (float)(LongIndex - (secondDim * increment));
                firstDim = (short)TempIndex;
            }
        }

        /// <summary>
        /// Straight-line distance using all three axes.
        /// </summary>
        public static double get3DLengthBetweenXYZ(nrgVector3 pt1, nrgVector3 pt2)
        {
            double X1 = pt1.X;
            double Y1 = pt1.Y;
            double Z1 = pt1.Z;

            double X2 = pt2.X;
            double Y2 = pt2.Y;
            double Z2 = pt2.Z;

            double dZ = Z2 - Z1;
            double dX = X2 - X1;
            double dY = Y2 - Y1;
            double returnValue = Math.Sqrt((Math.Pow(dZ, 2) + Math.Pow(dX, 2) + Math.Pow(dY, 2)));
            return returnValue;
        }

        /// <summary>
        /// Plan distance: the Z difference does not affect the result.
        /// </summary>
        public static double get2DLengthBetweenXYZ(nrgVector3 pt1, nrgVector3 pt2)
        {
            double X1 = pt1.X;
            double Y1 = pt1.Y;
            double Z1 = pt1.Z;

            double X2 = pt2.X;
            double Y2 = pt2.Y;
            double Z2 = pt2.Z;

            double dZ = Z2 - Z1;
            double dX = X2 - X1;
            double dY = Y2 - Y1;

            double returnValue = Math.Sqrt((Math.Pow(dX, 2) + Math.Pow(dY, 2)));
            return returnValue;
        }
        /// <summary>
        /// Plan distance in one expression; gives the same result as get2DLengthBetweenXYZ.
        /// </summary>
        public static double get2DLengthBetweenVector3andXYZ(nrgVector3 pt1, nrgVector3 pt2)
        {
            return Math.Sqrt((Math.Pow(pt2.X - pt1.X, 2) + Math.Pow(pt2.Y - pt1.Y, 2)));
        }
        /// <summary>
        /// 3D distance between two nrgVertex values; getLevelFromLineKnownPoints uses it as the
        /// line's length.
        /// </summary>
        public static double get3DLengthBetweenVertex(nrgVertex pt1, nrgVertex pt2)
        {
            double X1 = pt1.X;
            double Y1 = pt1.Y;
            double Z1 = pt1.Z;

            double X2 = pt2.X;
            double Y2 = pt2.Y;
            double Z2 = pt2.Z;

            double dZ = Z2 - Z1;
            double dX = X2 - X1;
            double dY = Y2 - Y1;
            double returnValue = Math.Sqrt((Math.Pow(dZ, 2) + Math.Pow(dX, 2) + Math.Pow(dY, 2)));
            return returnValue;
        }

        /// <summary>
        /// Returns a - b brought towards 0..2π by at most one subtraction and one addition, so a
        /// difference of more than one extra turn is not fully reduced, and exactly 2π stays 2π.
        /// Example: a 0.5, b 1.0 gives -0.5 + 2π ≈ 5.783. coordsOnCurve calls it with b = 0 to fold
        /// a single angle.
        /// </summary>
        public static double FNAngle(double a, double b)
        {
            double angle = 0;
            double twopi = Math.PI * 2;
            angle = a - b;
            if (angle > twopi) { angle = angle - twopi; }
            if (angle < 0) { angle = angle + twopi; }

            return (angle);
        }

        /// <summary>
        /// Like FNAngle, then reflects anything over π, giving the unsigned angle between two
        /// directions in 0..π. Example: 0.1 and 6.2 give -6.1 + 2π ≈ 0.183, the short way round.
        /// </summary>
        public static double FnSmallAngle(double A, double b)
        {
            double a = 0;
            double twopi = Math.PI * 2;
            a = A - b;
            if (a > twopi) { a = a - twopi; }
            if (a < 0) { a = a + twopi; }
            if (a > Math.PI) { a = twopi - a; }

            return (a);
        }

        /// <summary>
        /// Rotates about (originX, originY) with the sine terms signed so a positive angle turns
        /// clockwise in an X-east, Y-north frame. Example: (1, 0) about (0, 0) by π/2 gives X = 0,
        /// Y = -1, turning east to south. Z of the result is not set here.
        /// </summary>
        public static nrgVector3 rotateXYClockWiseAroundOrigin(double x, double y, double clockWiseAngle, double originX, double originY)
        {
            var newPoint = new nrgVector3();
            newPoint.X = (double)(originX + Math.Cos(clockWiseAngle) * (x - originX) + Math.Sin(clockWiseAngle) * (y - originY));
            newPoint.Y = (double)(originY - Math.Sin(clockWiseAngle) * (x - originX) + Math.Cos(clockWiseAngle) * (y - originY));
            
            return newPoint;
        }

        /// <summary>
        /// Bearing from (Eocc, Nocc) to (er, nr) in radians, clockwise from +Y, in 0..2π. A zero
        /// north difference is special-cased as due east (π/2) or west (3π/2), and coincident
        /// points also return π/2. Otherwise atan(a / b) is shifted by -π, restored when b &gt; 0,
        /// and wrapped when negative. Example: a = -1, b = -1: atan(1) - π ≈ -2.356, plus 2π gives
        /// 3.927, i.e. 225°.
        /// </summary>
        public static double RPC(double Eocc, double Nocc, double er, double nr)
        {
            double a, b;
            double returnValue = 0;
            a = er - Eocc;
            b = nr - Nocc;

            // not vertical
            bool notVertical = true;
            if (b == 0 & a >= 0) { returnValue = Math.PI / 2; notVertical = false; }
            if (b == 0 & a < 0) { returnValue = 3 * Math.PI / 2; notVertical = false; }
            if (notVertical)
            {
                returnValue = Math.Atan(a / b) - Math.PI;
                if (b > 0) { returnValue = returnValue + Math.PI; }
                if (returnValue < 0) { returnValue = returnValue + 2 * Math.PI; }
            }

            return returnValue;
        }

        /// <summary>
        /// Bearing as in the other RPC plus plan distance divided by scaleFactor, where zero or
        /// negative factors become 1. Example: (0,0) to (3,4) gives brg ≈ 0.6435 and dist 5. PRC
        /// multiplies by the same factor, so RPC followed by PRC with one factor returns to the
        /// target point.
        /// </summary>
        public static void RPC(double Eocc, double Nocc, double er, double nr, ref double brg, ref double dist, double scaleFactor)
        {
            if (scaleFactor <= 0)
                scaleFactor = 1;
            double a = er - Eocc;
            double b = nr - Nocc;
            bool notVertical = true;
            if (b == 0 & a >= 0) { brg = Math.PI / 2; notVertical = false; }
            if (b == 0 & a < 0) { brg = 3 * Math.PI / 2; notVertical = false; }
            if (notVertical)
            {
                brg = Math.Atan(a / b) - Math.PI;
                if (b > 0) { brg = brg + Math.PI; }
                if (brg < 0) { brg = brg + 2 * Math.PI; }
            }
            dist = (double)Math.Sqrt((a * a) + (b * b));
            dist = dist / scaleFactor;
        }

        /// <summary>
        /// Straight-line interpolation, or extrapolation, of Y at X3 through (X1, Y1) and (X2, Y2).
        /// With X1 equal to X2 there is no slope and the mean of Y1 and Y2 is returned. Example:
        /// (0, 10), (10, 20) at X3 = 2.5 gives 10 + 10 * 2.5 / 10 = 12.5.
        /// </summary>
        public static double FNInterpolateY(double X1, double Y1, double X2, double Y2, double X3)
        {
            double Y = 0;
            double XR1 = X2 - X1;
            double XR2 = X3 - X1;
            double YR1 = Y2 - Y1;
            if (XR1 == 0) // vertical line
            {
                Y = (Y1 + Y2) / 2;
                return Y;
            }
            else
            {
                Y = Y1 + YR1 * XR2 / XR1;
                return Y;
            }
        }

        /// <summary>
        /// Fixed absolute tolerance of 0.001 with a strict comparison; Intersect3DLines uses it to
        /// detect parallel lines.
        /// </summary>
        public static bool FNEquals(double A, double b)
        {
            return (Math.Abs(A - b) < 0.001);
        }

        /// <summary>
        /// As FNEquals with the tolerance supplied; IntersectTwoBrgLines passes 1e-11 to spot due
        /// east and west bearings.
        /// </summary>
        public static bool FNEquals2(double A, double b, double tol)
        {
            return (Math.Abs(A - b) < tol);
        }


        /// <summary>
        /// Splits the vector from (originX, originY) to (px, py) into a distance along bearing and
        /// an offset across it, positive when the point lies clockwise of the bearing, to the right
        /// when facing along it. Points within 0.001 of the origin give 0 for both. Example:
        /// bearing 0, point 3 east and 4 north of the origin: RPC gives 0.6435 and 5, so distance =
        /// cos(0.6435) * 5 = 4 and offset = sin(0.6435) * 5 = 3.
        /// </summary>
        public static void distanceAndOffsetFromLine(double originX, double originY, double bearing, double px, double py, ref double distance, ref double offset)
        {
            var resultsBearing = 0.0;
            var resultsDistance = 0.0;
            var angleDiff = 0.0;

            RPC(originX, originY, px, py, ref resultsBearing, ref resultsDistance, 1);

            if (FNDistance(originX, originY, px, py) <= 0.001)
            {
                distance = 0;
                offset = 0;
                return;
            }

            // The difference is not folded into a range; sin and cos give the same values for any
            // whole-turn shift.
            angleDiff = resultsBearing - bearing;
            distance = Math.Cos(angleDiff) * resultsDistance;
            offset = Math.Sin(angleDiff) * resultsDistance;
        }

        /// <summary>
        /// Inverse of RPC: moves dist * scalefactor from (east, north) along brg, clockwise from
        /// +Y. For the four exact cardinal bearings one component is set straight to ±P instead of
        /// through sin or cos; the other still comes from trigonometry. A scalefactor of 0 is
        /// replaced by 1, but negative factors are kept. Example: (0, 0), brg π/2, dist 5 gives
        /// east 5 and north cos(π/2) * 5, about 3e-16.
        /// </summary>
        public static nrgVector2 PRC(double east, double north, double brg, double dist, double scalefactor)
        {
            double P = 0;
            double a, b = 0;
            double er, nr;

            if (scalefactor==0)
            {
                scalefactor = 1;
            }

            P = dist * scalefactor;
            if (brg == (Math.PI / 2)) { a = P; }
            else if (brg == (3 * Math.PI / 2)) { a = -P; }
            else
            {
                a = Math.Sin(brg) * P;
            }
            if (brg == 0) { b = P; }
            else if (brg == Math.PI) { b = -P; }
            else
            {
                b = Math.Cos(brg) * P;
            }
            er = east + a;
            nr = north + b;
            return new nrgVector2 { X = er, Y = nr };
        }

        /// <summary>
        /// Same result as the returning PRC, written into easta and northa.
        /// </summary>
        public static void PRC(double east, double north, double brg, double dist, ref double easta, ref double northa, double scalefactor)
        {
            double P = 0;
            double a, b = 0;
            double er, nr;
            if (scalefactor == 0)
            {
                scalefactor = 1;
            }
            P = dist * scalefactor;
            if (brg == (Math.PI / 2)) { a = P; }
            else if (brg == (3 * Math.PI / 2)) { a = -P; }
            else
            {
                a = Math.Sin(brg) * P;
            }
            if (brg == 0) { b = P; }
            else if (brg == Math.PI) { b = -P; }
            else
            {
                b = Math.Cos(brg) * P;
            }
            er = east + a;
            nr = north + b;
            easta = er;
            northa = nr;
        }

        /// <summary>
        /// Same nearest-by-plan-distance scan as findNearestVector3InList, on each point's coord,
        /// with the same first-wins rule and 0 on an empty list.
        /// </summary>
        public static int findnearestPoint(nrgPoint searchPoint, List<nrgPoint> pointsList, double distanceTolerance = 1)
        {
            var nd = 9999999999.0;
            int foundIndex = 0;

            int index = 0;
            foreach (nrgPoint point in pointsList)
            {
                var dn1 = (double)(searchPoint.coord.X - point.coord.X);
                var dn2 = (double)(searchPoint.coord.Y - point.coord.Y);
                var n = (double)System.Math.Sqrt(dn1 * dn1 + dn2 * dn2);
                if (n < nd)
                {
                    nd = n;
                    foundIndex = index;
                }
                index++;
            }

            return foundIndex;
        }

        /// <summary>
        /// Treats the degree differences as flat plane offsets and returns atan2(lon difference,
        /// lat difference) in degrees: 0 due north, 90 due east, negative for points to the west,
        /// within -180..180.
        /// </summary>
        public static double GetBearing(double lat1, double lon1, double lat2, double lon2)
        {
            var dLon = (double)(lat2 - lat1);
            return Math.Atan2((lon2 - lon1), dLon) * 57.29577951308232;
        }

        
        /// <summary>
        /// Same bearing rule as the four-argument RPC, written as an else-chain;
        /// getNextTriByEdgeIntersection uses it for both the search line and each triangle edge.
        /// </summary>
        public static double rectangularToPolarCoord(double Eocc, double Nocc, double er, double nr)
        {
            double d;  // distance
            double a, b;
            double returnValue = 0;
            a = er - Eocc;
            b = nr - Nocc;
            if (b == 0 & a >= 0) { returnValue = Math.PI / 2; }
            else if (b == 0 & a < 0) { returnValue = 3 * Math.PI / 2; }
            else
            {
                returnValue = Math.Atan(a / b) - Math.PI;
                if (b > 0) { returnValue = returnValue + Math.PI; }
                if (returnValue < 0) { returnValue = returnValue + 2 * Math.PI; }
            }
            d = Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
            return returnValue;
        }

        /// <summary>
        /// Level on the 3D line pt1–pt2 at the plan position of targetPoint. After the
        /// normalisations cancel, the result is pt1.Z + ((tx - x1) / (x2 - x1) + (ty - y1) / (y2 -
        /// y1)) / 2 * (z2 - z1): the mean of the X and Y fractions along the line, applied to the
        /// rise. Example: pt1 (0,0,10), pt2 (10,10,20), target (5,5) give fractions 0.5 and 0.5, so
        /// level 15. A line with no change in X or in Y divides by zero and the result is not
        /// finite.
        /// </summary>
        public static double getLevelFromLineKnownPoints(nrgVertex pt1, nrgVertex pt2, nrgVector3 targetPoint)
        {
            nrgVector3 ab = new nrgVector3
            {
                X = pt2.X - pt1.X,
                Y = pt2.Y - pt1.Y,
                Z = pt2.Z - pt1.Z
            };
            nrgVector3 apB = new nrgVector3
            {
                X = targetPoint.X - pt1.X,
                Y = targetPoint.Y - pt1.Y,
                Z = 0
            };
            double vectorNormalX = Math.Sqrt(ab.X * ab.X + ab.Y * ab.Y + ab.Z * ab.Z);
            double vectorNormalY = Math.Sqrt(ab.X * ab.X + ab.Y * ab.Y + ab.Z * ab.Z);
            double vectorNormalZ = Math.Sqrt(ab.X * ab.X + ab.Y * ab.Y + ab.Z * ab.Z);
            double dist3d = get3DLengthBetweenVertex(pt1, pt2);

            //Normalize
            double normalX = ab.X / vectorNormalX;
            double normalY = ab.Y / vectorNormalY;
            double normalZ = ab.Z / vectorNormalZ;
            nrgVector3 normal = new nrgVector3();
            normal.X = normalX;
            normal.Y = normalY;
            normal.Z = normalZ;

            double XScalar = apB.X / vectorNormalX;
            double YScalar = apB.Y / vectorNormalY;
            double ZScalar = 0;  // not needed since it has no Z value
            nrgVector3 NormalScalar = new nrgVector3();
            NormalScalar.X = XScalar;
            NormalScalar.Y = YScalar;
            NormalScalar.Z = ZScalar;

            double scalar = (XScalar / normalX + YScalar / normalY) / 2 * normalZ;  // average of the X and Y scalars
            double fromZValue = pt1.Z;
            scalar = scalar * dist3d;
            double levelAlongLine = fromZValue + scalar;
            return levelAlongLine;
        }

        /// <summary>
        /// Twice the signed plan area of p1, p2, p3: positive when they run counter-clockwise with
        /// X east and Y north, negative clockwise, 0 when collinear; Z is ignored. Example: (1,0),
        /// (0,1), (0,0) give 1 * 1 - 0 * 0 = 1.
        /// </summary>
        public static double sign(nrgVector3 p1, nrgVector3 p2, nrgVector3 p3)
        {
            return (((p1.X - p3.X) * (p2.Y - p3.Y)) - ((p2.X - p3.X) * (p1.Y - p3.Y)));
        }

        /// <summary>
        /// Level at p's plan position on the plane through the three vertices, from a ratio of
        /// determinants of the offsets. Example: vertices (0,0,0), (1,0,1), (0,1,2), the plane z =
        /// x + 2y, and p (0.5, 0.5): numerator 1.5, denominator 1, level 1.5. Vertices collinear in
        /// plan make the denominator 0 and the result non-finite.
        /// </summary>
        public static double calcLevelOnPlane(nrgVector3 p, nrgVertex p0, nrgVertex p1, nrgVertex p2)
        {
            double EP0 = p.X - p0.X;
            double NP0 = p.Y - p0.Y;

            double EP1 = p.X - p1.X;
            double NP1 = p.Y - p1.Y;

            double EP2 = p.X - p2.X;
            double NP2 = p.Y - p2.Y;

            double Lev0 = p0.Z;
            double Lev1 = p1.Z;
            double Lev2 = p2.Z;

            return (EP0 * NP1 * Lev2 - EP0 * Lev1 * NP2 + NP0 * Lev1 * EP2 - NP0 * EP1 * Lev2 + Lev0 * EP1 * NP2 - Lev0 * NP1 * EP2) /
            ((EP0 * NP1) - (EP0 * NP2) + (NP0 * EP2) - (NP0 * EP1) + (EP1 * NP2) - (NP1 * EP2));

        }

        /// <summary>
        /// Takes one step of a walk along the line from sourcePoint toward targetPoint across the
        /// triangle mesh. The bearing line is intersected with each edge of currentTriangle (P0–P1,
        /// P1–P2, P2–P0, in that order), and the first edge that passes every test gives the
        /// result: the index held in N0, N1 or N2 for that edge. intersectionPoint carries the
        /// previous crossing in and the new one out. -1 means no edge qualified.
        /// </summary>
        public static int getNextTriByEdgeIntersection(nrgVector3 sourcePoint, nrgVector3 targetPoint, ref nrgTriangle[] triangles, ref nrgVertex[] vertices, int targetTriangle, int currentTriangle, int lastTriangle, ref nrgVector3 intersectionPoint, double brg)
        {
            int foundTri = -1;

            var foundinter = false;
            // IntersectTwoBrgLines treats both as unbounded lines, so a hit may lie outside the
            // edge or the search segment; the box tests below limit it to both.
            var sourcePointBrg = IntersectTwoBrgLines(sourcePoint.X, sourcePoint.Y, rectangularToPolarCoord(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y), vertices[triangles[currentTriangle].P0].X, vertices[triangles[currentTriangle].P0].Y, rectangularToPolarCoord(vertices[triangles[currentTriangle].P0].X, vertices[triangles[currentTriangle].P0].Y, vertices[triangles[currentTriangle].P1].X, vertices[triangles[currentTriangle].P1].Y));
            var sourcePointBrg2 = IntersectTwoBrgLines(sourcePoint.X, sourcePoint.Y, rectangularToPolarCoord(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y), vertices[triangles[currentTriangle].P1].X, vertices[triangles[currentTriangle].P1].Y, rectangularToPolarCoord(vertices[triangles[currentTriangle].P1].X, vertices[triangles[currentTriangle].P1].Y, vertices[triangles[currentTriangle].P2].X, vertices[triangles[currentTriangle].P2].Y));
            var sourcePointBrg3 = IntersectTwoBrgLines(sourcePoint.X, sourcePoint.Y, rectangularToPolarCoord(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y), vertices[triangles[currentTriangle].P2].X, vertices[triangles[currentTriangle].P2].Y, rectangularToPolarCoord(vertices[triangles[currentTriangle].P2].X, vertices[triangles[currentTriangle].P2].Y, vertices[triangles[currentTriangle].P0].X, vertices[triangles[currentTriangle].P0].Y));

            // Bearings from the last crossing to each candidate, rounded to 7 decimals. They are
            // compared with brg by ==, so the caller must pass brg rounded the same way; only
            // candidates lying ahead in the search direction can match.
            var newBrg11 = Math.Round(rectangularToPolarCoord(intersectionPoint.X, intersectionPoint.Y, sourcePointBrg.X, sourcePointBrg.Y), 7);
            var newBrg22 = Math.Round(rectangularToPolarCoord(intersectionPoint.X, intersectionPoint.Y, sourcePointBrg2.X, sourcePointBrg2.Y), 7);
            var newBrg33 = Math.Round(rectangularToPolarCoord(intersectionPoint.X, intersectionPoint.Y, sourcePointBrg3.X, sourcePointBrg3.Y), 7);

            // Tolerance 0 makes both box tests inclusive but exact, so the hit must lie within the
            // bounding boxes of the search segment and of the edge.
            bool inBoxBrg = helpers.functionInBox2(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y, sourcePointBrg.X, sourcePointBrg.Y, 0);
            bool inBoxEdge = helpers.functionInBox2(vertices[triangles[currentTriangle].P0].X, vertices[triangles[currentTriangle].P0].Y, vertices[triangles[currentTriangle].P1].X, vertices[triangles[currentTriangle].P1].Y, sourcePointBrg.X, sourcePointBrg.Y, 0);
            if (foundinter == false && (sourcePointBrg.X != nullPointValue) && (brg == newBrg11) && inBoxBrg && inBoxEdge)
            {
                // Crossing back into lastTriangle is refused so the walk does not go back the way
                // it came; the later edges are still tried.
                if (triangles[currentTriangle].N0 == lastTriangle)
                {
                    foundinter = false;
                }
                else
                {
                    foundinter = true;
                    foundTri = triangles[currentTriangle].N0;

                    // Z of the new crossing comes from the plane of the current triangle through
                    // calcLevelOnPlane.
                    var newZ = calcLevelOnPlane(new nrgVector3 { X = sourcePointBrg.X, Y = sourcePointBrg.Y, Z = 0 }, vertices[triangles[currentTriangle].P0], vertices[triangles[currentTriangle].P1], vertices[triangles[currentTriangle].P2]);
                    intersectionPoint = new nrgVector3 { X = sourcePointBrg.X, Y = sourcePointBrg.Y, Z = newZ };
                }
            }
            // Same tests for edge P1–P2 and the index in N1, skipped once an earlier edge has
            // succeeded.
            inBoxBrg = helpers.functionInBox2(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y, sourcePointBrg2.X, sourcePointBrg2.Y, 0);
            inBoxEdge = helpers.functionInBox2(vertices[triangles[currentTriangle].P1].X, vertices[triangles[currentTriangle].P1].Y, vertices[triangles[currentTriangle].P2].X, vertices[triangles[currentTriangle].P2].Y, sourcePointBrg2.X, sourcePointBrg2.Y, 0);
            if (foundinter == false && (sourcePointBrg2.X != nullPointValue) && (brg == newBrg22) && inBoxBrg && inBoxEdge)
            {
                if (triangles[currentTriangle].N1 == lastTriangle)
                {
                    foundinter = false;
                }
                else
                {
                    foundinter = true;
                    foundTri = triangles[currentTriangle].N1;

                    var newZ = calcLevelOnPlane(new nrgVector3 { X = sourcePointBrg2.X, Y = sourcePointBrg2.Y, Z = 0 }, vertices[triangles[currentTriangle].P0], vertices[triangles[currentTriangle].P1], vertices[triangles[currentTriangle].P2]);
                    intersectionPoint = new nrgVector3 { X = sourcePointBrg2.X, Y = sourcePointBrg2.Y, Z = newZ };
                }
            }
            inBoxBrg = helpers.functionInBox2(sourcePoint.X, sourcePoint.Y, targetPoint.X, targetPoint.Y, sourcePointBrg3.X, sourcePointBrg3.Y, 0);
            inBoxEdge = helpers.functionInBox2(vertices[triangles[currentTriangle].P2].X, vertices[triangles[currentTriangle].P2].Y, vertices[triangles[currentTriangle].P0].X, vertices[triangles[currentTriangle].P0].Y, sourcePointBrg3.X, sourcePointBrg3.Y, 0);
            // Last edge, P2–P0, paired with the index in N2.
            if (foundinter == false && (sourcePointBrg3.X != nullPointValue) && (brg == newBrg33) && inBoxBrg && inBoxEdge)
            {
                if (triangles[currentTriangle].N2 == lastTriangle)
                {
                    foundinter = false;
                }
                else
                {
                    foundinter = true;
                    foundTri = triangles[currentTriangle].N2;

                    var newZ = calcLevelOnPlane(new nrgVector3 { X = sourcePointBrg3.X, Y = sourcePointBrg3.Y, Z = 0 }, vertices[triangles[currentTriangle].P0], vertices[triangles[currentTriangle].P1], vertices[triangles[currentTriangle].P2]);
                    intersectionPoint = new nrgVector3 { X = sourcePointBrg3.X, Y = sourcePointBrg3.Y, Z = newZ };
                }
            }

            return foundTri;
        }

        /// <summary>
        /// Intersects the unbounded lines through ps1–pe1 and ps2–pe2 in plan, with no check that
        /// the point lies on either segment; Z of the result is 0. Each line is written as A·x +
        /// B·y = C and solved by Cramer's rule. Example: (0,0)–(2,2) and (0,2)–(2,0) give delta -8
        /// and the point (1, 1).
        /// </summary>
        public static nrgVector3 LineIntersectionPoint(nrgVector3 ps1, nrgVector3 pe1, nrgVertex ps2, nrgVertex pe2, double tol)
        {
            nrgVector3 diffnan = new nrgVector3();
            diffnan.X = nullPointValue;
            diffnan.Y = nullPointValue;
            diffnan.Z = nullPointValue;

            // Get A,B,C of first line - points : ps1 to pe1
            double A1 = pe1.Y - ps1.Y;
            double B1 = ps1.X - pe1.X;
            double C1 = A1 * ps1.X + B1 * ps1.Y;

            // Get A,B,C of second line - points : ps2 to pe2
            double A2 = pe2.Y - ps2.Y;
            double B2 = ps2.X - pe2.X;
            double C2 = A2 * ps2.X + B2 * ps2.Y;

            // Get delta and check if the lines are parallel
            double delta = A1 * B2 - A2 * B1;

            // Only a determinant of at least tol in size returns a point, whichever way the two
            // lines run; a smaller one is taken as parallel and returns the null point.
            if (Math.Abs(delta) < tol)
            {
                return new nrgVector3 { X = nullPointValue, Y = nullPointValue, Z = nullPointValue };
            }
            else
            {
                // now return the intersection point
                return new nrgVector3()
                {
                    X = (B2 * C1 - B1 * C2) / delta,
                    Y = (A1 * C2 - A2 * C1) / delta,
                    Z = 0
                };
            }
        }

        /// <summary>
        /// Intersects two unbounded lines, each given by a point and a bearing; a bearing and its
        /// reverse define the same line. Due east or west bearings (π/2 or 3π/2 within 1e-11),
        /// where tan has no finite value, are handled as lines of constant north. Parallel lines,
        /// two east–west lines, or a hit more than 100000 from the first point in either axis give
        /// nullPointValue in X and Y, with Z 0.
        /// </summary>
        public static nrgVector3 IntersectTwoBrgLines(double Eocc, double Nocc, double brg, double Eocc2, double Nocc2, double brg2)
        {
            double a = nullPointValue;
            double b = nullPointValue;
            double E = nullPointValue;
            double N = nullPointValue;

            // if first bearing is vertical
            if (FNEquals2(brg, Math.PI / 2, 0.00000000001) || FNEquals2(brg, (3 * Math.PI / 2), 0.00000000001))
            {  // Vertical
                // The first line runs east–west, so the crossing takes its north and the east
                // comes from the second line: E = Eocc2 - (Nocc2 - Nocc) * tan(brg2). Example:
                // (0,0) at π/2 and (2,3) at π/4 give b = 3, a = 3 and the point (-1, 0).
                if (!FNEquals2(brg2, Math.PI / 2, 0.00000000001) && !FNEquals2(brg2, (3 * Math.PI / 2), 0.00000000001))
                {
                    N = Nocc;
                    b = Nocc2 - Nocc;
                    a = b * Math.Tan(brg2);
                    E = Eocc2 - a;
                }

                // if second bearing is vertical
            }
            else if (FNEquals2(brg2, Math.PI / 2, 0.00000000001) || FNEquals2(brg2, (3 * Math.PI / 2), 0.00000000001))
            {
                if (!FNEquals2(brg, Math.PI / 2, 0.00000000001) && !FNEquals2(brg, (3 * Math.PI / 2), 0.00000000001))
                {
                    N = Nocc2;
                    b = Nocc - Nocc2;
                    a = b * Math.Tan(brg);
                    E = Eocc - a;
                }

                // if the lines are not parallel
            }
            else if (!(Math.Abs(Math.Tan(brg) - Math.Tan(brg2)) < 0.000000000000001))
            {
                // General case from Eocc + b·tan(brg) = Eocc2 + (Nocc + b - Nocc2)·tan(brg2),
                // solved for b, the north offset from the first point. Example: (0,0) at π/4 and
                // (10,0) at 7π/4 give b = 10 / (1 - (-1)) = 5 and a = 5, so (5, 5).
                b = Eocc2 - Eocc - (Nocc2 - Nocc) * Math.Tan(brg2);
                b /= Math.Tan(brg) - Math.Tan(brg2);
                a = b * Math.Tan(brg);

                // Nearly parallel lines meet far away; offsets above 100000 in either axis are
                // reported as no intersection.
                if (Math.Abs(a) > 100000 || Math.Abs(b) > 100000)
                {
                    E = nullPointValue;
                    N = nullPointValue;
                }
                else
                {

                    E = a + Eocc;
                    N = b + Nocc;
                }
            }

            var retVector = new nrgVector3();
            retVector.X = E;
            retVector.Y = N;
            retVector.Z = 0;

            return retVector;
        }

        /// <summary>
        /// Finds the closest points between two unbounded 3D lines, P1 + isx·(P2 - P1) and P3 +
        /// isxr·(P4 - P3), and treats them as meeting when the gap's squared length is at most
        /// 0.001, about 0.032 apart. The result is the midpoint of the two closest points, or
        /// nullPointValue in all three axes.
        /// </summary>
        public static nrgVector3 Intersect3DLines(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X3, double Y3, double Z3, double X4, double Y4, double z4, Boolean IPWithinLimits = true)
        {
            var X = 0.0;
            var Y = 0.0;
            var Z = 0.0;

            double isx = 0;
            double isxr;
            double i;
            double j;
            double k;
            double l;
            double m;
            double n;
            double o;
            double p;
            double q;
            double r;
            double s;
            double t;
            double u;
            double v;
            double w;
            // i, j, k and l, m, n are the two direction vectors and o, p, q the offset P1 - P3; r,
            // s and t are dot products of the directions, u and v those with the offset, and w =
            // r·t - s·s is 0 for parallel directions.
            i = X2 - X1;
            j = Y2 - Y1;
            k = Z2 - Z1;
            l = X4 - X3;
            m = Y4 - Y3;
            n = z4 - Z3;
            o = X1 - X3;
            p = Y1 - Y3;
            q = Z1 - Z3;
            r = i * i + j * j + k * k;
            s = i * l + j * m + k * n;
            t = l * l + m * m + n * n;
            u = i * o + j * p + k * q;
            v = l * o + m * p + n * q;
            w = r * t - s * s;
            // For parallel lines isx stays 0 and isxr is taken from whichever of s or t is larger,
            // giving the point of the second line nearest P1.
            if (FNEquals(w, 0)) // Lines are parallel
            {
                if (s > t)
                {
                    isxr = u / s;
                }
                else
                {
                    isxr = v / t;
                }
            }
            else
            {
                // Closed form for the two parameters. Example: (0,0,0)–(2,0,0) and
                // (1,-1,0)–(1,1,0) give r = 4, s = 0, t = 4, u = -2, v = 2, w = 16, so isx = 0.5,
                // isxr = 0.5 and both closest points are (1, 0, 0).
                isx = (s * v - t * u) / w;
                isxr = (r * v - s * u) / w;
            }

            double o1 = o + isx * i - isxr * l;
            double p1 = p + isx * j - isxr * m;
            double q1 = q + isx * k - isxr * n;

            if (o1 * o1 + p1 * p1 + q1 * q1 <= 0.001)   // Lines are cointincident
            {
                X = (X1 + isx * i + (X3 + isxr * l)) * 0.5;
                Y = (Y1 + isx * j + (Y3 + isxr * m)) * 0.5;
                Z = (Z1 + isx * k + (Z3 + isxr * n)) * 0.5;
                // With IPWithinLimits the meeting point must be no farther in plan from P1 or from
                // P2 than P1 is from P2, which for a point on the first line means within that
                // segment; the second segment is not tested.
                if (IPWithinLimits)
                {
                    if (!((FNDistance(X1, Y1, X, Y) <= FNDistance(X1, Y1, X2, Y2)) & (FNDistance(X2, Y2, X, Y) <= FNDistance(X1, Y1, X2, Y2))))
                    {
                        // ' Intersect at least one of the segments
                        X = nullPointValue;
                        Y = nullPointValue;
                        Z = nullPointValue;
                    }
                }
            }
            else
            {
                X = nullPointValue;
                Y = nullPointValue;
                Z = nullPointValue;
            }

            var retVector = new nrgVector3();
            retVector.X = X;
            retVector.Y = Y;
            retVector.Z = Z;

            return retVector;
        }




        /// <summary>
        /// Plan distance between two points.
        /// </summary>
        public static double FNDistance(double x1, double y1, double x2, double y2)
        {
            double dy = (y2 - y1);
            double dx = (x2 - x1);
            return Math.Sqrt(dx * dx + dy * dy);
        }


        /// <summary>
        /// Signed plan area by the trapezoid rule: positive when the points run clockwise (X east,
        /// Y north), negative counter-clockwise. Example: (0,0), (1,0), (0,1) give (0 - 1 + 0) / 2
        /// = -0.5.
        /// </summary>
        public static double calcTriPlanAreaDirect(double p0x, double p0y, double p1x, double p1y, double p2x, double p2y)
        {
            return ((p1x - p0x) * (p1y + p0y) + (p2x - p1x) * (p2y + p1y) + (p0x - p2x) * (p0y + p2y)) / 2;
        }

        /// <summary>
        /// Unsigned plan area by Heron's formula. Example: sides 3, 4, 5 give p = 6 and √(6·3·2·1)
        /// = 6. For nearly collinear points rounding can push the product below zero, and Math.Sqrt
        /// then returns NaN; CalcTriSurfaceArea takes the absolute value first.
        /// </summary>
        public static double calcTriPlanAreaDirect2(double p0x, double p0y, double p1x, double p1y, double p2x, double p2y)
        {
            double p0p1Dist = Math.Sqrt(Math.Pow(p1x - p0x, 2) + Math.Pow(p1y - p0y, 2));
            double p1p2Dist = Math.Sqrt(Math.Pow(p2x - p1x, 2) + Math.Pow(p2y - p1y, 2));
            double p2p0Dist = Math.Sqrt(Math.Pow(p0x - p2x, 2) + Math.Pow(p0y - p2y, 2));
            double p = (p0p1Dist + p1p2Dist + p2p0Dist) / 2;
            return Math.Sqrt(p * (p - p0p1Dist) * (p - p1p2Dist) * (p - p2p0Dist));
        }

        /// <summary>
        /// Area in 3D, by Heron's formula on the three edge lengths including Z.
        /// </summary>
        public static double CalcTriSurfaceArea(nrgVector3 p0, nrgVector3 p1, nrgVector3 p2)
        {
            double p0p1Dist = Math.Sqrt((p0.X - p1.X) * (p0.X - p1.X) + (p0.Y - p1.Y) * (p0.Y - p1.Y) + (p0.Z - p1.Z) * (p0.Z - p1.Z));
            double p1p2Dist = Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) + (p1.Z - p2.Z) * (p1.Z - p2.Z));
            double p2p0Dist = Math.Sqrt((p2.X - p0.X) * (p2.X - p0.X) + (p2.Y - p0.Y) * (p2.Y - p0.Y) + (p2.Z - p0.Z) * (p2.Z - p0.Z));
            double p = (p0p1Dist + p1p2Dist + p2p0Dist) / 2;
            return Math.Sqrt(Math.Abs(p * (p - p0p1Dist) * (p - p1p2Dist) * (p - p2p0Dist)));
        }

        /// <summary>
        /// Which side of the line from (X1, Y1) to (X2, Y2) the point lies on: the cross product of
        /// (P - P1) and (P2 - P) gives +1 when P is to the right facing from P1 toward P2 (X east,
        /// Y north), -1 to the left, and 0 when its size is below tol². Example: line (0,0)–(0,1)
        /// and P (1, 0.5) give 0.5 + 0.5 = 1, so +1.
        /// </summary>
        public static short functionOnLine3(double X1, double Y1, double X2, double Y2, double X, double Y, double tol)
        {
            try
            {
                double sresult = ((X - X1) * (Y2 - Y)) - ((Y - Y1) * (X2 - X));

                // The cross product is in squared units, so the tolerance is squared before
                // comparing.
                if (Math.Abs(sresult) < tol * tol)
                {
                    return (short)0;
                }
                else
                {
                    return (short)Math.Sign(sresult);

                }
            }
            catch
            {
                // Math.Sign throws ArithmeticException for NaN, which lands here and is reported
                // as 0, on the line.
                return 0;
            }
        }

        /// <summary>
        /// Point-in-quadrilateral test: the side of the point is taken against all four edges, and
        /// only when all four agree strictly, summing to +4 or -4, is it inside, so either winding
        /// works. A point on an edge or corner gives a 0 and counts as outside.
        /// </summary>
        public static bool functionInBox3(double fx1, double fy1, double fx2, double fy2, double fx3, double fy3, double fx4, double fy4, double iX, double iY)
        {
            short x1 = functionOnLine3(fx1, fy1, fx2, fy2, iX, iY, 0.0001);  // Test inside points by drawing a line to another polygon point
            short x2 = functionOnLine3(fx2, fy2, fx3, fy3, iX, iY, 0.0001);
            short x3 = functionOnLine3(fx3, fy3, fx4, fy4, iX, iY, 0.0001);
            short x4 = functionOnLine3(fx4, fy4, fx1, fy1, iX, iY, 0.0001);

            if (Math.Abs(x1 + x2 + x3 + x4) == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict comparisons without sorting the corners: (fx1, fy1) must be the lower-left and
        /// (fx2, fy2) the upper-right, and points on the border are outside.
        /// </summary>
        public static bool functionInBoxX(double fx1, double fy1, double fx2, double fy2, double iX, double iY)
        {
            //'QUICK
            return (iX > fx1 && iX < fx2 && iY > fy1 && iY < fy2);
        }

        /// <summary>
        /// Inclusive box test from two corners in any order, widened by a fixed 0.0009 on every
        /// side; functionInBox2 does the same with a caller-set margin.
        /// </summary>
        public static bool functionInBox1(double fx1, double fy1, double fx2, double fy2, double iX, double iY)
        {
            double maxX = 0;
            double minX = 0;
            if (fx1 > fx2)
            {
                maxX = fx1;
                minX = fx2;
            }
            else
            {
                maxX = fx2;
                minX = fx1;
            }

            double maxY = 0;
            double minY = 0;
            if (fy1 > fy2)
            {
                maxY = fy1;
                minY = fy2;
            }
            else
            {
                maxY = fy2;
                minY = fy1;
            }

            return (
                        iX >= minX - 0.0009)
                        &&
                    (iX <= maxX + 0.0009)
                        &&
                    (iY >= minY - 0.0009)
                        && (iY <= maxY + 0.0009
                        );
        }

        /// <summary>
        /// Inclusive box test from two opposite corners in any order, widened by |tol| on each
        /// side. Example: corners (5, 0) and (0, 5), tol 0.1: the point (5.05, 2) is inside, (5.2,
        /// 2) is not.
        /// </summary>
        public static bool functionInBox2(double fx1, double fy1, double fx2, double fy2, double iX, double iY, double tol)
        {
            tol = Math.Abs(tol);

            double maxX = 0;
            double minX = 0;
            if (fx1 > fx2)
            {
                maxX = fx1;
                minX = fx2;
            }
            else
            {
                maxX = fx2;
                minX = fx1;
            }

            double maxY = 0;
            double minY = 0;
            if (fy1 > fy2)
            {
                maxY = fy1;
                minY = fy2;
            }
            else
            {
                maxY = fy2;
                minY = fy1;
            }

            return (
                        iX >= minX - tol)
                        &&
                    (iX <= maxX + tol)
                        &&
                    (iY >= minY - tol)
                        && (iY <= maxY + tol
                        );
        }

        /// <summary>
        /// Node 1, 2 or 3 selects the vertex indexed by P0, P1 or P2; any other node gives 0.
        /// </summary>
        public static double getXFromVert(ref nrgTriangle triangle, ref nrgVertex[] vertices, int node)
        {
            if (node == 1) { return vertices[triangle.P0].X; }
            if (node == 2) { return vertices[triangle.P1].X; }
            if (node == 3) { return vertices[triangle.P2].X; }
            return 0;
        }

        /// <summary>
        /// Y counterpart of getXFromVert with the same node numbering.
        /// </summary>
        public static double getYFromVert(ref nrgTriangle triangle, ref nrgVertex[] vertices, int node)
        {
            if (node == 1) { return vertices[triangle.P0].Y; }
            if (node == 2) { return vertices[triangle.P1].Y; }
            if (node == 3) { return vertices[triangle.P2].Y; }
            return 0;
        }

        /// <summary>
        /// Returns N0, N1 or N2 for node 1, 2 or 3 as a double and 0 otherwise; 0 also comes back
        /// when the stored value is 0.
        /// </summary>
        public static double getNodeFromVert(ref nrgTriangle triangle, int node)
        {
            if (node == 1) { return triangle.N0; }
            if (node == 2) { return triangle.N1; }
            if (node == 3) { return triangle.N2; }
            return 0;
        }

        /// <summary>
        /// Locates the triangle containing (X, Y) by walking across neighbours. The incoming
        /// triangle is read as 1-based, with 0 or an out-of-range value meaning start from the last
        /// triangle; on success it is written back 0-based and true is returned. Triangles must
        /// have P0, P1, P2 counter-clockwise in plan, because a point on the positive side of an
        /// edge is taken as outside. edge reports an on-line edge: 1 for P0–P1, 2 for P1–P2, 3 for
        /// P2–P0, else 0.
        /// </summary>
        public static bool findTri64(double X, double Y, ref nrgVertex[] vertices, ref nrgTriangle[] triangles, ref int triangle, ref int edge)
        {
            bool findTri64Return = false;
            int count = 0;
            int side;
            int count2 = 0;
            edge = 0;

            // With no triangles, triangle stays 0 and the method returns false.
            if (triangles.Length == 0)
            {
                triangle = 0;
            }
            else
            {
                // If triangleNumber is too big
                if (triangle == 0 || triangle > triangles.Length)
                {
                    triangle = triangles.Length;
                }

                // If point is found
                bool stop = false;
                var X1 = (double)0;
                var Y1 = (double)0;
                var X2 = (double)0;
                var Y2 = (double)0;

                // count steps through the three edges of the current triangle; count2 counts moves
                // between triangles and, once above the triangle total, switches to a full scan.
                while (stop == false)
                {
                    count++;
                    if (count == 1)
                    {
                        X1 = (double)vertices[triangles[triangle - 1].P0].X;
                        Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                        X2 = (double)vertices[triangles[triangle - 1].P1].X;
                        Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                    }
                    else
                    {
                        if (count == 2)
                        {
                            X1 = (double)vertices[triangles[triangle - 1].P1].X;
                            Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                            X2 = (double)vertices[triangles[triangle - 1].P2].X;
                            Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                        }
                        else
                        {
                            if (count == 3)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                            }
                        }
                    }
                    // Example: triangle (0,0), (10,0), (0,10) and point (2,2) give -20, -60 and
                    // -20 on the three edges, all negative, so count reaches 3 and the walk stops
                    // at triangle 1, returned as 0 with edge 0.
                    side = functionOnLine3(X1, Y1, X2, Y2, X, Y, 0.0001);
                    // On the positive side the point is outside this edge, so the walk moves to
                    // the triangle whose index N0, N1 or N2 holds for that edge, turned 1-based. A
                    // negative index leaves triangle unchanged, and the edges are tried again from
                    // the first.
                    if (side > 0)
                    {
                        if (count == 1)
                        {
                            if (triangles[triangle - 1].N0 >= 0) { triangle = triangles[triangle - 1].N0 + 1; }
                        }
                        else
                        {
                            if (count == 2)
                            {
                                if (triangles[triangle - 1].N1 >= 0) { triangle = triangles[triangle - 1].N1 + 1; }
                            }
                            else
                            {
                                if (count == 3)
                                {
                                    if (triangles[triangle - 1].N2 >= 0) { triangle = triangles[triangle - 1].N2 + 1; }
                                }
                                else
                                {
                                    triangle = 0;
                                }
                            }
                        }
                        // Every pass through this branch raises count2, whether or not the
                        // triangle changed, which is what eventually starts the fallback scan.
                        count2++;
                        count = 0;
                    }
                    else if (side == 0)
                    {
                        // Collinear with the edge line: the point is accepted as on this edge only
                        // if it also lies within the edge's box; otherwise the next edge is tried.
                        edge = count;
                        // If the point is on a line verify is it on an edge
                        // or on the other segment of the line

                        if (count == 1)
                        {
                            X1 = (double)vertices[triangles[triangle - 1].P0].X;
                            Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                            X2 = (double)vertices[triangles[triangle - 1].P1].X;
                            Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                        }
                        else
                        {
                            if (count == 2)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P1].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P2].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                            }
                            else
                            {
                                if (count == 3)
                                {
                                    X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                    Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                    X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                    Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                                }
                            }
                        }
                        if (functionInBox2(X1, Y1, X2, Y2, X, Y, 0.0001))
                        {
                            count = 3;
                        }
                    }
                    // Fallback after more moves than there are triangles: triangles are scanned
                    // downward from the last. A positive side moves to the previous triangle
                    // number; a collinear result is accepted without the box check. Reaching
                    // triangle 0 means not found.
                    if (count != 3 && triangle != 0 && count2 > triangles.Length)
                    {
                        //'// Else the point is out of line but there is a chance to be in the triangle
                        count = 0;
                        triangle = triangles.Length;
                        bool stop2 = true;
                        while (stop2 == true)
                        {
                            count++;
                            if (count == 1)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P0].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P1].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                            }
                            else
                            {
                                if (count == 2)
                                {
                                    X1 = (double)vertices[triangles[triangle - 1].P1].X;
                                    Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                                    X2 = (double)vertices[triangles[triangle - 1].P2].X;
                                    Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                                }
                                else
                                {
                                    if (count == 3)
                                    {
                                        X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                        Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                        X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                        Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                                    }
                                }
                            }
                            side = functionOnLine3(X1, Y1, X2, Y2, X, Y, 0.0001);
                            if (side > 0)
                            {
                                triangle = triangle - 1;
                                count = 0;
                            }
                            else if (side == 0)
                            {
                                edge = count;
                                count = 3;
                            }
                            if (count == 3 || triangle == 0)
                            {
                                stop2 = false;
                            }
                        }
                    }
                    if (count == 3 || triangle == 0)
                    {
                        stop = true;
                    }
                }
            }

            // Converts the 1-based walk position to the 0-based index handed back.
            if (triangle > 0)
            {
                triangle = triangle - 1;
                findTri64Return = true;
            }
            else
            {
                findTri64Return = false;
            }

            return findTri64Return;
        }

        /// <summary>
        /// Same walk as findTri64; X and Y are taken by ref but only read.
        /// </summary>
        public static bool findTri64PC(ref double X, ref double Y, ref nrgVertex[] vertices, ref nrgTriangle[] triangles, ref int triangle, ref int edge)
        {
            bool findTri64Return = false;
            int count = 0;
            int side;
            int count2 = 0;
            edge = 0;

            if (triangles.Length == 0)
            {
                triangle = 0;
            }
            else
            {
                // If triangleNumber is too big
                if (triangle == 0 || triangle > triangles.Length)
                {
                    triangle = triangles.Length;
                }

                // If point is found
                bool stop = false;
                var X1 = (double)0;
                var Y1 = (double)0;
                var X2 = (double)0;
                var Y2 = (double)0;

                while (stop == false)
                {
                    count++;
                    if (count == 1)
                    {
                        X1 = (double)vertices[triangles[triangle - 1].P0].X;
                        Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                        X2 = (double)vertices[triangles[triangle - 1].P1].X;
                        Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                    }
                    else
                    {
                        if (count == 2)
                        {
                            X1 = (double)vertices[triangles[triangle - 1].P1].X;
                            Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                            X2 = (double)vertices[triangles[triangle - 1].P2].X;
                            Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                        }
                        else
                        {
                            if (count == 3)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                            }
                        }
                    }
                    side = functionOnLine3(X1, Y1, X2, Y2, X, Y, 0.0001);
                    if (side > 0)
                    {
                        if (count == 1)
                        {
                            if (triangles[triangle - 1].N0 >= 0) { triangle = triangles[triangle - 1].N0 + 1; }
                        }
                        else
                        {
                            if (count == 2)
                            {
                                if (triangles[triangle - 1].N1 >= 0) { triangle = triangles[triangle - 1].N1 + 1; }
                            }
                            else
                            {
                                if (count == 3)
                                {
                                    if (triangles[triangle - 1].N2 >= 0) { triangle = triangles[triangle - 1].N2 + 1; }
                                }
                                else
                                {
                                    triangle = 0;
                                }
                            }
                        }
                        count2++;
                        count = 0;
                    }
                    else if (side == 0)
                    {
                        edge = count;
                        // If the point is on a line verify is it on an edge
                        // or on the other segment of the line

                        if (count == 1)
                        {
                            X1 = (double)vertices[triangles[triangle - 1].P0].X;
                            Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                            X2 = (double)vertices[triangles[triangle - 1].P1].X;
                            Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                        }
                        else
                        {
                            if (count == 2)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P1].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P2].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                            }
                            else
                            {
                                if (count == 3)
                                {
                                    X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                    Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                    X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                    Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                                }
                            }
                        }
                        if (functionInBox2(X1, Y1, X2, Y2, X, Y, 0.0001))
                        {
                            count = 3;
                        }
                    }
                    if (count != 3 && triangle != 0 && count2 > triangles.Length)
                    {
                        //'// Else the point is out of line but there is a chance to be in the triangle
                        count = 0;
                        triangle = triangles.Length;
                        bool stop2 = true;
                        while (stop2 == true)
                        {
                            count++;
                            if (count == 1)
                            {
                                X1 = (double)vertices[triangles[triangle - 1].P0].X;
                                Y1 = (double)vertices[triangles[triangle - 1].P0].Y;
                                X2 = (double)vertices[triangles[triangle - 1].P1].X;
                                Y2 = (double)vertices[triangles[triangle - 1].P1].Y;
                            }
                            else
                            {
                                if (count == 2)
                                {
                                    X1 = (double)vertices[triangles[triangle - 1].P1].X;
                                    Y1 = (double)vertices[triangles[triangle - 1].P1].Y;
                                    X2 = (double)vertices[triangles[triangle - 1].P2].X;
                                    Y2 = (double)vertices[triangles[triangle - 1].P2].Y;
                                }
                                else
                                {
                                    if (count == 3)
                                    {
                                        X1 = (double)vertices[triangles[triangle - 1].P2].X;
                                        Y1 = (double)vertices[triangles[triangle - 1].P2].Y;
                                        X2 = (double)vertices[triangles[triangle - 1].P0].X;
                                        Y2 = (double)vertices[triangles[triangle - 1].P0].Y;
                                    }
                                }
                            }
                            side = functionOnLine3(X1, Y1, X2, Y2, X, Y, 0.0001);
                            if (side > 0)
                            {
                                triangle = triangle - 1;
                                count = 0;
                            }
                            else if (side == 0)
                            {
                                edge = count;
                                count = 3;
                            }
                            if (count == 3 || triangle == 0)
                            {
                                stop2 = false;
                            }
                        }
                    }
                    if (count == 3 || triangle == 0)
                    {
                        stop = true;
                    }
                }
            }

            if (triangle > 0)
            {
                triangle = triangle - 1;
                findTri64Return = true;
            }
            else
            {
                findTri64Return = false;
            }

            return findTri64Return;
        }

        public static List<tunnelShape> loadShapeFileToList(string filename)
        {
            return null;
        }




        /// <summary>
        /// Trims white space from both ends of each element in place; a null element throws
        /// NullReferenceException.
        /// </summary>
        public static void trimStrings(ref string[] inputarray)
        {
            for (var i = 0; i < inputarray.Length; i++)
            {
                inputarray[i] = inputarray[i].TrimStart().TrimEnd();
            }
        }

        /// <summary>
        /// Reads a comma-separated point file into an nrgLayer. Each line gives point number, field
        /// code, X, Y, Z and an optional note in the sixth field; double.Parse uses the current
        /// culture and throws on bad numbers, and a line with fewer than five fields throws
        /// IndexOutOfRangeException. Bounds grow with every point, and the coordinate offsets are
        /// the bounds' midpoints truncated toward zero.
        /// </summary>
        public static nrgLayer GPFFiletoGPFLayer(string inputFile)
        {
            var fileLoaded = new nrgLayer();
            var inputBounds = new nrgVector3Bounds();

            var allData = nrgFileRead.reader.loadAsciiToStringList(inputFile, true);

            var newPointsList = new List<nrgPoint>();
            var notesList = new List<string>();

            var count = 0;  // used to keep track of the lines

            foreach (string stringThis in allData)
            {

                // Quotes around the text fields are removed before splitting on commas,
                // so a comma inside a quoted text will still split the line.
                string[] splitstring = stringThis.Replace("\"", "").Split(',');

                // A new list per line gives every point its own notes list instead of one shared
                // instance.
                notesList = new List<string>();

                if (splitstring.Length > 5)
                {
                    notesList.Add((splitstring[5]).ToString());
                }

                var X1 = double.Parse(splitstring[2]);
                var Y1 = double.Parse(splitstring[3]);
                var Z1 = double.Parse(splitstring[4]);

                // The first line seeds all six bounds, Z included even when it falls below the
                // -900 cut-off applied afterwards.
                if (count == 0)
                {
                    inputBounds.minX = X1;
                    inputBounds.minY = Y1;
                    inputBounds.maxX = X1;
                    inputBounds.maxY = Y1;
                    inputBounds.minZ = Z1;
                    inputBounds.maxZ = Z1;
                }

                // Min Max bounds
                if (X1 > inputBounds.maxX) { inputBounds.maxX = X1; }
                if (Y1 > inputBounds.maxY) { inputBounds.maxY = Y1; }
                if (X1 < inputBounds.minX) { inputBounds.minX = X1; }
                if (Y1 < inputBounds.minY) { inputBounds.minY = Y1; }
                // Only Z values above -900 can widen the Z range after the first point, so levels
                // at or below it stay on the point but do not stretch minZ or maxZ.
                if (Z1 > -900)
                {
                    if (Z1 > inputBounds.maxZ) { inputBounds.maxZ = Z1; }
                    if (Z1 < inputBounds.minZ) { inputBounds.minZ = Z1; }
                }

                // Field codes go through importFieldCodeStringToList, so switches are filtered and
                // break-line flags set as that method decides.
                newPointsList.Add(
                            new nrgPoint
                            {
                                pointNumber = splitstring[0],
                                coord = new nrgVector3
                                {
                                    X = X1,
                                    Y = Y1,
                                    Z = Z1
                                },
                                notesList = notesList,
                                fieldCodeList = importFieldCodeStringToList(splitstring[1].ToString())
                            }
                            );

                count = count + 1;
            }

            // rounding on offsets 
            var offsetXThis = (long)(inputBounds.minX + (inputBounds.maxX - inputBounds.minX) / 2);
            // Example: X from 1000 to 1001 gives a midpoint of 1000.5, cast to long as 1000; a
            // negative midpoint such as -0.5 becomes 0.
            var offsetYThis = (long)(inputBounds.minY + (inputBounds.maxY - inputBounds.minY) / 2);
            var offsetZThis = (long)(inputBounds.minZ + (inputBounds.maxZ - inputBounds.minZ) / 2);

            fileLoaded.fileLoaded = true;
            fileLoaded.nrgPointsList = newPointsList;

            fileLoaded.coordOffsetX = offsetXThis;
            fileLoaded.coordOffsetY = offsetYThis;
            fileLoaded.coordOffsetZ = offsetZThis;

            fileLoaded.nrgVector3Bounds = inputBounds;

            // MUST be the file path
            fileLoaded.sourceFileName = inputFile;

            return fileLoaded;
        }

        /// <summary>
        /// Position and tangent bearing at Chainage on an element starting at ChOrig, (EastOrig,
        /// NorthOrig), bearing BrgOrig clockwise from +Y. thisRad and thisRL pick the element: both
        /// 0 is a straight, thisRL 0 alone a constant-radius arc, and any non-zero thisRL a
        /// transition spiral whose radius at a point is |thisRL| divided by the length from the
        /// origin. The point is reached by a chord from the origin: chord bearing and length are
        /// computed, then PRC moves along them. r returns the signed radius at the point, 0 on a
        /// straight.
        /// </summary>
        public static void coordsOnCurve(double Chainage, double ChOrig, double EastOrig, double NorthOrig, double BrgOrig, double lastRad, double thisRad, double nextRad, double thisRL, out double east, out double north, out double tang, out double r)
        {
            double scangle = 0;
            tang = 0;
            east = 0;
            north = 0;

            r = 0;

            double a;
            double length = Chainage - ChOrig;
            double bearing, tangent, temp1, temp2;

            // straight
            if (thisRad == 0 && thisRL == 0)
            {
                // Example: BrgOrig 0 and 50 from the origin give a point 50 north with tangent 0.
                bearing = BrgOrig;
                tangent = bearing;
                r = 0;
            }
            else { if (thisRL == 0) {
                // Constant radius  
                scangle = length / (thisRad * 2);
                // On an arc the chord turns by half the tangent change, and its length is 2R·sin
                // of that half angle. Example: R 100 and length 157.08, a quarter circle, give
                // scangle π/4, chord bearing BrgOrig + 45°, tangent BrgOrig + 90° and chord
                // 141.42. A negative R turns the other way.
                bearing = BrgOrig + scangle;
                tangent = BrgOrig + 2 * scangle;
                length = 2 * thisRad * (Math.Sin(scangle));
                r = thisRad;
            }
            else
            {
                // Transition curve
                if (length == 0)
                {
                    a = infinity();
                }
                else
                {
                    a = Math.Abs(thisRL / length);   // point length is always positive! and ThisRL is signed         
                }
                // temp1 is the tangent's turn so far, L / (2a), where a is the radius at this
                // point; scangle is the chord's deflection, from a series in temp1 and an
                // arctangent, kept positive here and signed below.
                temp1 = length / (2 * a);
                // Example: RL 10000 and 100 from the origin give a = 100, temp1 = 0.5, a series
                // value of about 0.1679 and scangle ≈ 0.1662.
                scangle = temp1 / 3 + temp1 * temp1 * temp1 / 105 + temp1 * temp1 * temp1 * temp1 * temp1 / 5997;
                scangle = Math.Abs(scangle);
                scangle = Math.Atan(scangle);
                // The tangent turn L² / (2|RL|) equals temp1, 0.5 in the example, and FNAngle
                // keeps it within 0..2π.
                tangent = length * length / (2 * Math.Abs(thisRL));
                tangent = FNAngle(tangent, 0);
                // Find whether left or right curvature
                if (Chainage > ChOrig)
                {
                    // Going forward
                    if (nextRad < 0)
                    {
                        // left curvature
                        temp1 = -temp1;
                        // Going forward, the curve turns left when nextRad is negative: every
                        // angle is negated and r = -a; otherwise r = a.
                        scangle = -scangle;
                        tangent = -tangent;
                        r = -a;
                    }
                    else { r = a; } // right
                }
                else
                {
                    // Going backwards
                    if (lastRad != 0)
                    {
                        // other end satisfied
                        if (lastRad > 0)
                        {
                            // left hand curvature
                            temp1 = -temp1;
                            // Going backward, the sign comes from lastRad when it is non-zero and
                            // from nextRad otherwise; a positive value negates the angles and
                            // gives r = a, anything else gives r = -a.
                            scangle = -scangle;
                            tangent = -tangent;
                            r = a;
                        }
                        else { r = -a; } // right
                    }
                    else
                    {
                        if (nextRad > 0)
                        {
                            // left hand curvature
                            temp1 = -temp1;
                            scangle = -scangle;
                            tangent = -tangent;
                            r = a;
                        }
                        else { r = -a; } // right
                    }
                }
                bearing = BrgOrig + scangle;
                tangent = BrgOrig + tangent;
                tangent = FNAngle(tangent, 0);

                temp2 = length;

                // Along-tangent distance by a series in length and a, turned into the chord by
                // dividing by cos of the deflection. Continuing the example: 100 - 2.5 + 0.029 =
                // 97.529, divided by cos(0.1662) ≈ 0.9862, gives a chord of about 98.89.
                length = temp2 - (temp2 * temp2 * temp2) / (40 * (a * a)) + (temp2 * temp2 * temp2 * temp2 * temp2) / (3456 * (a * a * a * a));

                length = length / Math.Cos(scangle);
            }
            }
            double TEMPEast = EastOrig;
            double TEMPNorth = NorthOrig;
            double dist = 0;
            double brg = 0;

            // PRC writes the east value into dist and the north value into brg, which are then
            // copied to east and north.
            PRC(TEMPEast, TEMPNorth, bearing, length, ref dist, ref brg, 1);
            east = dist;
            north = brg;
            tang = tangent;
            // Only values above 2π are folded down; the spiral branch already passed its tangent
            // through FNAngle, while an arc or straight can still return a negative bearing.
            while(tang > 2 * Math.PI)
            {
                tang = tang - 2 * Math.PI;
            }
        }

        /// <summary>
        /// Classifies one horizontal element and finds its start point. Straight and arc elements
        /// start at the origin; a spiral's start comes from coordsOnCurve run from the origin to
        /// Chstart. length is set only for spirals, and newele, eaststart2 and northStart2 only for
        /// arcs longer than half a circle with a following element; otherwise those ref values keep
        /// what the caller passed.
        /// </summary>
        public static void geometry2Coords(double Chstart, double ChOrigin, double eastOrigin, double northOrigin, double BrgOrigin, double radius, double rl, double prevRadius, double nextRadius, double nextChstart, ref HorizontalElementType eletype, ref double eastStart, ref double northStart, ref double RadiusStart, ref double length, ref Boolean newele, ref double eaststart2, ref double northStart2)
        {
            // Straight
            if (rl == 0)
            {
                // A radius beyond 1e8 in size is treated as a straight.
                if (radius == 0 || Math.Abs(radius) > 100000000)
                {
                    eletype = HorizontalElementType.Straight;
                    eastStart = eastOrigin;
                    northStart = northOrigin;
                    RadiusStart = 0;
                    return;
                }
            }
            if (rl == 0)
            {
                // Arc
                eletype = HorizontalElementType.Arc;
                eastStart = eastOrigin;
                northStart = northOrigin;
                RadiusStart = radius;
                // A following start chainage (non-zero) and an arc longer than |radius|·π, half
                // its circumference, call for a second start point.
                if (nextChstart != 0 && nextChstart - Chstart> Math.Abs(radius) * Math.PI)
                {
                    newele = true;
                    // Adding π and then taking π/2 off leaves the direction BrgOrigin + π/2, so
                    // eaststart2 and northStart2 lie 2·radius from the start at right angles to
                    // BrgOrigin, to the right for a positive radius; only the +π step is folded
                    // into range.
                    BrgOrigin = BrgOrigin + Math.PI;
                    if (BrgOrigin > 2 * Math.PI)
                    {
                        BrgOrigin = BrgOrigin - 2 * Math.PI;
                    }
                    helpers.PRC(eastStart, northStart, BrgOrigin - Math.PI / 2, 2 * radius, ref eaststart2, ref northStart2, 1);
                }
            }
            else
            {
                // Spiral
                eletype = HorizontalElementType.Spiral;
                double dude;
                coordsOnCurve(Chstart, ChOrigin, eastOrigin, northOrigin, BrgOrigin, prevRadius, radius, nextRadius, rl, out eastStart, out northStart, out dude, out RadiusStart);
                // A radius beyond 1e8 in size from coordsOnCurve counts as straight and is stored
                // as 0.
                if (Math.Abs(RadiusStart) > 100000000)
                {
                    RadiusStart = 0;
                }
                if (nextChstart == 0)
                {
                    // With no following element, the spiral length comes from RL = R·L, so L = |rl
                    // / R|. A spiral starting at its origin (RadiusStart reset to 0 just above)
                    // takes R at its curved end, the element's radius.
                    length = Math.Abs(rl / (RadiusStart == 0 ? radius : RadiusStart));
                }
                else
                {
                    // With a following element, the spiral's length is the chainage gap to it.
                    length = Math.Abs(nextChstart - Chstart);
                }
            }
        }

        /// <summary>
        /// Small-angle Helmert step for X: scale s in parts per million, rotations in arc-seconds
        /// turned into radians, then X' = X(1 + s) - Y·rZ + Z·rY + dx, with the rotation passed as
        /// Y_Rot multiplying Z. Example: X = 1,000,000 with only s = 10 gives 1,000,010.
        /// </summary>
        public double Helmert_X(double X, double Y, double Z, double dx, double Y_Rot, double Z_Rot, double s)
        {
            double sc = s * 0.000001;
            double rZ = Z_Rot / 3600 * 0.017453292519943295;
            double rX = Y_Rot / 3600 * 0.017453292519943295;

            double returnNumber = X + X * sc - Y * (rZ) + Z * rX + dx;
            return (returnNumber);
        }

        /// <summary>
        /// Y counterpart: Y' = X·rZ + Y(1 + s) - Z·rX + dy, in the same units as Helmert_X.
        /// </summary>
        public double Helmert_Y(double X, double Y, double z, double dy, double X_Rot, double Z_Rot, double s)
        {
            double sc = s * 0.000001;

            double rX = X_Rot / (3600) * 0.017453292519943295;
            double rZ = Z_Rot / (3600) * 0.017453292519943295;

            double returnNumber = ((X * rZ) + (Y) + (Y * sc) - (z * rX) + dy);
            return returnNumber;
        }

        /// <summary>
        /// Z counterpart: Z' = -X·rY + Y·rX + Z(1 + s) + dz.
        /// </summary>
        public double Helmert_Z(double X, double Y, double z, double dz, double X_Rot, double Y_Rot, double s)
        {
            double sc = s * 0.000001;

            double rX = X_Rot / (3600) * 0.017453292519943295;
            double rY = Y_Rot / (3600) * 0.017453292519943295;

            double returnNumber = ((-1) * X * rY + Y * rX + z + z * sc + dz);
            return returnNumber;
        }

        /// <summary>
        /// Geodetic latitude in degrees from geocentric X, Y, Z on the ellipsoid with semi-axes A
        /// and b. e2 is the first eccentricity squared, and the starting estimate atan(z / (p(1 -
        /// e2))) is refined by Iterate_XYZ_to_Lat.
        /// </summary>
        public double XYZ_to_Lat(double X, double Y, double z, double A, double b)
        {
            double PHINaught = Math.Sqrt((Math.Pow(X, 2)) + (Math.Pow(Y, 2)));
            double e2 = ((Math.Pow(A, 2)) - (Math.Pow(b, 2))) / (Math.Pow(A, 2));
            double PHI1 = Math.Atan(z / (PHINaught * (1 - e2)));
            return (Iterate_XYZ_to_Lat(A, e2, PHI1, z, PHINaught) * 57.29577951308232);
        }

        /// <summary>
        /// Fixed-point iteration in radians: each pass recomputes the prime vertical radius v at
        /// the current latitude and a new latitude from it, repeating until two passes differ by at
        /// most 1e-9. The do-while always runs at least one more pass after the initial update.
        /// </summary>
        public double Iterate_XYZ_to_Lat(double A, double e2, double PHI1, double z, double RootXYSqr)
        {
            double v = A / Math.Sqrt(1 - e2 * (Math.Pow(Math.Sin(PHI1), 2)));
            double PHI2 = Math.Atan((z + (e2 * v * Math.Sin(PHI1))) / RootXYSqr);
            do
            {
                PHI1 = PHI2;
                v = A / Math.Sqrt(1 - e2 * (Math.Pow(Math.Sin(PHI1), 2)));
                PHI2 = Math.Atan((z + e2 * v * Math.Sin(PHI1)) / RootXYSqr);
            } while (Math.Abs(PHI1 - PHI2) > 0.000000001);

            return PHI2;
        }

        /// <summary>
        /// Longitude in degrees with quadrant correction: X ≥ 0 gives atan(Y/X) in -90..90, and
        /// negative X adds 180 for Y ≥ 0 and subtracts 180 otherwise, so the range is -180..180.
        /// Example: X = -1, Y = 1 gives -45 + 180 = 135. X = 0 with Y &gt; 0 gives atan(+∞) = 90.
        /// </summary>
        public double XYZ_to_Long(double X, double Y)
        {
            if (X >= 0) { return (Math.Atan(Y / X) * 57.29577951308232); }
            if (X < 0 & Y >= 0) { return (Math.Atan(Y/X) * 57.29577951308232 + 180); }
            else { return (Math.Atan(Y / X) * 57.29577951308232 - 180); }
        }

        /// <summary>
        /// Ellipsoidal height from XYZ: p / cos(phi) - v, with phi from XYZ_to_Lat turned back into
        /// radians.
        /// </summary>
        public double XYZ_to_H(double X, double Y, double z, double A, double b)
        {
            double phi = XYZ_to_Lat(X, Y, z, A, b) * 0.017453292519943295;
            double rootSqrXY = Math.Sqrt((Math.Pow(X, 2)) + (Math.Pow(Y, 2)));
            double e2 = ((Math.Pow(A, 2)) - (Math.Pow(b, 2))) / (Math.Pow(A, 2));
            double v = A / Math.Sqrt(1 - e2 * (Math.Pow(Math.Sin(phi), 2)));
            return ((rootSqrXY / Math.Cos(phi) - v));
        }

        /// <summary>
        /// Geodetic to geocentric X, with angles in degrees and height in the units of A. Example:
        /// latitude 0, longitude 0, height 0 give X = A.
        /// </summary>
        public double Lat_Long_H_to_X(double phi, double LAM, double h, double A, double b)
        {
            double PHI = phi * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double e2 = (A* A- b * b) / (A* A);
            double v = A / Math.Sqrt(1 - e2 * (Math.Pow(Math.Sin(PHI), 2)));
            return ((v + h) * Math.Cos(PHI) * Math.Cos(lam));
        }

        /// <summary>
        /// Y counterpart of Lat_Long_H_to_X, using Squared instead of Math.Pow.
        /// </summary>
        public double Lat_Long_H_to_Y(double phi, double LAM, double h, double A, double b)
        {
            double PHI = phi * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double e2 = (Squared(A) - Squared(b)) / Squared(A);
            double v = A / Math.Sqrt(1 - e2 * Squared(Math.Sin(PHI)));
            return ((v + h) * Math.Cos(PHI) * Math.Sin(lam));
        }

        /// <summary>
        /// Geocentric Z. Example: latitude 90 and height 0 give v(1 - e2) = b.
        /// </summary>
        public double Lat_H_to_Z(double phi, double h, double A, double b)
        {
            double PHI = phi * 0.017453292519943295;
            double e2 = (Squared(A) - Squared(b)) / Squared(A);
            double v = A / Math.Sqrt(1 - e2 * Squared(Math.Sin(PHI)));
            return ((v * (1 - e2) + h) * Math.Sin(PHI));
        }

        /// <summary>
        /// Transverse Mercator easting from latitude and longitude in degrees: false easting e0
        /// plus a series in the longitude difference from LAM0, with the ellipsoid axes scaled by
        /// f0. The local named Cos holds v·cos(PHI), the first-order term. On the central meridian,
        /// LAM equal to LAM0, the result is exactly e0.
        /// </summary>
        public double Lat_Long_to_East(double phi, double LAM, double A, double b, double e0, double f0, double PHI0, double LAM0)
        {
            double PHI = phi * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double Lam0 = LAM0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Squared(afo) - Squared(bfo)) / Squared(afo);
            double n = (afo - bfo) / (afo + bfo);
            double v = afo / Math.Sqrt(1 - e2 * Squared(Math.Sin(PHI)));
            double rho = v * (1 - e2) / (1 - e2 * Squared(Math.Sin(PHI)));
            double eta2 = v / rho - 1;
            double dLam = lam - Lam0;
            double Cos = v * Math.Cos(PHI);
            double T2 = v / 6 * Math.Pow(Math.Cos(PHI), 3) * (v / rho - Math.Pow(Math.Tan(PHI), 2));
            double T3 = v / 120 * Math.Pow(Math.Cos(PHI), 5) * (5 - 18 * Squared(Math.Tan(PHI)) + Math.Pow(Math.Tan(PHI), 4) + 14 * eta2 - 58 * Math.Pow(Math.Tan(PHI), 2) * eta2);
            return (e0 + dLam * Cos + Math.Pow(dLam, 3) * T2 + Math.Pow(dLam, 5) * T3);
        }

        /// <summary>
        /// Northing: meridian arc from PHI0 to the latitude by Marc, plus n0, plus even-power terms
        /// in the longitude difference. At LAM = LAM0 and phi = PHI0 it returns n0.
        /// </summary>
        public static double Lat_Long_to_North(double phi, double LAM, double A, double b, double e0, double n0, double f0, double PHI0, double LAM0)
        {
            double PHI = phi * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double phi0 = PHI0 * 0.017453292519943295;
            double Lam0 = LAM0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double n = (afo - bfo) / (afo + bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(PHI), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(PHI), 2));
            double eta2 = v / rho - 1;
            double dLam = lam - Lam0;
            double Ma = Marc(bfo, n, phi0, PHI) + n0;
            double T1 = v / 2 * Math.Sin(PHI) * Math.Cos(PHI);
            double T2 = v / 24 * Math.Sin(PHI) * Math.Pow(Math.Cos(PHI), 3) * (5 - Math.Pow(Math.Tan(PHI), 2) + 9 * eta2);
            double T3 = v / 720 * Math.Sin(PHI) * Math.Pow(Math.Cos(PHI), 5) * (61 - 58 * Math.Pow(Math.Tan(PHI), 2) + Math.Pow(Math.Tan(PHI), 4));
            return (Ma + Math.Pow(dLam, 2) * T1 + Math.Pow(dLam, 4) * T2 + Math.Pow(dLam, 6) * T3);
        }

        /// <summary>
        /// Meridian arc length from PHI0 to phi, both in radians, on the scaled ellipsoid, as a
        /// series in n; 0 when phi equals PHI0.
        /// </summary>
        public static double Marc(double bf0, double n, double PHI0, double phi)
        {
            return bf0 * ((1 + n + 1.25 * (n * n) + 1.25 * (n * n * n)) * (phi - PHI0) - (3 * n + 3 * (n * n) + 2.625 * (n * n * n)) * Math.Sin(phi - PHI0) * Math.Cos(phi + PHI0) + (1.875 * (n * n) + 1.875 * (n * n * n)) * Math.Sin(2 * (phi - PHI0)) * Math.Cos(2 * (phi + PHI0)) - 1.4583333333333333 * (n * n * n) * Math.Sin(3 * (phi - PHI0)) * Math.Cos(3 * (phi + PHI0)));
        }

        /// <summary>
        /// Inverse projection for latitude: InitialLat finds the latitude on the central meridian
        /// whose arc matches the northing, then even powers of the easting offset E reduce it. With
        /// east equal to e0 the result is that footpoint latitude in degrees.
        /// </summary>
        public static double E_N_to_Lat(double east, double north, double A, double b, double e0, double n0, double f0, double PHI0, double LAM0)
        {
            double phi0 = PHI0 * 0.017453292519943295;
            phi0 = PHI0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double n = (afo - bfo) / (afo + bfo);
            double E = east - e0;
            double fiprime = InitialLat(north, n0, afo, phi0, n, bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double eta2 = v / rho - 1;
            double VII = Math.Tan(fiprime) / (2 * rho * v);
            double VIII = Math.Tan(fiprime) / (24 * rho * Math.Pow(v, 3)) * (
                                                                            5 + 3 * Math.Pow(Math.Tan(fiprime), 2) + eta2 - 9 * eta2 * Math.Pow(Math.Tan(fiprime), 2));
            double IX = Math.Tan(fiprime) / (720 * rho * Math.Pow(v, 5)) * (61 + 90 * Math.Pow(Math.Tan(fiprime), 2) + 45 * Math.Pow(Math.Tan(fiprime), 4));
            return (fiprime - (Math.Pow(E, 2)) * VII + (Math.Pow(E, 4)) * VIII - (Math.Pow(E, 6)) * IX) * 57.29577951308232;
        }

        /// <summary>
        /// Solves Marc(PHI) = north - n0 for PHI iteratively: each pass adds the remaining arc
        /// error divided by afo, until the error is within 0.00001 in northing units. The first
        /// estimate treats the arc as a circle of radius afo. When that estimate already meets the
        /// tolerance the loop is skipped and PHI2, one correction further, is returned.
        /// </summary>
        public static double InitialLat(double north, double n0, double afo, double PHI0, double n, double bfo)
        {
            double PHI1 = ((north - n0) / afo) + PHI0;
            double M = Marc(bfo, n, PHI0, PHI1);
            double PHI2 = ((north - n0 - M) / afo) + PHI1;
            for (; Math.Abs(north - n0 - M) > 0.00001;)
            {
                PHI2 = ((north - n0 - M) / afo) + PHI1;
                M = Marc(bfo, n, PHI0, PHI2);
                PHI1 = PHI2;
            }

            return PHI2;
        }

        /// <summary>
        /// Longitude from grid: odd powers of the easting offset are added to LAM0 in radians, then
        /// the sum is turned into degrees. With east equal to e0 it returns LAM0.
        /// </summary>
        public static double E_N_to_Long(double east, double north, double A, double b, double e0, double n0, double f0, double PHI0, double LAM0)
        {
            double phi0 = PHI0 * 0.017453292519943295;
            double Lam0 = LAM0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = ((Math.Pow(afo, 2)) - (Math.Pow(bfo, 2))) / (Math.Pow(afo, 2));
            double n = (afo - bfo) / (afo + bfo);
            double E = east - e0;
            double fiprime = InitialLat(north, n0, afo, phi0, n, bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double psi = v / rho;
            double sec = Math.Pow(Math.Cos(fiprime), -1) / v;
            double X = Math.Pow(Math.Cos(fiprime), -1) / (6 * Math.Pow(v, 3)) * (psi + 2 * Math.Pow(Math.Tan(fiprime), 2));
            double XI = Math.Pow(Math.Cos(fiprime), -1) / (120 * Math.Pow(v, 5)) * (5 + 28 * Math.Pow(Math.Tan(fiprime), 2) + 24 * Math.Pow(Math.Tan(fiprime), 4));
            double XIa = Math.Pow(Math.Cos(fiprime), -1) / (5040 * Math.Pow(v, 7)) * (61 + 662 * Math.Pow(Math.Tan(fiprime), 2) + 1320 * Math.Pow(Math.Tan(fiprime), 4) + 720 * Math.Pow(Math.Tan(fiprime), 6));

            return (Lam0 + E * sec - (Math.Pow(E, 3)) * X + (Math.Pow(E, 5)) * XI - (Math.Pow(E, 7)) * XIa) * 57.29577951308232;
        }

        /// <summary>
        /// Grid convergence in degrees from latitude and longitude, an odd series in the longitude
        /// difference; 0 on the central meridian.
        /// </summary>
        public static double Lat_Long_to_C(double phi, double LAM, double LAM0, double A, double b, double f0)
        {
            double PHI = phi * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double Lam0 = LAM0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(PHI), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(PHI), 2));
            double eta2 = v / rho - 1;
            double dLam = lam - Lam0;
            double T1 = Math.Sin(PHI);
            double T2 = Math.Sin(PHI) * Math.Pow(Math.Cos(PHI), 2) / 3 * (1 + 3 * eta2 + 2 * Math.Pow(eta2, 2));
            double T3 = Math.Sin(PHI) * Math.Pow(Math.Cos(PHI), 4) / 15 * (2 - Math.Pow(Math.Tan(PHI), 2));
            return (57.29577951308232 * (dLam * T1 + Math.Pow(dLam, 3) * T2 + Math.Pow(dLam, 5) * T3));
        }

        /// <summary>
        /// Grid convergence in degrees from easting and northing at the footpoint latitude; 0 when
        /// east equals e0. TrueAzimuth adds it to the grid bearing.
        /// </summary>
        public static double E_N_to_C(double east, double north, double A, double b, double e0, double n0, double f0, double PHI0)
        {
            // Calculate meridional radius of curvature
            double phi0 = PHI0 * 0.017453292519943295;
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double n = (afo - bfo) / (afo + bfo);
            double E = east - e0;
            double fiprime = InitialLat(north, n0, afo, phi0, n, bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double eta2 = v / rho - 1;
            double yII = Math.Tan(fiprime) / v;
            double yIII = Math.Tan(fiprime) / (3 * Math.Pow(v, 3)) * (1 + Math.Pow(Math.Tan(fiprime), 2) - eta2 - 2 * Math.Pow(eta2, 2));
            double yIV = Math.Tan(fiprime) / (15 * Math.Pow(v, 5)) * (2 + 5 * Math.Pow(Math.Tan(fiprime), 2) + 3 * Math.Pow(Math.Tan(fiprime), 4));
            return (57.29577951308232 * (E * yII - Math.Pow(E, 3) * yIII + Math.Pow(E, 5) * yIV));
        }

        /// <summary>
        /// Point scale factor from latitude and longitude; exactly f0 when LAM equals LAM0.
        /// </summary>
        private double latLongToLSF(double PHI, double LAM, double LAM0, double a, double b, double f0)
        {
            double phi = PHI * 0.017453292519943295;
            double lam = LAM * 0.017453292519943295;
            double Lam0 = LAM0 * 0.017453292519943295;
            // Calculate meridional radius of curvature
            double afo = a * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double v = afo / Math.Sqrt(1 - e2 * Math.Sin(phi));
            double rho = v * (1 - e2) / (1 - e2 * Math.Sin(phi));
            double eta2 = v / rho - 1;
            double dLam = lam - Lam0;
            double T2 = Math.Pow(Math.Cos(phi), 2) / 2 * (1 + eta2);
            double T3 = Math.Pow(Math.Cos(phi), 4) / 24 * (5 - 4 * Math.Pow(Math.Tan(phi), 2) + 14 * eta2 - 28 * Math.Pow(Math.Tan(phi * eta2), 2));
            return (f0 * (1 + Math.Pow(dLam, 2) * T2 + Math.Pow(dLam, 4) * T3));
        }

        /// <summary>
        /// Point scale factor from grid coordinates: f0 times one plus even powers of the easting
        /// offset, so exactly f0 on the central meridian and larger away from it.
        /// </summary>
        public static double E_N_to_LSF(double east, double north, double A, double b, double e0, double n0, double f0, double PHI0)
        {
            // Calculate meridional radius of curvature
            double phi0 = PHI0 * 0.017453292519943295;
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double n = (afo - bfo) / (afo + bfo);
            double E = east - e0;
            double fiprime = InitialLat(north, n0, afo, phi0, n, bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double eta2 = v / rho - 1;
            double X = 1 / (2 * rho * v);
            double XI = (1 + 4 * eta2) / (24 * Math.Pow(rho, 2) * Math.Pow(v, 2));
            return (f0 * (1 + Math.Pow(E, 2) * X + Math.Pow(E, 4) * XI));
        }

        /// <summary>
        /// Arc-to-chord correction in degrees for the line from the At point to the To point,
        /// evaluated at the latitude of the mean northing: (2(AtEast - e0) + (ToEast -
        /// e0))·(AtNorth - ToNorth) / (6νρ). It is 0 when both points share a northing, and its
        /// sign follows AtNorth - ToNorth.
        /// </summary>
        public static double E_N_to_t_minus_T(double AtEast, double AtNorth, double ToEast, double ToNorth, double A, double b, double e0, double n0, double f0, double PHI0)
        {
            // East2 is Folldown, East1 is At station, 
            // North1 is At Station North, North2 is folldown north
            double phi0 = PHI0 * 0.017453292519943295;
            double afo = A * f0;
            double bfo = b * f0;
            double e2 = (Math.Pow(afo, 2) - Math.Pow(bfo, 2)) / Math.Pow(afo, 2);
            double n = (afo - bfo) / (afo + bfo);
            double fiprime = InitialLat((AtNorth+ToNorth)/2, n0, afo, phi0, n, bfo);
            double v = afo / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double rho = v * (1 - e2) / (1 - e2 * Math.Pow(Math.Sin(fiprime), 2));
            double XIV = 1 / (6 * v * rho);
            return (57.29577951308232 * (2*(AtEast-e0)+(ToEast-e0)) * (AtNorth-ToNorth) * XIV);
        }

        /// <summary>
        /// Azimuth in degrees from the At point to the To point: the grid bearing plus the
        /// convergence at the At point, minus the arc-to-chord correction, folded into 0..360 once.
        /// </summary>
        public static double TrueAzimuth(double AtEast, double AtNorth, double ToEast, double ToNorth, double A, double b, double e0, double n0, double f0, double PHI0)
        {
            // The local named North holds the east difference and R the north difference.
            double North = ToEast - AtEast;
            double R = ToNorth - AtNorth;
            double angle = 0;
            double P = 0;
            double azimuth = 0;
            // No east difference: 180 when heading south, otherwise 0, coincident points included.
            if (North == 0)
            {
                if (R < 0)
                {
                    angle = 180;
                }
                else
                {
                    angle = 0;
                }
            }
            else
            {
                // The grid bearing is 90 - atan(dN/dE) in degrees for eastward lines and 270 -
                // atan(dN/dE) for westward ones. Example: 1 east and 1 north give 90 - 45 = 45; 1
                // west and 1 north give 270 - (-45) = 315.
                double t = R / North;
                P = 57.29577951308232 * Math.Atan(t);
                if (North > 0)
                {
                    angle = 90 - P;
                }
                if (North < 0)
                {
                    angle = 270 - P;
                }
            }
            double Cvar = E_N_to_C(AtEast, AtNorth, A, b, e0, n0, f0, PHI0);
            double TmT = E_N_to_t_minus_T(AtEast, AtNorth, ToEast, ToNorth, A, b, e0, n0, f0, PHI0);
            double azimuthX = angle + Cvar - TmT;
            // One correction each way; a sum of exactly 360 stays 360.
            if (azimuthX < 0)
            {
                azimuth = azimuthX + 360;
            }
            else
            {
                if (azimuthX > 360)
                {
                    azimuth = azimuthX - 360;
                }
                else
                {
                    azimuth = azimuthX;
                }
            }
            return azimuth;
        }

        /// <summary>
        /// Math.Pow(num, 2); used by the Y and Z geocentric conversions and Lat_Long_to_East.
        /// </summary>
        public double Squared(double num)
        {
            return Math.Pow(num, 2);
        }

        /// <summary>
        /// WGS84 latitude, longitude and height to site grid: geocentric XYZ on the WGS84 axes, the
        /// Helmert shift with the p_ parameters, latitude and longitude on the P_A/P_B ellipsoid,
        /// then the projection with ts.PHIO and ts.LAMO converted from radians to degrees. est,
        /// nrth and lev are value parameters, so the caller receives easting and northing only
        /// through the returned pair and the computed lev is not passed back.
        /// </summary>
        public KeyValuePair<double, double> ENLFromLatLongAlt(double lat, double lng, double alt, double est, double nrth, double lev, transformationSettings ts)
        {
            double X = Lat_Long_H_to_X(lat, lng, alt, ts.WGS84_A, ts.WGS84_B);
            double Y = Lat_Long_H_to_Y(lat, lng, alt, ts.WGS84_A, ts.WGS84_B);
            double Z = Lat_H_to_Z(lat, alt, ts.WGS84_A, ts.WGS84_B);
            // All three Helmert calls read the same unshifted X, Y and Z, so their order does not
            // matter.
            double XX = Helmert_X(X, Y, Z, ts.p_translation_parallel_to_X, ts.p_rotation_about_Y, ts.p_rotation_about_Z, ts.p_scale_change);
            double YY = Helmert_Y(X, Y, Z, ts.p_translation_parallel_to_Y, ts.p_rotation_about_X, ts.p_rotation_about_Z, ts.p_scale_change);
            double ZZ = Helmert_Z(X, Y, Z, ts.p_translation_parallel_to_Z, ts.p_rotation_about_X, ts.p_rotation_about_Y, ts.p_scale_change);
            double latFinal = XYZ_to_Lat(XX, YY, ZZ, ts.P_A, ts.P_B);
            double lngFinal = XYZ_to_Long(XX, YY);

            // A site scale of 0 is treated as 1 so the divisions below stay finite.
            if (ts.siteScale == 0)
            {
                ts.siteScale = 1;
            }

            // Projected values are divided by the site scale and then the site shift is
            // subtracted; LatLongAltFromENL applies the same two steps in reverse order.
            est = (Lat_Long_to_East(latFinal, lngFinal, ts.P_A, ts.P_B, ts.P_EO, ts.P_FO, (ts.PHIO * 180 / Math.PI), (ts.LAMO * 180 / Math.PI)) / ts.siteScale) - ts.siteShiftE;
            nrth = (Lat_Long_to_North(latFinal, lngFinal, ts.P_A, ts.P_B, ts.P_EO, ts.P_NO, ts.P_FO, (ts.PHIO * 180 / Math.PI), (ts.LAMO * 180 / Math.PI)) / ts.siteScale) - ts.siteShiftN;
            lev = ZZ;
            return new KeyValuePair<double, double>(est, nrth);
        }

        /// <summary>
        /// Inverse of ENLFromLatLongAlt: the site shift is added back and the sum multiplied by the
        /// site scale first, then grid goes to the local ellipsoid, through the reverse Helmert
        /// shift, and back to WGS84. Only latitude and longitude are returned.
        /// </summary>
        public KeyValuePair<double, double> LatLongAltFromENL(double est, double nrth, double lev, double lat, double lng, double alt, transformationSettings ts)
        {

            est = (est + ts.siteShiftE) * ts.siteScale;
            nrth =  (nrth + ts.siteShiftN) * ts.siteScale;
            double X, Y, Z;
            // latRad and lngRad hold degrees, which E_N_to_Lat and E_N_to_Long return and
            // Lat_Long_H_to_X expects.
            double latRad = E_N_to_Lat(est, nrth, ts.P_A, ts.P_B, ts.P_EO, ts.P_NO, ts.P_FO, (ts.PHIO * 180 / Math.PI), (ts.LAMO * 180 / Math.PI));
            double lngRad = E_N_to_Long(est, nrth, ts.P_A, ts.P_B, ts.P_EO, ts.P_NO, ts.P_FO, (ts.PHIO * 180 / Math.PI), (ts.LAMO * 180 / Math.PI));
            // The caller's alt supplies the height for the geocentric step.
            X = Lat_Long_H_to_X(latRad, lngRad, alt, ts.P_A, ts.P_B);
            Y = Lat_Long_H_to_Y(latRad, lngRad, alt, ts.P_A, ts.P_B);
            Z = Lat_H_to_Z(latRad, alt, ts.P_A, ts.P_B);
            // The shift here reads its parameters through the z_ methods of ts, where the forward
            // direction reads p_ values; X, Y and Z again all go in unshifted.
            double XX = Helmert_X(X, Y, Z, ts.z_translation_parallel_to_X(), ts.z_rotation_about_Y(), ts.z_rotation_about_Z(), ts.z_scale_change());
            double YY = Helmert_Y(X, Y, Z, ts.z_translation_parallel_to_Y(), ts.z_rotation_about_X(), ts.z_rotation_about_Z(), ts.z_scale_change());
            double ZZ = Helmert_Z(X, Y, Z, ts.z_translation_parallel_to_Z(), ts.z_rotation_about_X(), ts.z_rotation_about_Y(), ts.z_scale_change());
            // Latitude and longitude come back on the WGS84 axes.
            var lat1 = XYZ_to_Lat(XX, YY, ZZ, ts.WGS84_A, ts.WGS84_B);
            var lng1 = XYZ_to_Long(XX, YY);
            alt = XYZ_to_H(XX, YY, ZZ, ts.P_A, ts.P_B);
            lat = lat1;
            lng = lng1;

            return new KeyValuePair<double, double>(lat, lng);
        }

        /// <summary>
        /// Same side test as functionOnLine3 as an instance method returning int; without the
        /// catch, NaN input makes Math.Sign throw ArithmeticException.
        /// </summary>
        public int FNonline3(double x1, double y1, double x2, double y2, double x, double y, double tol)
        {
            double i = (((x - x1) * (y2 - y)) - ((y - y1) * (x2 - x)));
            if (Math.Abs(i) < tol * tol) { return 0; }
            else { return Math.Sign(i); }
        }

        /// <summary>
        /// Great-circle distance by the spherical law of cosines, inputs in degrees. The central
        /// angle in degrees is scaled by 60 · 1.1515; unit 'K' multiplies that by 1.609344 and 'M'
        /// by 1609.344, while any other character returns the unscaled value. For identical or very
        /// close points rounding can push the cosine just above 1, where Math.Acos returns NaN.
        /// </summary>
        public static double calcDistBetween2Coords(double lat1, double lng1, double lat2, double lng2, char unit)
        {
            var theta = lng1 - lng2;
            var dist = System.Math.Sin(degToRad(lat1)) * System.Math.Sin(degToRad(lat2)) + System.Math.Cos(degToRad(lat1)) * System.Math.Cos(degToRad(lat2)) * System.Math.Cos(degToRad(theta));
            dist = System.Math.Acos(dist);
            dist = radToDeg(dist);
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            if (unit == 'M')
            {
                dist = dist * 1.609344 * 1000;
            }              

            return dist;
        }

        /// <summary>
        /// Degrees to radians; the same value as DegreeToRadian, but static.
        /// </summary>
        public static double degToRad(double deg)
        {
            return (deg * System.Math.PI / 180);
        }

        /// <summary>
        /// Radians to degrees by dividing by π first; the 180/π literal used elsewhere gives the
        /// same value to within rounding.
        /// </summary>
        public static double radToDeg(double rad)
        {
            return (rad / System.Math.PI * 180);
        }
    }
}
