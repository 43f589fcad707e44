using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;

namespace ZensaTra.DPB {
    /// <summary>
    /// Bestimmungsmöglichkeiten für Colormanagement
    /// </summary>
    public class DPBColorManagementParameters {

        #region Constants


        /// <summary>
        /// Länge der binären Repräsentation
        /// </summary>
        private const int CMP_BINARY_LENGTH = 44;

        /// <summary>
        /// 100% inthensity skaliert auf 65000
        /// </summary>
        private const ushort MAXIMUM_INTENSITY = 65000;

        /// <summary>
        /// Gibt Berechnungsmethoden für Colormanagement an
        /// </summary>
        public enum CalculationSystems : byte {

            /// <summary>
            /// Berechnungsmethode wird abhängig von den verwendeten Geräten gewählt
            /// </summary>
            MatrixDefault = 0x00,


            /// <summary>
            /// Abstimmung der R/G/B Ausgabe auf den Farbtemperaturbereich der Geräte mit 1 weißem Chip
            /// </summary>
            SingleWhite = 0x01,

            /// <summary>
            /// Colormanagement mit 4 Farbkanälen, setzt nur RGBW Geräte im Betrieb vorraus
            /// </summary>
            FourPoint = 0x02,

            /// <summary>
            /// Colormanagement mit 3 Geräten, setzt nur RGB Geräte im Betrieb vorraus
            /// </summary>
            Matrix7x3 = 0x03,

            /// <summary>
            /// 7x4 Matrix mit RGBW-Geräten, die 6500K Weiß emittieren
            /// </summary>
            Matrix7x4Metric = 0x04,

            /// <summary>
            /// 7x4 Matrix mit RGBW-Geräten, die 6900K Weiß emittieren
            /// </summary>
            Matrix7x4Vivid = 0x05,

            /// <summary>
            /// 7x4 Matrix mit RGBW-Geräten, die 5700K Weiß emittieren
            /// </summary>
            Matrix7x4Pastel = 0x06,

            /// <summary>
            /// 9x4 Matrix, NICHT VERWENDEN! ES GIBT KEINE 3200K GERÄTE
            /// </summary>
            Matrix9x4 = 0x07


        }

        #endregion

        /// <summary>
        /// Information zu anderen Flags innerhalb des Colormanagement, bisher nicht belegt ...
        /// </summary>
        [Flags]
        public enum ColorManagementFlags : byte {
            IsDefault = 0x00
        }


        #region Definition of various profiles

        /// <summary>
        /// Intensitätskurve für Intensitätssteuerung
        /// </summary>
        public enum IntensityCurveTypes : byte {

            /// <summary>
            /// C-Kurve 
            /// </summary>
            VellaRiaC = 0x00,

            /// <summary>
            /// B-Kurve
            /// </summary>
            VellaRiaB = 0x01,

            /// <summary>
            /// Gamma
            /// </summary>
            Gamma = 0x02,

            /// <summary>
            /// SRGB
            /// </summary>
            SRGB = 0x03,

            /// <summary>
            /// Linear von unten an den Kanälen abgeschnitten
            /// </summary>
            Linear = 0x04,

            /// <summary>
            /// DALI
            /// </summary>
            Dali = 0x05

        }

        #endregion

        /// <summary>
        /// Parameterversion (zur Zeit ohne Bedeutung)
        /// </summary>
        public byte ParameterVersion = 0x01;

        /// <summary>
        /// Addendum: Flags, bisher sind diese aber nicht genutzt ...
        /// </summary>
        public ColorManagementFlags Flags = ColorManagementFlags.IsDefault;

        /// <summary>
        /// Name des anzeigen Profils, max 0-15 ASCII-Zeichen, am besten nur ArabischeZiffern, Buchstaben und Underscore verwenden
        /// </summary>
        public string ProfileName = "";


        /// <summary>
        /// Berechnungsmodell für Zielkoordinaten
        /// </summary>
        public CalculationSystems CalculationSystem = CalculationSystems.MatrixDefault;

        /// <summary>
        /// Intensitätskurve, die beim Dimmen zur Ausgabe verwendet wird
        /// </summary>
        public IntensityCurveTypes IntensityCurveType = IntensityCurveTypes.VellaRiaC;



