using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AlignmentViewer;
using static AlignmentViewer.helpers;
using static AlignmentViewer.workspace.dataTypes;

namespace alignments
{
    /// <summary>
    /// One road string: its plan geometry, its vertical profile and the E,N points drawn on the map.
    /// </summary>
    public class alignment
    {
        public horizontalAlignment horizontal = new horizontalAlignment();
        public verticalAlignment vertical = new verticalAlignment();
        public List<nstCant> cant = new List<nstCant>();
        public List<nrgVector3> coords = new List<nrgVector3>();
        public string stringName;
        public string stringFile;

        static CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads an .nst file: one record a line, "H,CHSTART,CHORIGIN,EASTING,NORTHING,BEARING,RADIUS,RL"
        /// for the plan, "V,CHSTART,LEVEL,RADIUS" for the profile and "C,CHSTART,left1,right1,..." for
        /// cant. Any other line is a comment. The last H record is the end of the alignment.
        /// </summary>
        public void loadNST(string path)
        {
            var records = new List<nstHorizontalAlignment>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(',');
                Func<double[]> v = () => f.Skip(1).Select(x => double.Parse(x, inv)).ToArray();
                switch (f[0].Trim().ToUpper())
                {
                    case "H":
                        double[] h = v();
                        records.Add(new nstHorizontalAlignment { CHSTART = h[0], CHORIGIN = h[1], EASTING = h[2], NORTHING = h[3], BEARING = h[4], RADIUS = h[5], RL = h[6] });
                        break;
                    case "V":
                        double[] p = v();
                        vertical.AddElement(new VerticalElement { Chainage = p[0], Level = p[1], Radius = p[2] });
                        break;
                    case "C":
                        double[] c = v();
                        cant.Add(new nstCant { CHSTART = c[0], CANT = c.Skip(1).ToList() });
                        break;
                }
            }
            for (int i = 0; i < records.Count; i++)
            {
                var r = records[i];
                double prevRadius = i > 0 ? records[i - 1].RADIUS : 0;
                double nextRadius = i < records.Count - 1 ? records[i + 1].RADIUS : 0;
                double nextChstart = i < records.Count - 1 ? records[i + 1].CHSTART : 0;
                var type = HorizontalElementType.Straight;
                double east = 0, north = 0, radius = 0, length = 0, east2 = 0, north2 = 0;
                bool newele = false;
                geometry2Coords(r.CHSTART, r.CHORIGIN, r.EASTING, r.NORTHING, r.BEARING, r.RADIUS, r.RL, prevRadius, nextRadius, nextChstart, ref type, ref east, ref north, ref radius, ref length, ref newele, ref east2, ref north2);
                if (length == 0 && nextChstart != 0)
                    length = nextChstart - r.CHSTART;
                horizontal.AddElement(new HorizontalElement
                {
                    East = east, North = north, Radius = radius, Length = length, Chainage = r.CHSTART, ElementType = type,
                    ChainageOrigin = r.CHORIGIN, EastOrigin = r.EASTING, NorthOrigin = r.NORTHING, BrgOrigin = r.BEARING, RadiusOrigin = r.RADIUS, RL = r.RL
                });
            }
            stringName = Path.GetFileNameWithoutExtension(path);
            stringFile = Path.GetFileName(path);
        }

        /// <summary>
        /// Writes the records that loadNST reads.
        /// </summary>
        public void saveNST(string path)
        {
            var lines = new List<string>();
            foreach (var e in horizontal.elements)
            {
                // The closing element is a point: its origin is its start.
                bool closing = e == horizontal.elements.Last();
                lines.Add(string.Join(",", "H", num(e.Chainage), num(closing ? e.Chainage : e.ChainageOrigin), num(closing ? e.East : e.EastOrigin),
                    num(closing ? e.North : e.NorthOrigin), num(e.BrgOrigin), num(closing ? 0 : e.RadiusOrigin), num(closing ? 0 : e.RL)));
            }
            foreach (var e in vertical.elements)
                lines.Add(string.Join(",", "V", num(e.Chainage), num(e.Level), num(e.Radius)));
            foreach (var c in cant)
                lines.Add("C," + num(c.CHSTART) + string.Concat(c.CANT.Select(x => "," + num(x))));
            File.WriteAllLines(path, lines);
        }

