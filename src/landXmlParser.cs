/*
 * Reads LandXML alignment data, from a file path or from XML text, and converts each alignment
 * into an alignment object with a horizontal and a vertical part. LoadLandXmlFile picks the
 * source. ParseTheXml then gathers every Alignment under the root's Alignments element into
 * LandXml_Alignment records, using LandXml_HzElement and LandXml_VertElement to read each
 * CoordGeom and ProfAlign child, and accumulates chainages from each alignment's staStart through
 * the element lengths. TransferTo_NRGAlignment copies those records into horizontal vertices plus
 * a closing vertex, and Convert_IntersectTo_Tangent turns vertical curves into start and end
 * points. Results are read afterwards through GetNrgAlignmentCount and GetNrgAlignment.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using static AlignmentViewer.helpers;
using static AlignmentViewer.workspace.dataTypes;
using System.Collections.Generic;
using System.Globalization;
using alignments;
using nrgFileRead;

namespace AlignmentViewer
{
    /// <summary>
    /// Holds state between calls: the source path or text, the parsed root, the intermediate
    /// records and the converted alignments.
    /// </summary>
    public class LandXmlParser
    {
        /// <summary>
        /// Root element of the last document that loaded; its default namespace qualifies every
        /// element name looked up.
        /// </summary>
        private XElement _xDoc;
        /// <summary>
        /// One record per Alignment element, stored by position in document order; slots start as
        /// null so ParseTheXml can assign by index.
        /// </summary>
        private List<LandXml_Alignment> _allAlignments;
        private string _theXmlFile = "";
        private string _xmlDocumentString = "";
        /// <summary>
        /// -1 means nothing was found or parsing failed; only a positive count lets LoadLandXmlFile
        /// run the conversion.
        /// </summary>
        private int _numAlignments = -1;
        /// <summary>
        /// Grown by one slot per converted alignment with Array.Resize and read only through
        /// GetNrgAlignment.
        /// </summary>
        private alignment[] _nrgAlignments;
        private int _numNrgAlignments = 0;

        public LandXmlParser()
        {
        }
        /// <summary>
        /// Write-only; the stored path survives between loads and is used whenever LoadLandXmlFile
        /// gets no path argument, and while it is non-empty it wins over any document text.
        /// </summary>
        public string xmlFileToParse
        {
            set { _theXmlFile = value; }
        }
        /// <summary>
        /// Write-only; this text is parsed only when no path is stored.
        /// </summary>
        public string xmlDocumentAsString
        {
            set { _xmlDocumentString = value; }
        }

        public int GetNrgAlignmentCount { get { return _numNrgAlignments; } }
        /// <summary>
        /// Has no bounds check of its own: an index at or past GetNrgAlignmentCount, or a call
        /// before any conversion has built the array, throws from the array access.
        /// </summary>
        public alignment GetNrgAlignment(int index) { return _nrgAlignments[index]; }


        /// <summary>
        /// A file path takes precedence over document text. Missing files, XML that fails to
        /// parse or an alignment that fails to read return quietly without building any alignments.
        /// </summary>
        public void LoadLandXmlFile(string xmlFileToParse = "", string xmlDocumentString = "")
        {
            // Reset first so that a load which returns early reports zero alignments; ParseTheXml
            // only raises _numAlignments when it finds any.
            _numAlignments = -1;
            _numNrgAlignments = 0;
            // Empty arguments keep the previously stored values, so a call with no arguments
            // reloads the same source.
            if (xmlFileToParse.Length > 0)
                _theXmlFile = xmlFileToParse;
            if (xmlDocumentString.Length > 0)
                _xmlDocumentString = xmlDocumentString;

            if (_theXmlFile.Length <= 0)
            {
                if (_xmlDocumentString.Length <= 0)
                    return;
                try
                {
                    _xDoc = XElement.Parse(_xmlDocumentString, LoadOptions.PreserveWhitespace);
                }
                catch (System.Xml.XmlException)
                {
                    return;
                }
            }
            else
            {
                try
                {
                    // A missing file returns before XElement.Load; only XmlException is caught
                    // here, so other exceptions from Load reach the caller.
                    if (!reader.fileExists(_theXmlFile))
                    {
                        return;
                    }
                    _xDoc = XElement.Load(_theXmlFile);
                }
                catch (System.Xml.XmlException)
                {
                    return;
                }
            }


            ParseTheXml();

            // Conversion runs only when at least one Alignment was counted and no exception
            // interrupted parsing.
            if (_numAlignments > 0)
                TransferTo_NRGAlignment();
        }

        /// <summary>
        /// Builds one LandXml_Alignment per Alignment element; any exception sets _numAlignments to
        /// -1, which stops the later conversion.
        /// </summary>
        private void ParseTheXml()
        {
            int angleFormat = -1;
            int numAlignments = -1;
            double chOrigin = 0.0;
            bool objHasCh = false;
            string unitText = "";

            try
            {
                // With no namespace declared this is the empty namespace, so the same lookups work
                // for documents with and without one.
                XNamespace nm = _xDoc.GetDefaultNamespace();

                // Find out how many alignments are in the file
                var alignments = from qa in _xDoc.Elements(nm + "Alignments")
                                 select qa;

                // Counts Alignment elements at any depth below the root's direct Alignments
                // children; with none, _numAlignments keeps the -1 from LoadLandXmlFile and
                // parsing stops.
                if (alignments.Descendants(nm + "Alignment").Count() > 0)
                    _numAlignments = alignments.Descendants(nm + "Alignment").Count();
                if (_numAlignments < 0)
                    return;

                // Filled with nulls so each record can later be stored by its index.
                _allAlignments = new List<LandXml_Alignment>(_numAlignments);
                for (int i = 0; i < _numAlignments; i++)
                    _allAlignments.Add(null);
                // Determine format of angles in file
                var metricElements = from qa in _xDoc.Descendants(nm + "Metric")
                                     select qa;
                // Every Metric element is scanned and the last one carrying a unit wins;
                // directionUnit is preferred over angularUnit on the same element.
                foreach (XElement angFormat in metricElements)
                {
                    if (angFormat.Attribute("directionUnit") != null)
                        unitText = angFormat.Attribute("directionUnit").Value;
                    else if (angFormat.Attribute("angularUnit") != null)
                        unitText = angFormat.Attribute("angularUnit").Value;
                }
                var imperialElements = from qa in _xDoc.Descendants(nm + "Imperial")
                                       select qa;
                // Imperial elements are scanned after Metric ones, so an Imperial unit overrides a
                // Metric one.
                foreach (XElement angFormat in imperialElements)
                {
                    if (angFormat.Attribute("directionUnit") != null)
                        unitText = angFormat.Attribute("directionUnit").Value;
                    else if (angFormat.Attribute("angularUnit") != null)
                        unitText = angFormat.Attribute("angularUnit").Value;
                }

                // An absent unit counts as radians. Any other text leaves angleFormat at -1, which
                // matches no case in ParseAngle, so every bearing then reads as 0.
                switch (unitText)
                {
                    case "":
                    case "radians":
                        angleFormat = 0;
                        break;
                    case "grads":
                        angleFormat = 1;
                        break;
                    case "decimal degrees":
                        angleFormat = 2;
                        break;
                    case "decimal dd.mm.ss":
                        angleFormat = 3;
                        break;
                }


                // go through each alignment and work out how many HZ and VT elements it has
                // extract out all the elements of the particular alignment
                foreach (XElement aTraverse in alignments.Descendants())
                {
                    // Alignments are handled in document order, and the counter starts at -1, so
                    // the first one is stored in slot 0, the second in slot 1, and so on.
                    if (aTraverse.Name == (nm + "Alignment"))
                    {
                        // XAttribute.ToString returns the whole name="value" text, so this holds
                        // whenever the attribute exists; a missing name attribute throws and the
                        // catch below drops every alignment.
                        if (aTraverse.Attribute("name").ToString().Length > 0)
                        {
                            numAlignments++;
                            LandXml_Alignment thisAlignment = new LandXml_Alignment
                            {
                                AngleFormat = angleFormat,
                                UnitText = unitText,
                                alignmentName = aTraverse.Attribute("name").Value.ToString()
                            };

                            var hzLines = from qa in aTraverse.Elements(nm + "CoordGeom").Descendants(nm + "Line")
                                          select qa;
                            var hzIrregularLines = from qa in aTraverse.Elements(nm + "CoordGeom").Descendants(nm + "IrregularLine")
                                                   select qa;
                            var hzSpirals = from qa in aTraverse.Elements(nm + "CoordGeom").Descendants(nm + "Spiral")
                                            select qa;
                            var hzCurves = from qa in aTraverse.Elements(nm + "CoordGeom").Descendants(nm + "Curve")
                                           select qa;

                            thisAlignment.numHzElements = hzLines.Count() + hzIrregularLines.Count() + hzSpirals.Count() + hzCurves.Count();

                            // objHasCh is declared once outside the loop, so once any alignment
                            // sets it, it stays true for the later ones.
                            if (aTraverse.Attributes("staStart").Any())
                                objHasCh = true;
                            // A missing staStart makes .Value throw, which ends the parse through
                            // the catch. The value seeds the running chainage: staStart 100 with a
                            // 50 m Line then a 30 m Curve gives start chainages 100 and 150.
                            chOrigin = Convert.ToDouble(aTraverse.Attribute("staStart").Value, CultureInfo.InvariantCulture);

                            // Descendants also include child points such as Start and End;
                            // ExtractElement rejects those, so only Line, IrregularLine, Curve and
                            // Spiral items are kept, in document order.
                            foreach (XElement CoordGeom in aTraverse.Elements(nm + "CoordGeom").Descendants())
                            {
                                // A deep copy is passed, so nothing done through the ref parameter
                                // changes the loaded document.
                                XElement tempElement = new XElement(CoordGeom);
                                LandXml_HzElement aHzElement = new LandXml_HzElement();
                                if (aHzElement.ExtractElement(ref tempElement, nm, ref objHasCh, angleFormat))
                                {
                                    // The accumulated chainage replaces any staStart the element
                                    // carries itself.
                                    if (objHasCh)
                                        aHzElement.StartChainage = chOrigin;
                                    // Every kept element advances the running chainage by its
                                    // length, even when objHasCh is false.
                                    chOrigin += aHzElement.HzLength;
                                    thisAlignment.hzElems.Add(aHzElement);
                                }
                            }

                            // Vertical count - Grade tangent, parabolic curve, and circular curves
                            var elCurves = from qa in aTraverse.Elements(nm + "Profile").Elements(nm + "ProfAlign").Descendants(nm + "CircCurve")
                                           select qa;
                            var parCurves = from qa in aTraverse.Elements(nm + "Profile").Elements(nm + "ProfAlign").Descendants(nm + "ParaCurve")
                                            select qa;
                            var vPVIs = from qa in aTraverse.Elements(nm + "Profile").Elements(nm + "ProfAlign").Descendants(nm + "PVI")
                                        select qa;

                            thisAlignment.numVtElements = elCurves.Count() + parCurves.Count() + vPVIs.Count();

                            // ProfAlign descendants are passed in document order; ExtractElement
                            // keeps only PVI, ParaCurve and CircCurve, and
                            // Convert_IntersectTo_Tangent relies on that order to find neighbours.
                            foreach (XElement aProfile in aTraverse.Elements(nm + "Profile").Elements(nm + "ProfAlign").Descendants())
                            {
                                XElement tempElement = new XElement(aProfile);
                                LandXml_VertElement anLxVertElement = new LandXml_VertElement();
                                if (anLxVertElement.ExtractElement(ref tempElement, nm))
                                    thisAlignment.vtElems.Add(anLxVertElement);
                            }
                            _allAlignments[numAlignments] = thisAlignment;

                        }
                    }
                }

            }
            catch (Exception)
            {
                _numAlignments = -1;
            }
        }

        /// <summary>
        /// Each record in _allAlignments becomes one alignment, in the same order, with its
        /// horizontal vertices, vertical points and name.
        /// </summary>
        private void TransferTo_NRGAlignment()
        {
            // Starts empty and grows by one per record, so _numNrgAlignments - 1 is the slot being
            // filled on each pass.
            _nrgAlignments = new alignment[0];
            horizontalAlignment alm;
            verticalAlignment avm;
            HorizontalElement  hElem = new HorizontalElement();
            HorizontalElement hElemTemp = new HorizontalElement();
            LandXml_HzElement lxHzElement;
            foreach (LandXml_Alignment alXml in _allAlignments)
            {
                _numNrgAlignments++;
                Array.Resize(ref _nrgAlignments, _numNrgAlignments);
                _nrgAlignments[_numNrgAlignments - 1] = new alignment();
                alm = new horizontalAlignment();
                avm = new verticalAlignment();
                // Indexing relies on numHzElements matching the number of extracted elements. Both
                // count Line, IrregularLine, Spiral and Curve under CoordGeom.
                for (int hzNum = 0; hzNum < alXml.numHzElements; hzNum++)
                {
                    lxHzElement = new LandXml_HzElement();
                    hElem = new HorizontalElement();

                    // Each LandXML element becomes one vertex at its start point, carrying that
                    // element's start radius, length and chainage.
                    lxHzElement = alXml.hzElems[hzNum];
                    hElem.East = lxHzElement.StartEast;
                    hElem.North = lxHzElement.StartNorth;
                    hElem.Radius = lxHzElement.StartRadius;
                    hElem.Length = lxHzElement.HzLength;
                    hElem.Chainage = lxHzElement.StartChainage;
                    // EleType comes from LandXml_HzElement.ExtractElement: 0 for Line or
                    // IrregularLine, 1 for Curve, 2 for Spiral.
                    switch (lxHzElement.EleType)
                    {
                        case 1:
                            hElem.ElementType = HorizontalElementType.Arc;
                            break;
                        case 2:
                            hElem.ElementType = HorizontalElementType.Spiral;
                            break;
                        default:
                            hElem.ElementType = HorizontalElementType.Straight;
                            break;
                    }
                    alm.AddElement(hElem);
                }

                // Now to add in the last element.  LandXml doesn't list the last element.  You have to calculate it
                lxHzElement = new LandXml_HzElement();
                // Without any elements, lxHzElement stays a fresh instance whose HzLength is 0.
                if (alXml.numHzElements > 0)
                    lxHzElement = alXml.hzElems[alXml.numHzElements - 1];  // grab the last element and use the endEast and endNorth

                hElem = new HorizontalElement();
                // A zero-length last element, or none at all, gets no closing vertex.
                if (lxHzElement.HzLength > 0.0)
                {
                    // Closing vertex at the end point of the last element; a last element starting
                    // at chainage 150 with length 30 gives a vertex at chainage 180.
                    hElem.East = lxHzElement.EndEast;
                    hElem.North = lxHzElement.EndNorth;
                    hElem.Radius = 0.0;
                    hElem.Length = lxHzElement.HzLength;
                    hElem.Chainage = lxHzElement.StartChainage + lxHzElement.HzLength;
                    hElem.ElementType = HorizontalElementType.Straight;
                    alm.AddElement(hElem);
                }

                // Now need to convert the GradeTangent circular curves and parabolic curves to Vertical intersect points.
                Convert_IntersectTo_Tangent(alXml.vtElems, ref avm);

                _nrgAlignments[_numNrgAlignments - 1].vertical = avm;

                hElemTemp = new HorizontalElement();

                // Calculate the bearing of the last element
                if (alm.elements.Count > 1)
                {                   
                    // Each vertex is paired with its successor in CalcOrigins; the last vertex has
                    // no successor, so it is set up separately below.
                    for (int elemCount = 0; elemCount < alm.elements.Count - 1; elemCount++)
                    {
                        hElem = alm.elements[elemCount];
                        hElemTemp = alm.elements[elemCount + 1];
                        alm.CalcOrigins(ref hElem, hElemTemp);
                    }

                    // The last vertex takes its own chainage as its origin and the radius of the
                    // vertex before it.
                    alm.elements.Last().ChainageOrigin = alm.elements.Last().Chainage;
                    alm.elements.Last().RadiusOrigin = alm.elements[alm.elements.Count() - 2].Radius; // Take the radius of the previous one to set it to its radius

                    double brg = 0.0, inc = 0.0;
                    bool dirOfCurve = false;
                    nrgVector2 centrePosn = new nrgVector2();
                    // Coords is evaluated 0.001 before the last chainage, on the element that ends
                    // there, with the vertex two back when there is one; the bearing it returns
                    // becomes the last vertex's origin bearing.
                    alm.Coords(alm.elements.Last().Chainage - 0.001, alm.elements[alm.elements.Count() - 2], alm.elements.Count() > 2 ? alm.elements[alm.elements.Count() - 3] : null, alm.elements.Last(),
                        ref centrePosn, ref brg, ref inc, ref dirOfCurve);

                    alm.elements.Last().BrgOrigin = brg;

                }
                _nrgAlignments[_numNrgAlignments - 1].horizontal = alm;
                _nrgAlignments[_numNrgAlignments - 1].stringName = alXml.alignmentName;
            }
        }

        /// <summary>
        /// Walks the raw vertical items in order and appends points to nrgVertEles. Both curve
        /// branches need a point already present, so the first item, whatever its type, is always
        /// copied as a plain point.
        /// </summary>
        private void Convert_IntersectTo_Tangent(List<LandXml_VertElement> xmlVerEles, ref verticalAlignment nrgVertEles)
        {
            for (int i = 0; i < xmlVerEles.Count(); i++)
            {
                LandXml_VertElement vertEle = xmlVerEles[i];

                // Only CircCurve sets a radius, so this branch handles circular curves; a
                // CircCurve with radius 0 falls through to the plain-point branch.
                if (vertEle.EleRadius != 0.0 && nrgVertEles.elements.Count() > 0)  // Grade tangent
                {
                    // The incoming grade runs from the last point added to the point of
                    // intersection, with Asin treating rise over run as a sine. A last point at
                    // chainage 0, level 100 and an intersection at 200, level 104 give about
                    // 0.0200.
                    double thisTan = Math.Asin((vertEle.EleLevel - nrgVertEles.elements.Last().Level) / 
                        (vertEle.EleChainage - nrgVertEles.elements.Last().Chainage));
                    // With R 2000 and L 100, L/R is 0.05, so nextTan is about 0.0700, tanAngle is
                    // 0.025 and the tangent length is about 50.01.
                    double nextTan = thisTan + vertEle.EleLength / vertEle.EleRadius;
                    double tanAngle = vertEle.EleLength / vertEle.EleRadius / 2.0; // gets the angle in the tangent triangle of the curve(tanAngle above dec axis)
                    double tangentLength = vertEle.EleRadius * Math.Tan(tanAngle);

                    VerticalElement anEle = new VerticalElement();
                    // In the example the start of curve is at chainage 150, level 104 -
                    // sin(0.0200) * 50.01, about 103.0.
                    anEle.Chainage = vertEle.EleChainage - vertEle.EleLength / 2.0;
                    anEle.Radius = vertEle.EleRadius;
                    anEle.Level = vertEle.EleLevel - (Math.Sin(thisTan) * (tangentLength));

                    // Check for sag or crest curve, and modify radius accordingly
                    if (vertEle.EleLevel < anEle.Level)
                        anEle.Radius = Math.Abs(anEle.Radius); // sag curve
                    else
                        anEle.Radius = -Math.Abs(anEle.Radius);  // crest curve                 
                    
                    // In the example 104 is above 103.0, so the start point is stored with radius
                    // -2000.
                    nrgVertEles.AddElement(anEle);

                    VerticalElement anEle1 = new VerticalElement();
                    anEle1.Chainage = vertEle.EleChainage + vertEle.EleLength / 2.0;
                    anEle1.Radius = 0.0;
                    // In the example the end of curve is at chainage 250, level 104 + sin(0.0700)
                    // * 50.01, about 107.5; radius 0 marks it as a plain point.
                    anEle1.Level = (vertEle.EleLevel + (Math.Sin(nextTan) * tangentLength));
                    nrgVertEles.AddElement(anEle1);
                }
                else if (vertEle.EleType == 2 && nrgVertEles.elements.Count() > 0) // Parabolic Curve
                {
                    // Reads the item after this one in xmlVerEles, so a ParaCurve needs a
                    // successor; in the last position the index runs past the list and throws.
                    VerticalElement anEle = new VerticalElement();
                    anEle.Chainage = vertEle.EleChainage - vertEle.EleLength / 2.0;
                    double thisTan = Math.Asin((vertEle.EleLevel - nrgVertEles.elements.Last().Level) / (vertEle.EleChainage - nrgVertEles.elements.Last().Chainage));
                    double nextTan = Math.Asin((xmlVerEles[i + 1].EleLevel - vertEle.EleLevel) / (xmlVerEles[i + 1].EleChainage - vertEle.EleChainage));
                    // ang1 and ang2 are the incoming and outgoing grades as rise over run;
                    // reversing both differences in ang1 leaves its sign unchanged. Neighbours at
                    // (0, 100) and (400, 100) around (200, 104) give 0.02 and -0.02.
                    double ang1 = (xmlVerEles[i - 1].EleLevel - vertEle.EleLevel) / (xmlVerEles[i - 1].EleChainage - vertEle.EleChainage);
                    double ang2 = (xmlVerEles[i + 1].EleLevel - vertEle.EleLevel) / (xmlVerEles[i + 1].EleChainage - vertEle.EleChainage);
                    
                    // With L 100 the radius is 100 / -0.04 = -2500; tanAngle is then -0.02, and
                    // the tangent length is about 50.01, positive because both factors are
                    // negative.
                    anEle.Radius = vertEle.EleLength / (ang2 - ang1);
                    double tanAngle = vertEle.EleLength / anEle.Radius / 2.0; // gets the angle in the tangent triangle of the curve(tanAngle above dec axis)

                    double tangentLength = anEle.Radius * Math.Tan(tanAngle);

                    // In the example the start level is 104 - sin(0.02) * 50.01, about 103.0, at
                    // chainage 150; the grade is used as an angle here.
                    anEle.Level = vertEle.EleLevel - (Math.Sin(ang1) * (tangentLength));


                    // Check for sag or crest curve, and modify radius accordingly
                    if (vertEle.EleLevel < anEle.Level)
                        anEle.Radius = Math.Abs(anEle.Radius); // sag curve
                    else
                        anEle.Radius = -Math.Abs(anEle.Radius);  // crest curve

                    // Here too the intersection lies above the start point, so the radius is
                    // stored as -2500.
                    nrgVertEles.AddElement(anEle);

                    VerticalElement anEle1 = new VerticalElement();
                    anEle1.Chainage = vertEle.EleChainage + vertEle.EleLength / 2.0;
                    anEle1.Radius = 0.0;
                    // In the example the end level is 104 + sin(-0.02) * 50.01, about 103.0, at
                    // chainage 250.
                    anEle1.Level = vertEle.EleLevel + (Math.Sin(ang2) * tangentLength);
                    nrgVertEles.AddElement(anEle1);
                }
                else if (i < xmlVerEles.Count() || vertEle.EleChainage != 0)
                {
                    // i is below the count on every pass, so PVIs, the first item and anything the
                    // curve branches skip are all copied here with their own chainage, level and
                    // radius.
                    VerticalElement anEle = new VerticalElement();
                    anEle.Chainage = vertEle.EleChainage;
                    anEle.Level = vertEle.EleLevel;
                    anEle.Radius = vertEle.EleRadius;
                    nrgVertEles.AddElement(anEle);
                }
            }
        }
    }

    /// <summary>
    /// Intermediate record of one Alignment: its name, the unit settings it was parsed with, and
    /// its horizontal and vertical items in document order.
    /// </summary>
    public class LandXml_Alignment
    {
        public string UnitText;
        public int AngleFormat;
        public string alignmentName;
        /// <summary>
        /// Bounds the conversion loop over hzElems, so it has to equal hzElems.Count.
        /// </summary>
        public int numHzElements;
        /// <summary>
        /// Counted from CircCurve, ParaCurve and PVI under ProfAlign; the vertical conversion walks
        /// vtElems directly.
        /// </summary>
        public int numVtElements;

        public List<LandXml_HzElement> hzElems = new List<LandXml_HzElement>();
        public List<LandXml_VertElement> vtElems = new List<LandXml_VertElement>();
    }
    /// <summary>
    /// One horizontal LandXML item, filled from its attributes and its Start and End child points;
    /// bearings are in radians after ParseAngle.
    /// </summary>
    public class LandXml_HzElement
    {
        public int EleType;
        public double StartChainage;
        public double StartRadius;
        /// <summary>
        /// Used both to advance the running chainage and to place the closing vertex.
        /// </summary>
        public double HzLength;
        public double StartEast;
        public double StartNorth;
        public double EndEast;
        public double EndNorth;
        public double StartBearing;
        public double EndBearing;

        /// <summary>
        /// Returns false for null or for any element that is not Line, IrregularLine, Curve or
        /// Spiral, leaving the fields unset; objectHasCh becomes true when the item has its own
        /// staStart.
        /// </summary>
        public bool ExtractElement(ref XElement section, XNamespace nmSpace, ref bool objectHasCh, int angleFormat)
        {
            if (section == null)
                return false;

            if (section.Name == (nmSpace + "Line") || section.Name == (nmSpace + "IrregularLine"))
                EleType = 0;
            else if (section.Name == (nmSpace + "Curve"))
                EleType = 1;
            else if (section.Name == (nmSpace + "Spiral"))
                EleType = 2;
            else
                return false;

            if (section.Attribute("staStart") != null)
            {
                StartChainage = Convert.ToDouble(section.Attribute("staStart").Value, CultureInfo.InvariantCulture);
                objectHasCh = true;
            }

            if (section.Attribute("dirStart") != null)
                StartBearing = ParseAngle(angleFormat, section.Attribute("dirStart").Value);
            if (section.Attribute("dirEnd") != null)
                EndBearing = ParseAngle(angleFormat, section.Attribute("dirEnd").Value);

            // radius wins over radiusStart; text that TryParse cannot read leaves StartRadius at
            // 0.
            if (section.Attribute("radius") != null)
                double.TryParse(section.Attribute("radius").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out StartRadius);
            else if (section.Attribute("radiusStart") != null)
                double.TryParse(section.Attribute("radiusStart").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out StartRadius);

            // Only an explicit ccw makes the radius negative; cw or a missing rot keeps the parsed
            // sign.
            if (section.Attribute("rot") != null && section.Attribute("rot").Value == "ccw")
                StartRadius = -Math.Abs(StartRadius);

            if (section.Attribute("length") != null)
                HzLength = Convert.ToDouble(section.Attribute("length").Value, CultureInfo.InvariantCulture);


            if (section.HasElements)
            {
                foreach (XElement elem2 in section.Descendants())
                {
                    // Text is split on spaces, tabs and newlines; a Start or End point with fewer
                    // than two numbers makes the index below throw.
                    string[] coordinates = elem2.Value.Replace("\n", " ").Replace("\t", " ").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (elem2.Name == (nmSpace + "Start"))
                    {
                        StartEast = Convert.ToDouble(coordinates[1], CultureInfo.InvariantCulture);   // Easting is second, so needs to be in index 1
                        StartNorth = Convert.ToDouble(coordinates[0], CultureInfo.InvariantCulture);  // Northing is first, so needs to be in index 0
                    }
                    else if (elem2.Name == (nmSpace + "End"))  // Easting is second, so needs to be in index 1
                    {
                        EndEast = Convert.ToDouble(coordinates[1], CultureInfo.InvariantCulture);
                        EndNorth = Convert.ToDouble(coordinates[0], CultureInfo.InvariantCulture);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts a bearing string into radians according to angleFormat: 0 radians, 1 grads, 2
        /// decimal degrees, 3 packed degrees, minutes and seconds; any other format returns 0.
        /// </summary>
        private double ParseAngle(int angleFormat, string angle)
        {
            double dd = 0.0, mm = 0.0, ss = 0.0;
            double newAngle = Convert.ToDouble(angle, CultureInfo.InvariantCulture);
            double resultAngle = 0.0;

            switch (angleFormat)
            {
                case 0:
                    resultAngle = newAngle;
                    break;
                case 1:
                    // 400 grads make a full circle, so 100 grads become π/2.
                    resultAngle = (newAngle * Math.PI / 200.0);
                    break;
                case 2:
                    resultAngle = (newAngle * Math.PI / 180.0);
                    break;
                case 3:
                    // 45.3015 gives dd 45, mm 30 and ss about 15, which is 45.50417 degrees, about
                    // 0.7942 radians. The int casts truncate toward zero, so a negative value
                    // splits into three negative parts that still add up.
                    dd = (int)newAngle;
                    newAngle = (newAngle - dd) * 100;
                    mm = (int)newAngle;
                    newAngle = (newAngle - mm) * 100;
                    ss = newAngle;
                    resultAngle = ((dd + mm / 60 + ss / 3600) * Math.PI / 180.0);
                    break;
            }
            return resultAngle;
        }
    }
    /// <summary>
    /// One vertical LandXML item (a PVI, ParaCurve or CircCurve) with chainage and level from its
    /// text and radius and length from its attributes.
    /// </summary>
    public class LandXml_VertElement
    {
        public int EleType;
        public double EleChainage, EleLevel, EleRadius, EleLength;

        /// <summary>
        /// Returns false for any other element name; numbers that fail to parse are left at 0.
        /// </summary>
        public bool ExtractElement(ref XElement section, XNamespace nmSpace)
        {
            if (section.Name == (nmSpace + "CircCurve"))
            {
                EleType = 1;
                if (section.Attribute("radius") != null)
                    double.TryParse(section.Attribute("radius").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out EleRadius);
                if (section.Attribute("length") != null)
                    double.TryParse(section.Attribute("length").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out EleLength);
            }
            else if (section.Name == (nmSpace + "ParaCurve"))
            {
                EleType = 2;
                if (section.Attribute("length") != null)
                    double.TryParse(section.Attribute("length").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out EleLength);
            }
            else if (section.Name == (nmSpace + "PVI"))
            {
                EleType = 0;
            }
            else
                return false;

            // Empty text leaves chainage and level at 0; non-empty text has to hold at least two
            // numbers, chainage then level, or the index below throws.
            if (section.Value.ToString().Length > 0)
            {
                // Newlines and tabs are turned into spaces, so chainage and level may be on
                // separate lines.
                string[] coordinates = section.Value.Replace("\n", " ").Replace("\t", " ").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                double.TryParse(coordinates[0], NumberStyles.Float, CultureInfo.InvariantCulture, out EleChainage);  // Chainage is first
                double.TryParse(coordinates[1], NumberStyles.Float, CultureInfo.InvariantCulture, out EleLevel);

            }
            return true;
        }
    }
}
