using System;

namespace ZensaTra.DPB {
    /// <summary>
    /// Ergebnismöglichkeiten beim Upload eines Colormanagements <see cref="DPBMaster.LoadColorManagement"/>
    /// </summary>
    public abstract class DPBColorManagementResult {

        /// <summary>
        /// Rückgabe-Paket hat immmmer die Länge 24!
        /// </summary>
        public const int RESULT_BYTE_LENGTH_V1 = 24;

        /// <summary>
        /// Raw answer packet. Each property reads it at an offset shifted by VersionLength, and it
        /// is not copied or length-checked on construction.
        /// </summary>
        protected byte[] _resultData;

        /// <summary>
        /// Version des aktuell ausgewerteten Colormanagement-Uploads
        /// </summary>
        public abstract ushort Version { get; }

        /// <summary>
        /// Länge des zusätzlich mitgesendeten Versionsfeldes der Colormanagement-Ergebnis-Addressen
        /// </summary>
        protected abstract int VersionLength { get; }

        /// <summary>
        ///  Rückgabecode vom Gerät, ein Wert von 2000 rep. 20.00V bedeutet kein Gerät angeschlossen
        /// 
        ///  Ansonsten ist im Byte 1 (LSB) die Anzahl der complized-Bits im CMP enthalten 
        ///                   
        ///  Byte 2 (MSB):
        ///  0x01 = IntensityCurveType wurde nicht im CMP angegeben - Wert unklar
        ///  0x02 = das 7x4 Calculation System bekam keinen vollständigen Farbraum von den Geräten geliefert, Farbraum wurde nicht angepasst
        ///  0x04 = Control LED Targets wurden nicht im CF überschrieben
        ///  0x08 = ControlTargetIntensity wurde nicht im CF überschrieben
        ///  0x80 = Dieser Bit überlagert die anderen Bits, es wurde NICHTS im CF abgelegt, da das 8er-Flag nicht gesetzt war
        /// </summary>
        public short Result {
            // The first two payload bytes, signed. 2000 means no device is connected. Otherwise
            // the low byte holds the count and the high byte holds the flags described above.
            get => DPBHelper.GetShort(_resultData[VersionLength+0], _resultData[VersionLength+1]);
        }

        /// <summary>
        /// CRC des angegebenen CMP
        /// </summary>
        public ushort CRC {
            get => DPBHelper.GetUShort(_resultData[VersionLength+2], _resultData[VersionLength+3]);
        }


        ///<summary>
        /// Gibt die Anzahl LED's an, die in der angegebenen Zeit den Sollwert der "Intensity Target LED" nicht erreicht haben, diese sollte 0 sein
        ///</summary> 
        public ushort IntensityNotReachedCount {
            get => DPBHelper.GetUShort(_resultData[VersionLength+4], _resultData[VersionLength+5]);
        }

        /// <summary>
        /// Das CF wird auf eine Maximalintensität von 0xffff skaliert.
        
        /// Falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>            
        public ushort IntensityScaleMin {
            get => DPBHelper.GetUShort(_resultData[VersionLength+6], _resultData[VersionLength+7]);
        }

        /// <summary>
        /// Falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public ushort IntensityScaleMax {
            get => DPBHelper.GetUShort(_resultData[VersionLength+8], _resultData[VersionLength+9]);            
        }