        #region Target coordinates

        /// <summary>
        /// cx der Weiß-Zielkoordinate
        /// </summary>
        public ushort TargetWhiteCx = 3140;

        /// <summary>
        /// cy der Weiß-Zielkoordinate
        /// </summary>
        public ushort TargetWhiteCy = 3240;

        /// <summary>
        /// cx der Rot-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetRedCx = 0;

        /// <summary>
        /// cy der Rot-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetRedCy = 0;

        /// <summary>
        /// cx der Grün-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetGreenCx = 0;

        /// <summary>
        /// cy der Grün-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetGreenCy = 0;

        /// <summary>
        /// cx der Blau-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetBlueCx = 0;

        /// <summary>
        /// cy der Blau-Zielkoordinate, nur bei 4-Punkt-Modell verwenden, ansonsten 0
        /// </summary>
        public ushort TargetBlueCy = 0;

        /// <summary>
        /// Maximalintensität in Prozent, Wertebereich: 0..100
        /// </summary>
        public ushort TargetIntensity = 100;

        /// <summary>
        /// Flag, wird gesetzt, falls die maximale Ausgabe verwendet werden soll. Dieser Wert wird ignoriert, wenn die roh-Ausgabe verwendet wird (0x10 im SetSpectral-Kommando).
        /// </summary>
        public bool MaximumIntensity = false;


        /// <summary>
        /// 14-bit-Wert für Parametrisierung der Intensitätskurve
        /// </summary>
        public ushort IntensityCurveValue = 2200;

        #endregion Target coordinates

        #region Abstimmung

        /// <summary>
        /// R-Kanal der Farbe, die der Nutzer als Weiß erwartet mit Vollintensität angesteuert
        /// </summary>
        public byte ControlTargetR = 0xff;

        /// <summary>
        /// B-Kanal der Farbe, die der Nutzer als Weiß erwartet mit Vollintensität angesteuert
        /// </summary>
        public byte ControlTargetB = 0xff;

        /// <summary>
        /// G-Kanal der Farbe, die der Nutzer als Weiß erwartet mit Vollintensität angesteuert
        /// </summary>
        public byte ControlTargetG = 0xff;



        #endregion

        #region Konstruktoren

        public DPBColorManagementParameters() {
        }

        #endregion

        #region methoden

        /// <summary>
        /// copy data from template to this
        /// </summary>
        /// <param name="template">template to copy from</param>
        public void Copy(DPBColorManagementParameters template) {
            this.ProfileName = template.ProfileName;
            this.ParameterVersion = template.ParameterVersion;
            this.Flags = template.Flags;
            this.CalculationSystem = template.CalculationSystem;
            this.IntensityCurveType = template.IntensityCurveType;
            this.IntensityCurveValue = template.IntensityCurveValue;
            this.TargetWhiteCx = template.TargetWhiteCx;
            this.TargetWhiteCy = template.TargetWhiteCy;
            this.TargetRedCx = template.TargetRedCx;
            this.TargetRedCy = template.TargetRedCy;
            this.TargetGreenCx = template.TargetGreenCx;
            this.TargetGreenCy = template.TargetGreenCy;
            this.TargetBlueCx = template.TargetBlueCx;
            this.TargetBlueCy = template.TargetBlueCy;
            this.TargetIntensity = template.TargetIntensity;
            this.MaximumIntensity = template.MaximumIntensity;
            this.ControlTargetR = template.ControlTargetR;
            this.ControlTargetG = template.ControlTargetG;
            this.ControlTargetB = template.ControlTargetB;


        }

        /// <summary>
        /// create a copy of this colormanagement-data
        /// </summary>
        /// <returns></returns>
        public DPBColorManagementParameters GetCopy() {
            DPBColorManagementParameters cm = new DPBColorManagementParameters();
            cm.Copy(this);
            return cm;
        }