        static string num(double value)
        {
            return value.ToString("R", inv);
        }

        /// <summary>
        /// Reads an .naf file: one element start a line, "East,North,Radius,Length,Chainage,Type"
        /// (Type Straight, Arc or Spiral), the last line the end point. The origins are derived as
        /// the LandXML parser derives them.
        /// </summary>
        public void loadFile(string path)
        {
            foreach (string line in File.ReadAllLines(path).Where(x => x.Trim().Length > 0))
            {
                string[] f = line.Split(',');
                horizontal.AddElement(new HorizontalElement
                {
                    East = double.Parse(f[0], inv), North = double.Parse(f[1], inv), Radius = double.Parse(f[2], inv),
                    Length = double.Parse(f[3], inv), Chainage = double.Parse(f[4], inv),
                    ElementType = (HorizontalElementType)Enum.Parse(typeof(HorizontalElementType), f[5].Trim(), true)
                });
            }
            var elements = horizontal.elements;
            for (int i = 0; i < elements.Count - 1; i++)
            {
                var element = elements[i];
                horizontal.CalcOrigins(ref element, elements[i + 1]);
            }
            var last = elements.Last();
            last.ChainageOrigin = last.Chainage;
            last.EastOrigin = last.East;
            last.NorthOrigin = last.North;
            if (elements.Count > 1)
            {
                var pos = new nrgVector2();
                double brg = 0, inc = 0;
                bool dirOfCurve = false;
                horizontal.Coords(last.Chainage, elements[elements.Count - 2], elements.Count > 2 ? elements[elements.Count - 3] : null, last, ref pos, ref brg, ref inc, ref dirOfCurve);
                last.BrgOrigin = brg;
            }
            stringName = Path.GetFileNameWithoutExtension(path);
            stringFile = Path.GetFileName(path);
        }

        /// <summary>
        /// Pins of a .gpf file, one "number,note,X,Y,Z" string a point.
        /// </summary>
        public List<string> loadGPF(string path)
        {
            return GPFFiletoGPFLayer(path).nrgPointsList
                .Select(p => string.Join(",", p.pointNumber, p.notesList.FirstOrDefault() ?? "", p.coord.X, p.coord.Y, p.coord.Z)).ToList();
        }

        /// <summary>
        /// Reads a .dat transformation: one "field=value" a line, named as the fields of
        /// transformationSettings and in their units (PHIO and LAMO in radians).
        /// </summary>
        public transformationSettings ReadTransformation(string path)
        {
            var settings = new transformationSettings();
            foreach (string line in File.ReadAllLines(path).Where(x => x.Contains("=")))
            {
                string[] pair = line.Split('=');
                var field = typeof(transformationSettings).GetField(pair[0].Trim());
                field.SetValue(settings, field.FieldType == typeof(string) ? (object)pair[1].Trim() : double.Parse(pair[1], inv));
            }
            return settings;
        }

        /// <summary>
        /// WGS84 to OSGB36 / British National Grid.
        /// </summary>
        public transformationSettings createOSTrans()
        {
            return new transformationSettings
            {
                name = "Default (OSGB36)",
                WGS84_A = 6378137.000, WGS84_B = 6356752.3141,
                P_A = 6377563.396, P_B = 6356256.909, P_FO = 0.9996012717,
                P_EO = 400000, P_NO = -100000, PHIO = 49 * Math.PI / 180, LAMO = -2 * Math.PI / 180,
                p_translation_parallel_to_X = -446.448, p_translation_parallel_to_Y = 125.157, p_translation_parallel_to_Z = -542.060,
                p_scale_change = 20.4894,
                p_rotation_about_X = -0.1502, p_rotation_about_Y = -0.2470, p_rotation_about_Z = -0.8421,
                siteShiftE = 0, siteShiftN = 0, siteScale = 1
            };
        }

