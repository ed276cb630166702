/*
 * Builds a fixed 32-byte LX500 print header: a three-byte start sequence, a count byte, the
 * setting fields, reserved and padding zeros, and a checksum byte. Each constructor sets the one
 * value it receives and gives every other setting a fixed default. It then computes the checksum
 * by serialising the struct through ToArray, which also produces the bytes that are sent.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace ElreVel.PrinterLibrary
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct LX500PrintHeader
	{
		public enum PrintType : byte
		{
			NormalPrint = 1,
			AlignmentPrint = 8,
			NoChange = 0xFF
		}

		public enum MediaType : byte
		{
			RollStock = 0x0,
			Other = 0x1
		}

		LX500PrintHeader.PrintType	_printType;			// Message byte # 3
		PresentMode _presentMode;				// Message byte # 4
		MediaType _mediaType;					// Message byte # 5
		TOFSensorTypeSelect _tofSensorSelect;	// Message byte # 6
		UInt16 _lengthOfLabel;					// Message byte #s 7 and 8
		UInt16 _widthOfLabel;					// Message byte #s 9 and 10

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		static byte[] StartSeq = { 0x1B, 0x2A, 0x12 };
		/// <summary>
		/// 28 is the number of bytes ToArray writes after the start sequence and this count byte: 4
		/// settings + 4 label size + 8 reserved + 4 spits + 1 delay + 1 scan + 5 padding + 1
		/// checksum.
		/// </summary>
		static byte NumMesgBytes = 28;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		static byte[] ReservedArea = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
		UInt32 _numSpitsForWarningLevel;		// Message byte #s 19 to 22
		byte _presentCutDelay;						// Message byte #23
		HorizontalScanEnable _horizontalScanEnable;	// Message byte #24	
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
		static byte[] Padding = { 0x0, 0x0, 0x0, 0x0, 0x0 };
		byte _checkSum;

		/// <summary>
		/// The call to this() zeroes every field first, which allows the constructor to call the
		/// instance method GenerateCheckSum.
		/// </summary>
		public LX500PrintHeader(TOFSensorTypeSelect tofSensorSelect): this()
		{
			this._printType = LX500PrintHeader.PrintType.NoChange;
			this._presentMode = PresentMode.NoChange;
			this._mediaType = MediaType.RollStock;

			this._lengthOfLabel = 0xFFFF;
			this._widthOfLabel = 0xFFFF;
			this._numSpitsForWarningLevel = 0xFFFFFFFF;
			this._presentCutDelay = 0xFF;

            this._tofSensorSelect = tofSensorSelect;
            this._horizontalScanEnable = HorizontalScanEnable.NoChange;
            // Set the check sum by asking the object to make the check sum.
			this._checkSum = 0;
            GenerateCheckSum();
		}

        public LX500PrintHeader( PresentMode presentMode ) :this()
        {
            this._printType = LX500PrintHeader.PrintType.NoChange;
            this._presentMode = presentMode;
            this._mediaType = MediaType.RollStock;

            this._lengthOfLabel = 0xFFFF;
            this._widthOfLabel = 0xFFFF;
            this._numSpitsForWarningLevel = 0xFFFFFFFF;
            this._presentCutDelay = 0xFF;

            this._tofSensorSelect = TOFSensorTypeSelect.NoChange;
            this._horizontalScanEnable = HorizontalScanEnable.NoChange;
            // Set the check sum by asking the object to make the check sum.
            this._checkSum = 0;
            this.GenerateCheckSum();
        }

        /// <summary>
        /// Adds every serialised byte, including the start sequence and the count byte, into a byte
        /// that wraps modulo 256 under default unchecked arithmetic. For example, bytes totalling
        /// 300 give 44.
        /// </summary>
        private void GenerateCheckSum()
        {
            byte[] bytes = this.ToArray();
            byte sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            this._checkSum = sum;
        }

        /// <summary>
        /// Writes the fields in message order rather than declaration order. The label sizes and
        /// the spit count go through the Endian swap helpers before BinaryWriter, which writes
        /// multibyte values little-endian.
        /// </summary>
        public byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // Write header to the memory stream	
            writer.Write(StartSeq);
            writer.Write(NumMesgBytes);
            writer.Write((byte)_printType);	 // Message byte # 3
            writer.Write( (byte)_presentMode);
            writer.Write( (byte)_mediaType);
            writer.Write((byte)_tofSensorSelect);
            writer.Write(Endian.SwapUInt16(_lengthOfLabel));	// Message byte #s 7 and 8
            writer.Write(Endian.SwapUInt16(_widthOfLabel));	// Message byte #s 9 and 10
            writer.Write(ReservedArea);
            writer.Write(Endian.SwapUInt32(_numSpitsForWarningLevel));
            writer.Write(_presentCutDelay);
            writer.Write((byte)_horizontalScanEnable);
            writer.Write(Padding);
            writer.Write(_checkSum);

            return stream.ToArray();
        }
	}
}