        /// <summary>
        /// Erzeugen der bytes für den SetColorManagement-Befehl (Protokoll R511)
        /// </summary>
        public byte[] GetBytes() {
            // Fixed 44-byte layout: 0 version, 1 flags, 2..17 name, 18 calculation system, 19
            // curve type, 20..35 eight coordinates, 36 intensity, 38 curve value, 40..42 control
            // RGB, 43 reserved.
            byte[] data = new byte[CMP_BINARY_LENGTH];
            data[0] = ParameterVersion;
            data[1] = (byte)Flags;
            {
                // Characters outside ASCII become '?'. Names longer than 16 bytes are cut off, and
                // shorter names leave zero padding, which CreateFromBytes strips again.
                byte[] nameBuffer = Encoding.ASCII.GetBytes(ProfileName);
                for (int i = 0; i < 16 && i < nameBuffer.Length; i++) {
                    data[i+2] = nameBuffer[i];
                }
            }

            // Enum values are written as their raw byte. Any value cast into the enum is written
            // unchecked, while CreateFromBytes rejects undefined values.
            data[18] = (byte)CalculationSystem;
            data[19] = (byte)IntensityCurveType;

            // Each ushort is written little-endian, e.g. 3140 = 0x0C44 gives data[20] = 0x44 and
            // data[21] = 0x0C.
            InsertUShort (TargetWhiteCx, data, 20);
            InsertUShort(TargetWhiteCy, data, 22);
            InsertUShort(TargetRedCx, data, 24);
            InsertUShort(TargetRedCy, data, 26);
            InsertUShort(TargetGreenCx, data, 28);
            InsertUShort(TargetGreenCy, data, 30);
            InsertUShort(TargetBlueCx, data, 32);
            InsertUShort(TargetBlueCy, data, 34);

            // TargetIntensity muss ggf. vorbeibearbeitet werden: Prozent, skaliert auf 65000
            if (MaximumIntensity) {
                InsertUShort(MAXIMUM_INTENSITY, data, 36);
            } else {
                InsertUShort((ushort)(TargetIntensity * MAXIMUM_INTENSITY / 100), data, 36);
            }

            InsertUShort(IntensityCurveValue, data, 38);

            data[40] = ControlTargetR;
            data[41] = ControlTargetG;
            data[42] = ControlTargetB;
            // The reserved byte is always zero. CreateFromBytes does not read it.
            data[43] = 0; // reserved for future use            

            return data;
        }



        /// <summary>
        /// Erzeugen eines ColorManagements basierend auf dem Antwort-Paket auf den GetColorManagement-Befehl
        /// </summary>
        /// <param name="binaryData">Antwort-Paket des DPB</param>
        /// <returns></returns>
        public static DPBColorManagementParameters CreateFromBytes(byte[] binaryData) {
            // Only the exact 44-byte layout is accepted. Any other length returns null instead of
            // throwing.
            if (binaryData.Length != CMP_BINARY_LENGTH) return null;
            // Only parameter version 1 is accepted. Checking this before any field is parsed keeps
            // other layouts from being read with the version 1 offsets.
            if (binaryData[0] != 0x01) return null; // other versions not supported right now

            DPBColorManagementParameters parameter = new DPBColorManagementParameters();
            parameter.ParameterVersion = binaryData[0];
            parameter.Flags = (ColorManagementFlags)binaryData[1];
            // Trailing NUL padding is removed. NULs inside the name remain part of the string.
            parameter.ProfileName = Encoding.ASCII.GetString(binaryData, 2, 16).TrimEnd(new char[] { '\0' });
            // Undefined calculation system or curve type bytes return null, so a returned object
            // always holds defined enum values.
            if (!Enum.IsDefined(typeof(DPBColorManagementParameters.CalculationSystems), binaryData[18])) return null;
            parameter.CalculationSystem = (DPBColorManagementParameters.CalculationSystems)binaryData[18];
            if (!Enum.IsDefined(typeof(DPBColorManagementParameters.IntensityCurveTypes), binaryData[19])) return null;
            parameter.IntensityCurveType = (DPBColorManagementParameters.IntensityCurveTypes)binaryData[19];
            parameter.TargetWhiteCx = GetUShort(binaryData, 20);
            parameter.TargetWhiteCy = GetUShort(binaryData, 22);
            parameter.TargetRedCx = GetUShort(binaryData, 24);
            parameter.TargetRedCy = GetUShort(binaryData, 26);
            parameter.TargetGreenCx = GetUShort(binaryData, 28);
            parameter.TargetGreenCy = GetUShort(binaryData, 30);
            parameter.TargetBlueCx = GetUShort(binaryData, 32);
            parameter.TargetBlueCy = GetUShort(binaryData, 34);
            // The value is scaled back from 65000 to percent. 65000 or more, full output, also
            // sets MaximumIntensity.
            ushort intensity = GetUShort(binaryData, 36);
            parameter.TargetIntensity = (ushort)(intensity * 100 / MAXIMUM_INTENSITY);
            if ((intensity >= MAXIMUM_INTENSITY)) parameter.MaximumIntensity = true;

            parameter.IntensityCurveValue = GetUShort(binaryData, 38);

            parameter.ControlTargetR = (byte)(binaryData[40]);
            parameter.ControlTargetG = (byte)(binaryData[41]);
            parameter.ControlTargetB = (byte)(binaryData[42]);


            return parameter;
        }