        /// <summary>
        /// Plan extents of the geometry, from points every metre.
        /// </summary>
        public nrgVector3Bounds CalcHzExtents()
        {
            var points = new List<nrgVector3>();
            calcDrawCoords(points, 1);
            var bounds = new nrgVector3Bounds();
            if (points.Count > 0)
            {
                bounds.minX = points.Min(p => p.X);
                bounds.maxX = points.Max(p => p.X);
                bounds.minY = points.Min(p => p.Y);
                bounds.maxY = points.Max(p => p.Y);
            }
            return bounds;
        }

        /// <summary>
        /// Fills coords with E,N points every increment metres of chainage, from the first element
        /// to the end of the alignment.
        /// </summary>
        public void calcDrawCoords(List<nrgVector3> coords, int increment)
        {
            coords.Clear();
            if (horizontal.elements.Count < 2)
                return;
            double start = horizontal.elements.First().Chainage;
            double end = horizontal.elements.Last().Chainage;
            for (double ch = start; ; ch += increment)
            {
                var point = horizontal.CoordsAtChAndOffset(Math.Min(ch, end), 0);
                coords.Add(new nrgVector3(point.X, point.Y, 0));
                if (ch >= end)
                    break;
            }
        }
    }

    public class horizontalAlignment
    {
        public List<HorizontalElement> elements = new List<HorizontalElement>();

        public void AddElement(HorizontalElement element)
        {
            elements.Add(element);
        }

        /// <summary>
        /// Derives the origin of an element (the point its geometry is set out from) from its start,
        /// radius and type and the start of the next element. A transition's origin is its zero
        /// curvature end.
        /// </summary>
        public void CalcOrigins(ref HorizontalElement element, HorizontalElement next)
        {
            double length = next.Chainage - element.Chainage;
            double chord = RPC(element.East, element.North, next.East, next.North);
            element.ChainageOrigin = element.Chainage;
            element.EastOrigin = element.East;
            element.NorthOrigin = element.North;
            element.RadiusOrigin = element.Radius;
            element.RL = 0;
            element.BrgOrigin = chord;
            if (element.ElementType == HorizontalElementType.Arc)
            {
                element.BrgOrigin = FNAngle(chord - length / (2 * element.Radius), 0);
            }
            else if (element.ElementType == HorizontalElementType.Spiral)
            {
                // The chord leaves the tangent at the origin by the deflection coordsOnCurve uses.
                double radius = element.Radius == 0 ? next.Radius : element.Radius;
                double temp1 = length / (2 * Math.Abs(radius));
                double deflection = Math.Sign(radius) * Math.Atan(temp1 / 3 + Math.Pow(temp1, 3) / 105 + Math.Pow(temp1, 5) / 5997);
                element.RadiusOrigin = radius;
                element.RL = radius * length;
                if (element.Radius == 0)
                {
                    element.BrgOrigin = FNAngle(chord - deflection, 0);
                }
                else
                {
                    element.ChainageOrigin = next.Chainage;
                    element.EastOrigin = next.East;
                    element.NorthOrigin = next.North;
                    element.BrgOrigin = FNAngle(chord + deflection, 0);
                }
            }
        }

        /// <summary>
        /// The point, tangent bearing and signed radius of an element at chainage ch.
        /// dirOfCurve is true for a right-hand curve. prevElement and nextElement may be null.
        /// </summary>
        public void Coords(double ch, HorizontalElement element, HorizontalElement prevElement, HorizontalElement nextElement, ref nrgVector2 pos, ref double brg, ref double inc, ref bool dirOfCurve)
        {
            double east, north;
            coordsOnCurve(ch, element.ChainageOrigin, element.EastOrigin, element.NorthOrigin, element.BrgOrigin,
                prevElement == null ? 0 : prevElement.RadiusOrigin, element.RadiusOrigin, nextElement == null ? 0 : nextElement.RadiusOrigin,
                element.RL, out east, out north, out brg, out inc);
            pos = new nrgVector2 { X = east, Y = north };
            dirOfCurve = inc > 0;
        }

        void coordsOf(int index, double ch, ref nrgVector2 pos, ref double brg, ref double radius)
        {
            bool dirOfCurve = false;
            Coords(ch, elements[index], index > 0 ? elements[index - 1] : null, elements[index + 1], ref pos, ref brg, ref radius, ref dirOfCurve);
        }

        /// <summary>
        /// Chainage and offset (right positive) of a point. False when the point lies off either end
        /// or there is no geometry.
        /// </summary>
        public bool getChainageAndOffset(nrgVector2 point, ref nrgAlignmentVector5 result)
        {
            double best = double.MaxValue;
            for (int i = 0; i < elements.Count - 1; i++)
            {
                project(point, i, result, ref best);
            }
            return best != double.MaxValue;
        }

        /// <summary>
        /// As getChainageAndOffset, but only on the elements at elementIndex and otherElementIndex.
        /// The result is written into the object given.
        /// </summary>
        public bool Compare(nrgVector2 point, int elementIndex, nrgAlignmentVector5 result, int otherElementIndex)
        {
            double best = double.MaxValue;
            foreach (int i in new[] { elementIndex, otherElementIndex })
            {
                if (i >= 0 && i < elements.Count - 1)
                    project(point, i, result, ref best);
            }
            return best != double.MaxValue;
        }

        /// <summary>
        /// Finds by bisection the chainage on one element whose normal passes through the point, and
        /// keeps it in result when its offset is the smallest so far.
        /// </summary>
        void project(nrgVector2 point, int index, nrgAlignmentVector5 result, ref double best)
        {
            double low = elements[index].Chainage, high = elements[index + 1].Chainage;
            if (along(point, index, low) < 0 || along(point, index, high) > 0)
                return;
            while (high - low > 0.00001)
            {
                double mid = (low + high) / 2;
                if (along(point, index, mid) > 0) low = mid; else high = mid;
            }
            var pos = new nrgVector2();
            double brg = 0, radius = 0, distance = 0, offset = 0;
            coordsOf(index, low, ref pos, ref brg, ref radius);
            distanceAndOffsetFromLine(pos.X, pos.Y, brg, point.X, point.Y, ref distance, ref offset);
            if (Math.Abs(offset) < best)
            {
                best = Math.Abs(offset);
                result.chainage = low;
                result.offset = offset;
                result.element = index;
                result.bearing = brg;
                result.radius = radius;
            }
        }

        double along(nrgVector2 point, int index, double ch)
        {
            var pos = new nrgVector2();
            double brg = 0, radius = 0, distance = 0, offset = 0;
            coordsOf(index, ch, ref pos, ref brg, ref radius);
            distanceAndOffsetFromLine(pos.X, pos.Y, brg, point.X, point.Y, ref distance, ref offset);
            return distance;
        }

        /// <summary>
        /// The point at a chainage, moved square to the alignment by the offset (right positive).
        /// Throws when the chainage is not on the alignment.
        /// </summary>
        public nrgVector2 CoordsAtChAndOffset(double ch, double off)
        {
            for (int i = 0; i < elements.Count - 1; i++)
            {
                if (ch >= elements[i].Chainage && ch <= elements[i + 1].Chainage)
                {
                    var pos = new nrgVector2();
                    double brg = 0, radius = 0;
                    coordsOf(i, ch, ref pos, ref brg, ref radius);
                    return PRC(pos.X, pos.Y, brg + Math.PI / 2, off, 1);
                }
            }
            throw new ArgumentOutOfRangeException(nameof(ch));
        }
    }

    /// <summary>
    /// One plan element from its start point. The origin fields are what coordsOnCurve sets it out
    /// from: for a transition, its zero curvature end and RL, the signed radius times the length.
    /// </summary>
    public class HorizontalElement
    {
        public double East, North, Radius, Length, Chainage;
        public HorizontalElementType ElementType;
        public double ChainageOrigin, EastOrigin, NorthOrigin, BrgOrigin, RadiusOrigin, RL;
    }

    public class verticalAlignment
    {
        public List<VerticalElement> elements = new List<VerticalElement>();

        public void AddElement(VerticalElement element)
        {
            elements.Add(element);
        }
    }

    /// <summary>
    /// A vertical intersection point: positive radius a sag, negative a crest, 0 none.
    /// </summary>
    public class VerticalElement
    {
        public double Chainage, Level, Radius;
    }
}