        /// <summary>
        /// Anzahl der Summenfehler, falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public ushort SumScaledCount {
            get => DPBHelper.GetUShort(_resultData[VersionLength+10], _resultData[VersionLength+11]);
        }

        /// <summary>
        /// Wert des kleinsten Summenfehlers, falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public uint SumMin {
            // A 32-bit value built from four consecutive payload bytes, 12..15 after the version
            // field.
            get => DPBHelper.GetUint(_resultData[VersionLength+12], _resultData[VersionLength+13], _resultData[VersionLength+14], _resultData[VersionLength+15]);
        }

        /// <summary>
        /// Wert des größten Summenfehlers, falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public uint SumMax {
            get => DPBHelper.GetUint(_resultData[VersionLength+16], _resultData[VersionLength+17], _resultData[VersionLength+18], _resultData[VersionLength+19]);
        }
        
        /// <summary>
        /// Anzahl der Summen-Fehler der einzelnen Kanäle, falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public ushort ChannelScaledCount {
            get => DPBHelper.GetUShort(_resultData[VersionLength+20], _resultData[VersionLength+21]);
        }


        /// <summary>
        /// Wert mit dem kleinsten Fehler bei einem der Kanäle, falls die skalierte Intensität eine Wert annimmt, der außerhalb des Wertebereichs 0x0000 bis 0x7fff liegt wird dieser
        /// Wert gezählt und hier angegeben. Die Einstellungen des Users sind inkompatibel mit den Geräte-Einstellungen
        /// </summary>
        public ushort ChannelScaleMin {
            get => DPBHelper.GetUShort(_resultData[VersionLength+22], _resultData[VersionLength+23]);
        }


        /// <summary>
        /// Konstruktor der Auswertung
        /// </summary>
        /// <param name="resultData">Antwort vom DPB</param>
        protected DPBColorManagementResult (byte[] resultData) { 
            _resultData = resultData;
        }


        /// <summary>
        /// Erzeugen einer Ergebnisinstanz basierend auf der versionsspezifischen Länge
        /// </summary>
        /// <param name="resultData"></param>
        /// <returns></returns>
        public static DPBColorManagementResult Create(byte[] resultData) {
            // Length alone selects version 1, because version 1 packets carry no version field.
            // Every other length is identified by the version in its first two bytes.
            if (resultData.Length == RESULT_BYTE_LENGTH_V1) {
                return new DPBColorManagementResultV1(resultData); 
            } else {
                // Only the high byte is compared, so any minor number under major 0x02, e.g.
                // 0x0203, yields a V2 result. Other versions return null.
                ushort version = DPBHelper.GetUShort(resultData[0], resultData[1]);
                if ((version & 0xff00) == DPBColorManagementResultV2.VERSION) {
                    return new DPBColorManagementResultV2(resultData);
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Ergebniswerte eines Colormanagement-Uploads, Version 1 (<see cref="RESULT_BYTE_LENGTH_V1"/> Bytes)
    /// </summary>
    public class DPBColorManagementResultV1 : DPBColorManagementResult {

        /// <summary>
        /// Versionsverweis
        /// </summary>
        public override ushort Version {
            get => 0x100;
        }

        /// <summary>
        /// Das hier ist Version 0x100, d.h. es gibt kein Feld mit Versionsnummer vor dem rest.
        /// </summary>
        protected override int VersionLength {
            // No prefix, so payload offsets are used directly from byte 0.
            get => 0;
        }

        internal DPBColorManagementResultV1(byte[] resultData) : base(resultData) { }
    }

    /// <summary>
    /// Ergebniswerte eines Colormanagement-Uploads, Version 2 (<see cref="RESULT_BYTE_LENGTH_V1"/> + 4 Bytes)
    /// </summary>
    public class DPBColorManagementResultV2 : DPBColorManagementResult {

        /// <summary>
        /// Konstante der Ergebnisversion in v2
        /// </summary>
        public const ushort VERSION = 0x0200;

        /// <summary>
        /// Versionsverweis
        /// </summary>
        public override ushort Version {
            get => VERSION;
        }

        /// <summary>
        /// Das hier ist Version 0x200, d.h. es gibt ein Versionsnummer-Feld vor dem Rest
        /// </summary>
        protected override int VersionLength {
            // A 2-byte prefix holding the version comes before the payload, so every base offset
            // moves by 2, e.g. Result is read from bytes 2 and 3.
            get => 2;
        }

        /// <summary>
        /// gibt die Anzahl der LEDs an, die in der gegebenen Zeit den eingestellten 
        /// Wert der Control Target LED nicht angenommen haben.
        ///  </summary>
        public ushort ColorTargetNotReachedCount {
            // Field after the 24-byte payload, read from bytes 26 and 27 of the packet.
            get => DPBHelper.GetUShort(_resultData[VersionLength+24], _resultData[VersionLength+25]);
        }


        internal DPBColorManagementResultV2(byte[] resultData) : base(resultData) { }
    }

}