        /// <summary>
        /// Colormanagement-Profil im XML-Format speichern, kann in TorchTool geöffnet werden
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveAsProfile(string fileName) {
            
            // Enums are written by name, which LoadFromProfile parses back with Enum.Parse.
            // Renaming an enum member breaks loading of existing files. When MaximumIntensity is
            // set, TargetIntensity is written as 65535, not as the 65000 used in the binary form.
            XDocument xmlDocument = new XDocument(
                new XElement("S3ColorManagementProfile",
                new XAttribute("Version", ParameterVersion),
                new XAttribute("Name", ProfileName),
                new XElement("CalculationSystem", CalculationSystem),
                new XElement("IntensityCurve",
                    new XAttribute("Type", IntensityCurveType),
                    new XAttribute("Value", IntensityCurveValue)),
                new XElement("ColorTargets",
                    new XElement("ColorTargetWhite",
                        new XAttribute("Cx", TargetWhiteCx),
                        new XAttribute("Cy", TargetWhiteCy)),
                    new XElement("ColorTargetRed",
                        new XAttribute("Cx", TargetRedCx),
                        new XAttribute("Cy", TargetRedCy)),
                    new XElement("ColorTargetGreen",
                        new XAttribute("Cx", TargetGreenCx),
                        new XAttribute("Cy", TargetGreenCy)),
                    new XElement("ColorTargetBlue",
                        new XAttribute("Cx", TargetBlueCx),
                        new XAttribute("Cy", TargetBlueCy))),
                new XElement("TargetIntensity",
                    (MaximumIntensity ? 0xffff : TargetIntensity),
                    new XAttribute("Maximum", MaximumIntensity)),
                new XElement("ControlTarget",
                    new XAttribute("R", ControlTargetR),
                    new XAttribute("G", ControlTargetG),
                    new XAttribute("B", ControlTargetB)))
             );

            

            // Overwrites an existing file at fileName.
            xmlDocument.Save(fileName);

        }

