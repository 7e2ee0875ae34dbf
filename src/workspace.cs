/*
 * Holds the app's shared state and the data shapes the rest of the program passes around. The
 * workspace object keeps folder and file names, display and map settings, the layer list and the
 * alignments as plain public fields that other code reads and writes directly. startLocator must
 * be called to begin location updates, after which devicePosition is filled in asynchronously from
 * the geolocator. The nested dataTypes class has static field-code helpers, which turn a
 * space-separated code string such as "LP/ST/CL TREE" into fieldCode records and back. It also
 * holds many small containers for points, bounds, point clouds, triangles, alignment elements and
 * cross sections, several of which call into helpers for geometry, colour and code parsing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms;
using System.Linq;
using alignments;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace AlignmentViewer
{
	public class workspace
	{
		/// <summary>
		/// Keeps its default value until initLocator obtains a first fix; if initLocator fails,
		/// this field is left as it was.
		/// </summary>
		public Xamarin.Forms.GoogleMaps.Position devicePosition;
		public IGeolocator locator;
		public string datapath;
		public string currentFolder;
		public string currentAlignment;
		public string currentPins;
		public string currentLines;
		public string currentTransformation;
		/// <summary>
		/// Starts with all six limits at zero from the parameterless constructor; see
		/// nrgVector3Bounds for why setInitialBounds should come before updateBounds.
		/// </summary>
		public workspace.dataTypes.nrgVector3Bounds workspaceBounds = new workspace.dataTypes.nrgVector3Bounds();
		public alignment Alignments = new alignment();
		public List<workspace.dataTypes.nrgLayer> LayerList = new List<workspace.dataTypes.nrgLayer>();

		/// <summary>
		/// Display and map settings that other code reads and writes directly; numeric ones start
		/// at 0, flags start false and string settings start as null.
		/// </summary>
		public int decimalDisplay = 0;
		public string fontSize;
		public int mapType = 0;
		public bool scrollMap = false;
		public bool crosshairs = false;
		public List<string> listDirectory = new List<string>();
		public string offsetDisplay;
		public string internationalDisplay;
		public double widthScale = 0;
		public string pinType;
		public bool landscape = false;
		public bool crossSection = false;
		public string menuExpanded;
		public bool chainageFormat = false;
		public double distance = 0;
		public bool scale = false;
		public double vertExag = 0;
		public string countryCode;
		public bool scaleBar;
		public double elevationDistance;
		public double offsetCenter;
		public bool centeredByOffset;
		public bool locked;

		public transformationSettings transformation;
		public Xamarin.Forms.GoogleMaps.Position pos;
		public double radius;
		public helpers helper = new helpers();

		/// <summary>
		/// Stores the plugin's current geolocator and starts initLocator without awaiting it, so
		/// this returns before any position is known and devicePosition is written later, when the
		/// awaited calls complete.
		/// </summary>
		public void startLocator()
		{
			this.locator = CrossGeolocator.Current;
			initLocator();
		}

		/// <summary>
		/// Restarts listening from scratch: a running listener is stopped first, then updates are
		/// requested no more often than every 500 ms or 0.1 units of movement, with 100 as the
		/// desired accuracy. It then waits up to 5 seconds for one position and copies its latitude
		/// and longitude into devicePosition. Any exception raised by these calls is caught and
		/// ignored, and devicePosition keeps its previous value.
		/// </summary>
		async Task initLocator()
		{
			try
			{
				var locator = CrossGeolocator.Current;
				if (locator.IsListening)
					await locator.StopListeningAsync();

				var t = await locator.StartListeningAsync(TimeSpan.FromMilliseconds(500), 0.1);
				locator.DesiredAccuracy = 100;

				locator.PositionError += (sender, args) => { };
				var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(5000));
				this.devicePosition = new Xamarin.Forms.GoogleMaps.Position(position.Latitude, position.Longitude);
			}
			catch(Exception e)
			{
			}
		}

		public workspace()
		{
		}
		/// <summary>
		/// Static field-code parsing plus the nested data classes; it has no instance state of its
		/// own.
		/// </summary>
		public class dataTypes
		{
			/// <summary>
			/// Splits a code string into fieldCode records, keeping only switches from a small
			/// known set and dropping anything unrecognised, unlike parseFieldCodeStringToList.
			/// Each space-separated segment is split on "/": the first part is the major code and
			/// its break-line flag comes from checkIfBreakLine. Example: "lp/st/cl tree" gives LP
			/// with switches ST and CL, then TREE with none.
			/// </summary>
			public static List<dataTypes.fieldCode> importFieldCodeStringToList(string inputCodeString)
			{
				List<string> plusMinus = new List<string>();
				plusMinus.Add("+");
				plusMinus.Add("-");
				List<dataTypes.fieldCode> fieldCodeList = new List<dataTypes.fieldCode>();
				string majCode = "";
				// Only trailing spaces are trimmed and splitting keeps empty entries, so a leading
				// space or two adjacent spaces produce a fieldCode with an empty major code.
				string[] codeLine = inputCodeString.ToUpper().TrimEnd(' ').Split(new string[] { " " }, StringSplitOptions.None); // gets split into list of segments by space
				foreach (string codeSegment in codeLine)
				{
					bool isBreakLine = false;
					string[] codeGroup = codeSegment.Split(new string[] { "/" }, StringSplitOptions.None);
					majCode = codeGroup[0].ToString();
					isBreakLine = dataTypes.checkIfBreakLine(majCode);
					string switchString = "";
					List<dataTypes.codeSwitch> codeSwitchList = new List<dataTypes.codeSwitch>();
					// Switches are read only when the part right after the first slash is
					// non-empty; "LP//ST" therefore keeps no switches at all, because codeGroup[1]
					// is empty.
					if (codeGroup.GetLength(0) > 1 && codeGroup[1].Length > 0) // code switches exist
					{
						for (int x = 1; x < codeGroup.GetLength(0); x++)
						{

							// The tests run in order and each match overwrites switchString, so
							// the last matching test wins. Traces: "ST" gives ST; "STCV" matches
							// ST, then STCV, and ends empty; "RGB10,20,30" is kept whole; "CLTR"
							// matches CL, then TR, and ends empty; "-0.5" gives just "-", so the
							// number is not kept; a switch matching nothing stays empty and is
							// skipped below.
							switchString = "";
							if (codeGroup[x].Contains("ST")) switchString = "ST";
							if (codeGroup[x].Contains("STCV")) switchString = "";
							if (codeGroup[x].Contains("RGB")) switchString = codeGroup[x];
							if (codeGroup[x].Contains("CL")) switchString = "CL";
							if (codeGroup[x].Contains("TR")) switchString = "";
							if (codeGroup[x].Contains("TX")) switchString = "";
							if (codeGroup[x].Contains("TY")) switchString = "";
							if (codeGroup[x].StartsWith("-", StringComparison.Ordinal)) switchString = "-";
							if (codeGroup[x].StartsWith("+", StringComparison.Ordinal)) switchString = "+";

							if (switchString.Length > 0)
							{
								codeSwitchList.Add(new dataTypes.codeSwitch { code = switchString });
							}
						}
					}

					fieldCodeList.Add(new dataTypes.fieldCode { majorCode = majCode, codeSwitchList = codeSwitchList, isBreakLine = isBreakLine });
				}

				return fieldCodeList;
			}

			/// <summary>
			/// Same segment splitting and break-line test as importFieldCodeStringToList, but every
			/// switch after the major code is kept verbatim, empty ones included: "LP//ST" gives LP
			/// with switches "" and "ST", and "PT/" gives PT with one empty switch. Text made by
			/// parseFieldCodeListToString reads back into the same codes, because the trailing
			/// space it appends is removed by TrimEnd.
			/// </summary>
			public static List<dataTypes.fieldCode> parseFieldCodeStringToList(string inputCodeString)
			{
				List<dataTypes.fieldCode> fieldCodeList = new List<dataTypes.fieldCode>();
				string majCode = "";
				string[] codeLine = inputCodeString.ToUpper().TrimEnd(' ').Split(new string[] { " " }, StringSplitOptions.None); // gets split into list of segments by space
				foreach (string codeSegment in codeLine)
				{
					bool isBreakLine = false;
					string[] codeGroup = codeSegment.Split(new string[] { "/" }, StringSplitOptions.None);
					majCode = codeGroup[0].ToString();
					isBreakLine = dataTypes.checkIfBreakLine(majCode);
					List<dataTypes.codeSwitch> codeSwitchList = new List<dataTypes.codeSwitch>();
					if (codeGroup.GetLength(0) > 1) // code switches exist
					{
						for (int x = 1; x < codeGroup.GetLength(0); x++)
						{
							codeSwitchList.Add(new dataTypes.codeSwitch { code = codeGroup[x].ToString() });
						}
					}


					fieldCodeList.Add(new dataTypes.fieldCode { majorCode = majCode, codeSwitchList = codeSwitchList, isBreakLine = isBreakLine });
				}

				return fieldCodeList;
			}
			/// <summary>
			/// Rebuilds the text form: each code becomes its major code, then "/" and the switch
			/// for each switch, and every code, the last included, is followed by one space.
			/// Example: LP with ST and CL, then TREE, gives "LP/ST/CL TREE ". An empty list gives
			/// an empty string.
			/// </summary>
			public static string parseFieldCodeListToString(List<dataTypes.fieldCode> fieldCodeList)
			{
				string output = "";
				foreach (dataTypes.fieldCode singleCode in fieldCodeList)
				{
					output = output + singleCode.majorCode;

					foreach (dataTypes.codeSwitch singleSwitch in singleCode.codeSwitchList)
					{
						output = output + "/";
						output = output + singleSwitch.code;
					}
					output = output + " ";
				}
				return output;
			}

			/// <summary>
			/// Returns true when the code is not one of the listed line codes and false when it is.
			/// The test is by substring, not equality: the code is uppercased, padded and cut to
			/// four characters, and it counts as listed if any entry occurs anywhere inside that
			/// window. Traces: "PT1" gives "PT1 ", which contains "PT", so false; "XPKQ" contains
			/// "PK", also false; "LP" gives "LP  ", matches nothing and returns true; "" gives four
			/// spaces and returns true.
			/// </summary>
			public static bool checkIfBreakLine(string featureCodeString)
			{
				// The list is rebuilt on every call; repeated entries such as PGA and PP leave the
				// result unchanged, since only whether some entry matches counts.
				List<string> lineBreakList = new List<string>();
				lineBreakList.Add("LS");
				lineBreakList.Add("PK");
				lineBreakList.Add("PZ");
				lineBreakList.Add("PG");
				lineBreakList.Add("PGA");
				lineBreakList.Add("PGA");
				lineBreakList.Add("PHS");
				lineBreakList.Add("PW");
				lineBreakList.Add("PGMC");
				lineBreakList.Add("PI");
				lineBreakList.Add("PH");
				lineBreakList.Add("PP");
				lineBreakList.Add("PP");
				lineBreakList.Add("PR");
				lineBreakList.Add("PS");
				lineBreakList.Add("PD");
				lineBreakList.Add("PB");
				lineBreakList.Add("PIB");
				lineBreakList.Add("NULL");
				lineBreakList.Add("LE");
				lineBreakList.Add("PC");
				lineBreakList.Add("PCTV");
				lineBreakList.Add("PFL");
				lineBreakList.Add("PSP");
				lineBreakList.Add("BOL");
				lineBreakList.Add("PBA");
				lineBreakList.Add("PBH");
				lineBreakList.Add("PBIN");
				lineBreakList.Add("PCO");
				lineBreakList.Add("PCU");
				lineBreakList.Add("PDE");
				lineBreakList.Add("PEB");
				lineBreakList.Add("PEP");
				lineBreakList.Add("PER");
				lineBreakList.Add("PES");
				lineBreakList.Add("PFH");
				lineBreakList.Add("PGR");
				lineBreakList.Add("PGS");
				lineBreakList.Add("PGL");
				lineBreakList.Add("PGU");
				lineBreakList.Add("PGV");
				lineBreakList.Add("PHT");
				lineBreakList.Add("PIC");
				lineBreakList.Add("PINV");
				lineBreakList.Add("PIR");
				lineBreakList.Add("PIS");
				lineBreakList.Add("PIT");
				lineBreakList.Add("PL");
				lineBreakList.Add("PLP");
				lineBreakList.Add("PMA");
				lineBreakList.Add("PMR");
				lineBreakList.Add("PMS");
				lineBreakList.Add("PMT");
				lineBreakList.Add("PNT");
				lineBreakList.Add("POB");
				lineBreakList.Add("POS");
				lineBreakList.Add("POST");
				lineBreakList.Add("POT");
				lineBreakList.Add("PPY");
				lineBreakList.Add("PRE");
				lineBreakList.Add("PRG");
				lineBreakList.Add("PSC");
				lineBreakList.Add("PSE");
				lineBreakList.Add("PSL");
				lineBreakList.Add("PSN");
				lineBreakList.Add("PSS");
				lineBreakList.Add("PSV");
				lineBreakList.Add("PT");
				lineBreakList.Add("PT1");
				lineBreakList.Add("PT2");
				lineBreakList.Add("PT3");
				lineBreakList.Add("PTB");
				lineBreakList.Add("PTM");
				lineBreakList.Add("PTNL");
				lineBreakList.Add("PTP");
				lineBreakList.Add("PTR");
				lineBreakList.Add("PTS");
				lineBreakList.Add("PWM");
				lineBreakList.Add("PWR");
				lineBreakList.Add("PWS");
				lineBreakList.Add("PRS");
				lineBreakList.Add("PMK");


				// Padding with eight spaces keeps Substring(0, 4) inside the string even for an
				// empty code; characters after the fourth are ignored, so "PTNLX" is judged only
				// by "PTNL".
				bool containsBreakCheck = lineBreakList.Any((featureCodeString.ToUpper() + "        ").Substring(0, 4).Contains);
				if (!containsBreakCheck)
				{
					// A bare "L" is treated as listed too. This comparison is exact and
					// case-sensitive on the string as passed in, so a lowercase "l" is not caught
					// here; both parsers in this class pass uppercased codes.
					containsBreakCheck = featureCodeString.Equals("L");
				}

				return !containsBreakCheck;
			}

			/// <summary>
			/// Bundles a shift, rotation and scale with a list of eastNorthTransform point pairs.
			/// </summary>
			public class transformationData
			{
				//SHIFT and ROTATE
				public double shiftX { get; set; }
				public double shiftY { get; set; }
				public double rotation { get; set; }
				public double scale { get; set; }
				public List<workspace.dataTypes.eastNorthTransform> pointList = new List<workspace.dataTypes.eastNorthTransform>();

				public transformationData()
				{
					pointList = new List<workspace.dataTypes.eastNorthTransform>();
				}

				/// <summary>
				/// Copies the given pairs into a new List, so adding or removing pairs later does
				/// not change the caller's list, though the eastNorthTransform objects themselves
				/// are shared.
				/// </summary>
				public transformationData(List<workspace.dataTypes.eastNorthTransform> n_pointList, double n_shiftX, double n_shiftY, double n_rotation, double n_scale)
				{
					pointList = new List<workspace.dataTypes.eastNorthTransform>(n_pointList);
					shiftX = n_shiftX;
					shiftY = n_shiftY;
					rotation = n_rotation;
					scale = n_scale;
				}
			}
			public class tunnelShape
			{
				public float lenStart { get; set; }
				public float lenOrigin { get; set; }
				public float X { get; set; }
				public float Y { get; set; }
				public float Bearing { get; set; }
				public float Radius { get; set; }
				public float RL { get; set; }
			}
			public class nstHorizontalAlignment
			{
				public double CHSTART { get; set; }     // distance from the start of this alignment element to the start of alignment
				public double CHORIGIN { get; set; }    // chainage interval contained in this alignment element
				public double EASTING { get; set; }     // easting of the alignment element start point
				public double NORTHING { get; set; }    // northing of the alignment element start point
				public double BEARING { get; set; }     // bearing of the alignment element start point
				public double RADIUS { get; set; }      // radius of curve
				public double RL { get; set; }
			}
			public class nstVerticalAlignment
			{
				public double CHSTART { get; set; } // distance from the start of this alignment element to the start of alignment
				public double LEVEL { get; set; }   // level of point
				public double RADIUS { get; set; }  // radial length

			}
			public class nstCant
			{
				public double CHSTART { get; set; } // distance from the start of this alignment element to the start of alignment
				public List<double> CANT { get; set; }
				public nstCant()
				{
					CANT = new List<double>(); // values are left1,right1, left2, right2 etc
				}
			}


			public class crossSectionBounds
			{
				public double minOffset { get; set; }
				public double maxOffset { get; set; }
				public double minLevel { get; set; }
				public double maxLevel { get; set; }
			}

			public class chaOffLvl
			{
				public double chainage { get; set; }
				public double offset { get; set; }
				public double level { get; set; }
			}
			/// <summary>
			/// pointCount is read from pointIndexList, which the constructor creates empty, so a
			/// new object reports 0.
			/// </summary>
			public class chainageObject
			{
				public List<int> pointIndexList { get; set; }
				public double chainage { get; set; }
				public double sweep { get; set; }
				public double offset { get; set; }
				public long pointCount { get { return this.pointIndexList.Count; } }
				public chainageObject()
				{
					this.pointIndexList = new List<int>();
				}

			}
			public class crossSectionPoint
			{
				public workspace.dataTypes.nrgVector3 coord { get; set; }
				public double chainage { get; set; }
				public double offset { get; set; }
				public double level { get; set; }
				public double brg { get; set; }
				public double distance { get; set; }
				public workspace.dataTypes.nrgColor4 colour { get; set; }

				public crossSectionPoint()
				{
					coord = new workspace.dataTypes.nrgVector3();
					colour = new nrgColor4();

				}

			}
			public class gpfV2Point
			{
				public string pointNumber { get; set; }
				public string fieldCode { get; set; }
				public double X { get; set; }
				public double Y { get; set; }
				public double Z { get; set; }
				public string notes { get; set; }
			}
			public class eastNorthTransform
			{
				public double x1 { get; set; }
				public double y1 { get; set; }
				public double x2 { get; set; }
				public double y2 { get; set; }
			}
			/// <summary>
			/// Axis-aligned minimum and maximum box in X, Y and Z.
			/// </summary>
			public class nrgVector3Bounds
			{
				public double maxX { get; set; }
				public double minX { get; set; }
				public double maxY { get; set; }
				public double minY { get; set; }
				public double maxZ { get; set; }
				public double minZ { get; set; }

				/// <summary>
				/// Copies the six limits, so the new bounds can change without affecting the
				/// source.
				/// </summary>
				public nrgVector3Bounds(nrgVector3Bounds newBounds)
				{
					this.maxX = newBounds.maxX;
					this.maxY = newBounds.maxY;
					this.maxZ = newBounds.maxZ;
					this.minX = newBounds.minX;
					this.minY = newBounds.minY;
					this.minZ = newBounds.minZ;
				}

				/// <summary>
				/// Leaves every limit at zero; call setInitialBounds with the first point before
				/// passing further points to updateBounds.
				/// </summary>
				public nrgVector3Bounds()
				{

				}

				/// <summary>
				/// Swaps min and max where they are reversed, for X and Y only; the Z limits are
				/// left as they are. Example: minX 50 and maxX 10 become minX 10 and maxX 50.
				/// </summary>
				public void fix()
				{
					if (this.minX > this.maxX)
					{
						double tempN = this.maxX;
						double tempX = this.minX;

						this.minX = tempN;
						this.maxX = tempX;
					}
					if (this.minY > this.maxY)
					{
						double tempN = this.maxY;
						double tempX = this.minY;

						this.minY = tempN;
						this.maxY = tempX;
					}
				}

				public void setInitialBounds(workspace.dataTypes.nrgVector3 point)
				{
					this.maxX = point.X;
					this.minX = point.X;
					this.maxY = point.Y;
					this.minY = point.Y;
					this.maxZ = point.Z;
					this.minZ = point.Z;
				}

				/// <summary>
				/// Widens each axis on its own to take in the point and never shrinks a limit.
				/// Starting from zeros instead of setInitialBounds pulls the origin into the box:
				/// for points with X from 300000 to 300100, minX would stay 0.
				/// </summary>
				public void updateBounds(workspace.dataTypes.nrgVector3 point)
				{
					if (point.X > this.maxX)
					{
						this.maxX = point.X;
					}
					if (point.X < this.minX)
					{
						this.minX = point.X;
					}
					if (point.Y > this.maxY)
					{
						this.maxY = point.Y;
					}
					if (point.Y < this.minY)
					{
						this.minY = point.Y;
					}
					if (point.Z > this.maxZ)
					{
						this.maxZ = point.Z;
					}
					if (point.Z < this.minZ)
					{
						this.minZ = point.Z;
					}
				}
			}
			/// <summary>
			/// pointList has no initializer and must be assigned before inBox is called; inBox
			/// returns exactly what helpers.inPoly2 reports for that outline and the point.
			/// </summary>
			public class nrgPolyBounds
			{
				public List<workspace.dataTypes.nrgVector3> pointList { get; set; }

				public bool inBox(workspace.dataTypes.nrgVector3 point)
				{
					bool inBox = false;

					if (helpers.inPoly2(this.pointList, point))
					{
						inBox = true;
					}
					
					return inBox;
				}
			}   
			public class nrgRect
			{
				public workspace.dataTypes.nrgVector3 topleft { get; set; }
				public workspace.dataTypes.nrgVector3 bottomright { get; set; }
			}


			/// <summary>
			/// Adds a target height to the horizontal angle, vertical angle and slope distance
			/// inherited from HVD.
			/// </summary>
			public class rawObs : HVD
			{
				public double targetHeight { get; set; }

			}

			public class HVD
			{
				public double horizontalAngle { get; set; }
				public double verticalAngle { get; set; }
				public double slopeDistance { get; set; }
			}
			public class pointInTri
			{
				public int pointIndex { get; set; }
				public int triangleIndex { get; set; }
			}
			public class RGBColor
			{
				public int r { get; set; }
				public int g { get; set; }
				public int b { get; set; }
				public RGBColor(int ir, int ig, int ib)
				{
					this.r = ir;
					this.g = ig;
					this.b = ib;
				}
			}
			public class RGBColorFloat
			{
				public float r { get; set; }
				public float g { get; set; }
				public float b { get; set; }
			}
			public class nrgModel
			{
				public string modelName { get; set; }
				public List<dataTypes.nrgTriangle> triangles { get; set; }
				public List<dataTypes.nrgVertex> vertices { get; set; }
			}
			/// <summary>
			/// Same shape as nrgModel except that each vertex also carries a second height, Z2.
			/// </summary>
			public class nrgVolumeModel
			{
				public string modelName { get; set; }
				public List<dataTypes.nrgTriangle> triangles { get; set; }
				public List<dataTypes.nrgVolumeVertex> vertices { get; set; }
			}
			public class intARGB
			{
				public int A { get; set; }
				public int R { get; set; }
				public int G { get; set; }
				public int B { get; set; }
			}
			public class intVertex
			{
				public int X { get; set; }
				public int Y { get; set; }
				public int Z { get; set; }
			}
			public class byteColor
			{
				public byte R { get; set; }
				public byte G { get; set; }
				public byte B { get; set; }
			}
			public class chainageSweepOffset
			{
				public double Chainage { get; set; }
				public double Sweep { get; set; }
				public double Offset { get; set; }
			}
			public class stringFileList
			{
				public string stringName { get; set; }
				public string stringFile { get; set; }
			}
			/// <summary>
			/// Adds Z to nrgVector2; the 2D helpers below use only X and Y, and their results have
			/// no Z.
			/// </summary>
			public class nrgVector3 : nrgVector2
			{
				public double Z { get; set; }
				public nrgVector3()
				{

				}
				public nrgVector3(double x, double y, double z)
				{
					this.X = x;
					this.Y = y;
					this.Z = z;
				}

				// +X lon offsets +Dist, +Y lat offsets +Bearing
				// this, for an offset, is indentical to changing the coordinate axis.
				public nrgVector2 offset(nrgVector2 input)
				{
					// The result is this vector given a quarter turn, (X, Y) to (-Y, X), and then
					// added to input. Example: this (3, 4) with input (10, 20) gives (-4 + 10, 3 +
					// 20) = (6, 23).
					return new nrgVector2() { X = -Y + input.X, Y = X + input.Y };
				}

				/// <summary>
				/// Returns (-Y, X), the same quarter turn offset uses, with nothing added: (1, 0)
				/// maps to (0, 1).
				/// </summary>
				public nrgVector2 xyPerpCW
				{
					get
					{
						return new nrgVector2() { X = -Y, Y = X };
					}
				}
				/// <summary>
				/// Returns (Y, -X), the opposite quarter turn: (1, 0) maps to (0, -1), so for any
				/// vector this and xyPerpCW point in opposite directions.
				/// </summary>
				public nrgVector2 xyPerpCCW
				{
					get
					{
						return new nrgVector2() { X = Y, Y = -X };
					}
				}
			}
			public class nrgVector2
			{
				public double X { get; set; }
				public double Y { get; set; }

				/// <summary>
				/// Z is set to 0, so a point that passes through a 2D vector loses any height it
				/// had.
				/// </summary>
				public nrgVector3 toVector3()
				{
					return new nrgVector3(this.X, this.Y, 0d);
				}
			}
			public class angleDMS
			{
				public double degrees { get; set; }
				public double minutes { get; set; }
				public double seconds { get; set; }
			}
			/// <summary>
			/// Used as the ref result of getChainageAndOffset in nrgLayer.calculateChainage, which
			/// reads back only chainage and offset.
			/// </summary>
			public class nrgAlignmentVector5
			{
				public double chainage { get; set; }
				public double offset { get; set; }
				public double bearing { get; set; }
				public double radius { get; set; }
				public int element { get; set; }
			}

			public class nrgVolumeVertex : nrgVector3
			{
				public double Z2 { get; set; }
			}

			public class nrgVertex
			{
				public double X { get; set; }
				public double Y { get; set; }
				public double Z { get; set; }
			}

			public class sourceFile
			{
				public string filename { get; set; }
			}
			public class nrgLayer
			{
				//1 = points
				//2 = point cloud
				//3 = surface
				public long pointCloudCount;

				/// <summary>
				/// layerType picks which members matter, going by pointCount: nrgPointsList for
				/// type 1, pointCloudCount for types 2 and 3.
				/// </summary>
				public string layerName { get; set; }
				public bool fileLoaded { get; set; }
				public int layerType { get; set; }
				public string sourceFileName { get; set; }
				public dataTypes.nrgVector3Bounds nrgVector3Bounds { get; set; }
				public double coordOffsetX { get; set; } // offsets are used to shift the coords from large number to small (floats are faster to process than doubles)
				public double coordOffsetY { get; set; }
				public double coordOffsetZ { get; set; }

				/// <summary>
				/// No initializer here, so nrgPointsList, nrgModel and alignments are null until
				/// assigned; pointCount and calculateChainage both read nrgPointsList.
				/// </summary>
				public List<dataTypes.nrgPoint> nrgPointsList { get; set; }
				public dataTypes.nrgModel nrgModel { get; set; }
				public List<alignments.alignment> alignments { get; set; }

				/// <summary>
				/// Type 1 counts nrgPointsList, types 2 and 3 report the stored pointCloudCount,
				/// and any other type gives 0.
				/// </summary>
				public long pointCount
				{
					get
					{
						long pCount = 0;
						if (this.layerType == 1) { pCount = this.nrgPointsList.Count; }
						if (this.layerType == 3 || this.layerType == 2) { pCount = this.pointCloudCount; }


						return pCount;
					}
				}

				/// <summary>
				/// Writes chainage and offset onto each point in nrgPointsList, measured against
				/// the alignment at alignmentNumber. The guard passes whenever alignments is
				/// non-null, so alignmentNumber must be a valid index into a non-empty list. A
				/// point for which getChainageAndOffset returns false keeps its previous chainage
				/// and offset instead of being reset.
				/// </summary>
				public void calculateChainage(int alignmentNumber)
				{
					if (this.alignments != null && this.alignments.Count >= 0)
					{
						foreach (dataTypes.nrgPoint point in this.nrgPointsList)
						{
							// A new result object for each point, so nothing from the previous
							// point is handed to the call.
							dataTypes.nrgAlignmentVector5 lstWorkingAlignment = new dataTypes.nrgAlignmentVector5();
							if (this.alignments[alignmentNumber].horizontal.getChainageAndOffset(new nrgVector2() { X = point.coord.X, Y = point.coord.Y }, ref lstWorkingAlignment))
							{
								point.chainage = lstWorkingAlignment.chainage;
								point.offset = lstWorkingAlignment.offset;
							}
						}
					}

				}
			}
			public class pointCloudPoint
			{
				public nrgVector3 coord { get; set; }
				public RGBColor CodedColour { get; set; }
				public int triangleIndex { get; set; }
				public bool exportPoint { get; set; }
			}
			public class features
			{
				public string Code { get; set; }
				public int Colour { get; set; }
				public RGBColorFloat CodedColour { get; set; }
				public int Pen { get; set; }
				public int Use { get; set; }
				public int LayerNumber { get; set; }
				public float lineThickness { get; set; }
				public float lineSmoothness { get; set; }
				public float pointThickness { get; set; }
			}
			public class lineFeatureListItem // used for line strings
			{
				public int pointNumber { get; set; }
				public string fieldCode { get; set; }
				public bool isStart { get; set; }
				public int lineCommand { get; set; }
			}
			public class codeSwitch
			{
				public string code { get; set; }
				public double value { get; set; } // hold the value for AH10 and AV10
			}
			/// <summary>
			/// One space-separated code: the text before the first slash, its switches in order,
			/// and the checkIfBreakLine flag computed when it was parsed.
			/// </summary>
			public class fieldCode
			{
				public string majorCode { get; set; }
				public List<dataTypes.codeSwitch> codeSwitchList { get; set; }
				public bool isBreakLine { get; set; }

			}
			public class nrgPoint
			{

				/// <summary>
				/// Creates coord, colour, field codes, notes and pointColor, so the computed
				/// properties below work on a new point without further setup; hAlignmentData is
				/// left null.
				/// </summary>
				public nrgPoint()
				{
					this.coord = new dataTypes.nrgVector3();
					this.CodedColour = new RGBColor(0, 0, 0);
					this.fieldCodeList = new List<fieldCode>();
					this.notesList = new List<string>();
					this.pointColor = new dataTypes.nrgColor4();
				}

				public string pointNumber { get; set; }
				public dataTypes.nrgVector3 coord { get; set; }
				public dataTypes.RGBColor CodedColour { get; set; }
				public List<dataTypes.fieldCode> fieldCodeList { get; set; }
				public List<string> notesList { get; set; }
				public dataTypes.chaOffLvl hAlignmentData { get; set; }
				/// <summary>
				/// Each notesN returns the note at that index or an empty string when the list is
				/// shorter, so a point with two notes gives "" for notes2 and notes3.
				/// </summary>
				public string notes0
				{
					get
					{
						string notes0 = "";
						if (this.notesList.Count > 0) notes0 = this.notesList[0];
						return notes0;
					}
				}
				public string notes1
				{
					get
					{
						string notes1 = "";
						if (this.notesList.Count > 1) notes1 = this.notesList[1];
						return notes1;
					}
				}
				public string notes2
				{
					get
					{
						string notes2 = "";
						if (this.notesList.Count > 2) notes2 = this.notesList[2];
						return notes2;
					}
				}
				public string notes3
				{
					get
					{
						string notes3 = "";
						if (this.notesList.Count > 3) notes3 = this.notesList[3];
						return notes3;
					}
				}

				public dataTypes.nrgColor4 pointColor { get; set; }

				/// <summary>
				/// Text view of fieldCodeList built and parsed by helpers; assigning it replaces
				/// the whole list rather than merging into it.
				/// </summary>
				public string fieldCode
				{
					get
					{
						return helpers.parseFieldCodeListToString(this.fieldCodeList);
					}
					set
					{
						this.fieldCodeList = helpers.parseFieldCodeStringToList(value);
					}
				}

				/// <summary>
				/// Looks only at the first switch of the first field code and accepts any switch
				/// containing ST in any case: "LP/ST" and "LP/stcv" are starts, while "LP/CL/ST"
				/// and "LP TREE/ST" are not.
				/// </summary>
				public bool isLineStart
				{
					get
					{
						bool isStart = false;

						if (fieldCodeList.Count > 0)
						{
							if (fieldCodeList[0].codeSwitchList.Count > 0)
							{
								if (fieldCodeList[0].codeSwitchList[0].code.ToUpper().Contains("ST"))
								{
									isStart = true;
								}
							}
						}
						return isStart;
					}
				}
				/// <summary>
				/// Uppercased major code of the first field code, or an empty string when the point
				/// has none; later codes are ignored.
				/// </summary>
				public string majorCode
				{
					get
					{
						string majorCode = "";

						if (this.fieldCodeList.Count > 0)
						{
							string isString = this.fieldCodeList[0].majorCode.ToString().ToUpper();
							majorCode = isString;
						}

						return majorCode;
					}
				}

				public float verticalDifferenceToBackGround { get; set; }
				public double chainage { get; set; }
				public double offset { get; set; }
			}

			public class nrgSimplePoint
			{
				public nrgSimplePoint()
				{
					this.coord = new dataTypes.nrgVector3();
					this.CodedColour = new RGBColor(0, 0, 0);
				}

				/// <summary>
				/// Copies coord and colour into new objects, but pointNumber, label and notes are
				/// not copied and stay null.
				/// </summary>
				public nrgSimplePoint(nrgSimplePoint point)
				{
					this.coord = new dataTypes.nrgVector3()
					{
						X = point.coord.X,
						Y = point.coord.Y,
						Z = point.coord.Z
					};

					this.CodedColour = new RGBColor(point.CodedColour.r, point.CodedColour.g, point.CodedColour.b);

				}

				public string pointNumber { get; set; }
				public dataTypes.nrgVector3 coord { get; set; }
				public dataTypes.RGBColor CodedColour { get; set; }
				/// <summary>
				/// Packs the colour through helpers.RGBtoInt; CodedColour must be set.
				/// </summary>
				public int intColor
				{
					get
					{
						return helpers.RGBtoInt(CodedColour.r, CodedColour.g, CodedColour.b);
					}
				}
				public string label { get; set; }
				public string notes { get; set; }
				/// <summary>
				/// Case-insensitive search for "/ST" anywhere in label, so "KERB/st" and
				/// "KERB/STCV" both count; label must be set first.
				/// </summary>
				public bool isStart()
				{
					bool isStart = false;
					if (this.label.ToUpper().Contains("/ST"))
					{
						isStart = true;
					}
					return isStart;
				}
				/// <summary>
				/// Same test for "/CL": "FENCE/cl" counts as closing, while "CLFENCE" does not,
				/// because the slash is required.
				/// </summary>
				public bool isClose()
				{
					bool isClose = false;
					if (this.label.ToUpper().Contains("/CL"))
					{
						isClose = true;
					}
					return isClose;
				}

			}

			public class nrgColor4
			{
				public float Alpha { get; set; }
				public float Red { get; set; }
				public float Green { get; set; }
				public float Blue { get; set; }
			}

			public class volumeReport
			{
				public int surfaceID { get; set; }
				public string surfaceName { get; set; }
				public double fillVolume { get; set; }
				public double cutVolume { get; set; }
				public double surfaceArea { get; set; }
				public double planArea { get; set; }
			}

			public class shapePoint
			{
				public dataTypes.nrgVector2 coord { get; set; }
				public double radius { get; set; }
			}
			public class nrgTriangle
			{
				public int N0 { get; set; }
				public int N1 { get; set; }
				public int N2 { get; set; }
				public int P0 { get; set; }
				public int P1 { get; set; }
				public int P2 { get; set; }
				public int surfaceIndex { get; set; }
				public bool isContourable { get; set; }
				public double planArea { get; set; }
				public double surfaceArea { get; set; }
				/// <summary>
				/// Maps 1, 2 and 3 to N2, N1 and N0, so position 1 is the last stored vertex; any
				/// other input returns 0, which looks the same as a real index 0.
				/// </summary>
				public int GetVertex(int input)
				{
					int returnInt = 0;
					if (input == 1) returnInt = this.N2;
					if (input == 2) returnInt = this.N1;
					if (input == 3) returnInt = this.N0;
					return returnInt;
				}
				/// <summary>
				/// Same reversed mapping onto P2, P1 and P0, again with 0 for any other input.
				/// </summary>
				public int GetAdjacent(int input)
				{
					int returnInt = 0;
					if (input == 1) returnInt = this.P2;
					if (input == 2) returnInt = this.P1;
					if (input == 3) returnInt = this.P0;
					return returnInt;
				}
			}
			/// <summary>
			/// highPoint and lowPoint are indexes into pointCloud.points; outputRoughTriPoints
			/// treats a highPoint of -1 as having no pair.
			/// </summary>
			public class hiLowTriPoints
			{
				public int triangleIndex { get; set; }
				public int highPoint { get; set; }
				public int lowPoint { get; set; }
				public bool hasValue { get; set; }
			}

			public class pointCloud
			{
				public List<dataTypes.pointCloudPoint> points { get; set; }
				public dataTypes.nrgVector3Bounds doubleBounds { get; set; }
				public dataTypes.nrgVector3Bounds doubleDrawBounds { get; set; }
				public dataTypes.nrgVector3 singleOffset { get; set; }
				public List<dataTypes.nrgVector3> triMeshPoints { get; set; }
				public double levelOfDetail { get; set; }
				public dataTypes.nrgModel triModel { get; set; }
				public List<dataTypes.pointCloudPoint> triAveragePoint { get; set; }
				public List<dataTypes.hiLowTriPoints> triHighLowPoints { get; set; }
				public List<int> outputPointIndexList { get; set; }

				/// <summary>
				/// Creates every list, bounds and offset object; triModel is the only member left
				/// null.
				/// </summary>
				public pointCloud()
				{
					this.points = new List<dataTypes.pointCloudPoint>();
					this.doubleBounds = new dataTypes.nrgVector3Bounds();
					this.doubleDrawBounds = new dataTypes.nrgVector3Bounds();
					this.singleOffset = new dataTypes.nrgVector3();
					this.levelOfDetail = 0;
					this.triMeshPoints = new List<dataTypes.nrgVector3>();
					this.triHighLowPoints = new List<dataTypes.hiLowTriPoints>();
					this.outputPointIndexList = new List<int>();
					this.triAveragePoint = new List<pointCloudPoint>();
				}

				/// <summary>
				/// Appends the high and then the low index for each entry without clearing
				/// outputPointIndexList, so a second call, or one after outputHiPoints, leaves
				/// duplicates.
				/// </summary>
				public void outputHiLowTriPoints()
				{
					foreach (dataTypes.hiLowTriPoints point in this.triHighLowPoints)
					{
						this.outputPointIndexList.Add(point.highPoint);
						this.outputPointIndexList.Add(point.lowPoint);
					}
				}
				/// <summary>
				/// Appends only highPoint indexes, also without clearing the list first.
				/// </summary>
				public void outputHiPoints()
				{
					foreach (dataTypes.hiLowTriPoints point in this.triHighLowPoints)
					{
						this.outputPointIndexList.Add(point.highPoint);
					}
				}
				/// <summary>
				/// Appends only lowPoint indexes, again adding to whatever the list already holds.
				/// </summary>
				public void outputLowPoints()
				{
					foreach (dataTypes.hiLowTriPoints point in this.triHighLowPoints)
					{
						this.outputPointIndexList.Add(point.lowPoint);
					}
				}
				/// <summary>
				/// Clears triAveragePoint but not outputPointIndexList, then appends both indexes
				/// for each entry, -1 included. For each entry whose highPoint is not -1 it adds
				/// the midpoint of the two points, so lowPoint must then be a valid index as well.
				/// Example: Z values 10 and 4 give a midpoint Z of 7.
				/// </summary>
				public void outputRoughTriPoints()
				{
					triAveragePoint.Clear();
					foreach (dataTypes.hiLowTriPoints point in this.triHighLowPoints)
					{
						this.outputPointIndexList.Add(point.highPoint);
						this.outputPointIndexList.Add(point.lowPoint);

						if (point.highPoint != -1)
						{
							dataTypes.nrgVector3 averagePoint = new dataTypes.nrgVector3();
							averagePoint.X = (this.points[point.highPoint].coord.X + this.points[point.lowPoint].coord.X) / 2;
							averagePoint.Y = (this.points[point.highPoint].coord.Y + this.points[point.lowPoint].coord.Y) / 2;
							averagePoint.Z = (this.points[point.highPoint].coord.Z + this.points[point.lowPoint].coord.Z) / 2;
							dataTypes.RGBColor colour = new RGBColor(0, 0, 0);
							// Integer division truncates: red values 255 and 0 average to 127, not
							// 127.5.
							colour.r = (this.points[point.highPoint].CodedColour.r + this.points[point.lowPoint].CodedColour.r) / 2;
							colour.g = (this.points[point.highPoint].CodedColour.g + this.points[point.lowPoint].CodedColour.g) / 2;
							colour.b = (this.points[point.highPoint].CodedColour.b + this.points[point.lowPoint].CodedColour.b) / 2;


							triAveragePoint.Add(new pointCloudPoint() { coord = averagePoint, CodedColour = colour });
						}
					}
				}
			}

			public class Coord
			{
				public double x { get; set; }
				public double y { get; set; }
				public double z { get; set; }
			}
			/// <summary>
			/// A styled polyline made of Coord points, with a description and a bearing.
			/// </summary>
			public class Line
			{
				public string desc { get; set; }
				public LineStyle style { get; set; }
				public List<Coord> coords { get; set; }
				public double brg { get; set; }
			}

			public class LineStyle
			{
				public string id { get; set; }
				public Xamarin.Forms.Color col { get; set; }
				public float width { get; set; }
			}
			public class Scale
			{
				public double scaleX { get; set; }
				public double scaleY { get; set; }
				public double transX { get; set; }
				public double transY { get; set; }
				public double pivotX { get; set; }
				public double pivotY { get; set; }
			}
			public class minMaxH
			{
				public double minH { get; set; }
				public double maxH { get; set; }
			}
			public class minMaxW
			{
				public double minW { get; set; }
				public double maxW { get; set; }
			}
			public class CrossSection
			{
				public float ppw { get; set; }
				public float w { get; set; }
				public float h { get; set; }
				public float minH { get; set; }
				public float maxH { get; set; }
				public float minW { get; set; }
				public float maxW { get; set; }
				public float wd { get; set; } // width difference (maxW -minW)
				public float hd { get; set; } // height difference (maxH - minH)
			}
		}
	}
}