        /// <summary>
        /// Laden von Colormanagement-Profil auf XML-Basis
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DPBColorManagementParameters LoadFromProfile(string fileName) {
            XDocument xmlDocument = XDocument.Load(fileName);
            XElement root = xmlDocument.Root;
            // The root element name is compared without its namespace. Any other root raises
            // IOException before any field is read.
            if (!root.Name.LocalName.Equals("S3ColorManagementProfile")) throw new System.IO.IOException("file is not a valid colormanagement profile");

            // The explicit conversion throws if the Version attribute is missing or not an
            // integer. Only version 1 is accepted.
            int version = (int)root.Attribute("Version");
            if (version != 1) throw new System.IO.IOException("unsupported version");


            DPBColorManagementParameters cm = new DPBColorManagementParameters();
            cm.ParameterVersion = (byte)version;
            cm.ProfileName = (string)root.Attribute("Name");
            // A missing IsDefault attribute counts as false. IsDefault is 0, so OR-ing it in
            // leaves Flags unchanged either way.
            bool isDefault = ((bool?)root.Attribute("IsDefault")).GetValueOrDefault();
            if (isDefault) cm.Flags |= ColorManagementFlags.IsDefault;
            // Parsing is by enum name and is case-sensitive. Numeric strings are also accepted by
            // Enum.Parse, even when they are not defined values.
            cm.CalculationSystem = (CalculationSystems)Enum.Parse(typeof(CalculationSystems), (string)root.Element("CalculationSystem"));

            XElement temp = root.Element("IntensityCurve");

            cm.IntensityCurveType = (IntensityCurveTypes)Enum.Parse(typeof(IntensityCurveTypes), (string)temp.Attribute("Type"));
            // The value goes through int first, so out-of-range numbers wrap silently when
            // narrowed to ushort, e.g. 70000 becomes 4464.
            cm.IntensityCurveValue = (ushort)(int)temp.Attribute("Value");

            // Targets may appear in any order. Unknown element names are skipped, though each
            // element must still have Cx and Cy. Missing colours keep their constructor defaults.
            foreach(XElement sub in root.Element("ColorTargets").Elements()) {
                string name = sub.Name.LocalName;
                ushort cx = (ushort)(int)sub.Attribute("Cx");
                ushort cy = (ushort)(int)sub.Attribute("Cy");

                switch (name) {
                    case "ColorTargetWhite":
                        cm.TargetWhiteCx = cx;
                        cm.TargetWhiteCy = cy;
                        break;
                    case "ColorTargetRed":
                        cm.TargetRedCx = cx;
                        cm.TargetRedCy = cy;
                        break;
                    case "ColorTargetGreen":
                        cm.TargetGreenCx = cx;
                        cm.TargetGreenCy = cy;
                        break;
                    case "ColorTargetBlue":
                        cm.TargetBlueCx = cx;
                        cm.TargetBlueCy = cy;
                        break;
                }

            }

            // Reads the element text. A saved Maximum profile holds 65535 here, which fits ushort
            // unchanged.
            cm.TargetIntensity = (ushort)(int)root.Element("TargetIntensity");
            // The explicit bool conversion throws if the Maximum attribute is missing.
            cm.MaximumIntensity = (bool)root.Element("TargetIntensity").Attribute("Maximum");

            temp = root.Element("ControlTarget");
            cm.ControlTargetR = (byte)(int)temp.Attribute("R");
            cm.ControlTargetG = (byte)(int)temp.Attribute("G");
            cm.ControlTargetB = (byte)(int)temp.Attribute("B");

            return cm;

        }
        #endregion


        #region Constant profiles

        /// <summary>
        /// Profil für C-Serie mit kalter Abstimmung, 
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_CCW = new DPBColorManagementParameters {
            ProfileName = "C-Series Cold",
            CalculationSystem = CalculationSystems.SingleWhite,

            TargetWhiteCx = 3140,
            TargetWhiteCy = 3240,

            IntensityCurveType = IntensityCurveTypes.VellaRiaC,

            ControlTargetR = 233,
            ControlTargetG = 255,
            ControlTargetB = 197
        };

        /// <summary>
        /// Profil für C-Serie mit warmer Abstimmung
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_CWW = new DPBColorManagementParameters {
            ProfileName = "C-Series Warm",
            CalculationSystem = CalculationSystems.SingleWhite,

            TargetWhiteCx = 4230,
            TargetWhiteCy = 3990,

            IntensityCurveType = IntensityCurveTypes.VellaRiaC,

            ControlTargetR = 255,
            ControlTargetG = 255,
            ControlTargetB = 204
        };


        /// <summary>
        /// Profil für B-Serie
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_B = new DPBColorManagementParameters {
            ProfileName = "B-Series",
            CalculationSystem = CalculationSystems.SingleWhite,

            IntensityCurveType = IntensityCurveTypes.VellaRiaB,

            TargetWhiteCx = 2750,
            TargetWhiteCy = 2250,
        };



        /// <summary>
        /// Profil für sRGB
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_SRGB = new DPBColorManagementParameters {
            ProfileName = "sRGB",
            CalculationSystem = CalculationSystems.FourPoint,

            IntensityCurveType = IntensityCurveTypes.SRGB,

            TargetWhiteCx = (ushort)(0.3127 * 1e4),
            TargetWhiteCy = (ushort)(0.3290 * 1e4),
            TargetRedCx =   (ushort)(0.6400 * 1e4),
            TargetRedCy =   (ushort)(0.3300 * 1e4),
            TargetGreenCx = (ushort)(0.3000 * 1e4),
            TargetGreenCy = (ushort)(0.6000 * 1e4),
            TargetBlueCx =  (ushort)(0.1500 * 1e4),
            TargetBlueCy =  (ushort)(0.0600 * 1e4),
        };





        /// <summary>
        /// Profil für 7x3-Matrix kalt
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_7X3_CW = new DPBColorManagementParameters {
            ProfileName = "7x3 Matrix Cold",
            CalculationSystem = CalculationSystems.Matrix7x3,

            TargetWhiteCx = 3140,
            TargetWhiteCy = 3240,

            IntensityCurveType = IntensityCurveTypes.VellaRiaC,
        };

        /// <summary>
        /// Profil für 7x4-Matrix Vivid
        /// </summary>
        public static readonly DPBColorManagementParameters PROFILE_7X4_CW = new DPBColorManagementParameters {
            ProfileName = "7x4 Vivid 6500K",
            CalculationSystem = CalculationSystems.Matrix7x4Vivid,

            TargetWhiteCx = 3140,
            TargetWhiteCy = 3240,

            IntensityCurveType = IntensityCurveTypes.VellaRiaC,
        };




        #endregion



        #region private utility methods

        /// <summary>
        /// Little-endian: low byte at pos, high byte at pos + 1. Needs pos + 1 within data.
        /// </summary>
        private static void InsertUShort(ushort val, byte[] data, int pos) {
            data[pos] = (byte)(val & 0xff);
            data[pos + 1] = (byte)(val >> 8);
        }
        /// <summary>
        /// Reverse of InsertUShort, e.g. bytes 0x44, 0x0C give 3140.
        /// </summary>
        private static ushort GetUShort(byte[] data, int pos) {
            return (ushort)(data[pos] + (data[pos + 1] << 8));
        }

        #endregion
        #region Generated Equals and GetHashCode for DPBColorManagementParameters

        /// <summary>
        /// Compares the listed fields by value. ProfileName does not take part in the comparison.
        /// </summary>
        public override bool Equals(object obj) {
            var parameters = obj as DPBColorManagementParameters;
            return parameters != null &&
                   ParameterVersion == parameters.ParameterVersion &&
                   Flags == parameters.Flags &&

                   CalculationSystem == parameters.CalculationSystem &&
                   IntensityCurveType == parameters.IntensityCurveType &&
                   IntensityCurveValue == parameters.IntensityCurveValue &&
                   TargetWhiteCx == parameters.TargetWhiteCx &&
                   TargetWhiteCy == parameters.TargetWhiteCy &&
                   TargetRedCx == parameters.TargetRedCx &&
                   TargetRedCy == parameters.TargetRedCy &&
                   TargetGreenCx == parameters.TargetGreenCx &&
                   TargetGreenCy == parameters.TargetGreenCy &&
                   TargetBlueCx == parameters.TargetBlueCx &&
                   TargetBlueCy == parameters.TargetBlueCy &&
                   TargetIntensity == parameters.TargetIntensity &&
                   MaximumIntensity == parameters.MaximumIntensity &&
                   ControlTargetR == parameters.ControlTargetR &&
                   ControlTargetG == parameters.ControlTargetG &&
                   ControlTargetB == parameters.ControlTargetB;
        }

        /// <summary>
        /// Combines the field hashes with the usual multiply-and-add, letting the int arithmetic
        /// overflow unchecked. Equal objects under Equals give equal hashes, because every field
        /// hashed here is also compared there.
        /// </summary>
        public override int GetHashCode() {
            var hashCode = 527635741;
            hashCode = hashCode * -1521134295 + ParameterVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + Flags.GetHashCode();

            hashCode = hashCode * -1521134295 + CalculationSystem.GetHashCode();
            hashCode = hashCode * -1521134295 + IntensityCurveType.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetWhiteCx.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetWhiteCy.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetRedCx.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetRedCy.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetGreenCx.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetGreenCy.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetBlueCx.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetBlueCy.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetIntensity.GetHashCode();

            hashCode = hashCode * -1521134295 + IntensityCurveValue.GetHashCode();
            hashCode = hashCode * -1521134295 + ControlTargetR.GetHashCode();
            hashCode = hashCode * -1521134295 + ControlTargetB.GetHashCode();
            hashCode = hashCode * -1521134295 + ControlTargetG.GetHashCode();
            return hashCode;
        }
        #endregion

    }
}
