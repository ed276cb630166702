using System;
using System.Runtime.InteropServices;

namespace ElreVel.PrinterLibrary
{
	// this is returned by the USB system & represents teh system struct in the GigE device
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LX610Status
	{
		public byte				StartChar;				// <STX>
		public byte				NumMesgBytes;			// message size from after this byte thru length of message - Checksum
		public char				RecordType;				// 'S' or 'P' (System or Performance
		public byte				RecordNum;				// 0x50 or 0x52 ('P' or 'R')
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 16) ]
		public char[]			VersionDate;			// version & date of last System Page Update (unicode/UTF-16)
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 4) ]
		public char[]			ChecksumFW;				// 2 bytes of checkum (set by USB device TBM)  (unicode/UTF-16)
		public byte				PGAVersion;				// version # of PGA  (vertical build version for FPGA) - 0x14/0x46  IAM AT FPGA 6.20 	
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 4) ]
		public char[]			USBSerialNum;			// (unicode/UTF-16)
		public byte				ModelNumber;			// 0x01 = IP40,  0x02 = IP60, 0x03 = LX500
		public byte				OEMID;					//  needed by Device Based CVGIPUSB.DLL
		/// <summary>
		/// One byte, through the enum's byte base type.
		/// </summary>
		public SystemModeFlags_LX610	SystemMode;				// enable cutter, lid switch, feed on pwr-up, Use CutterSystem flag to determine Stock Mode
		public byte					CartridgeType;			// one of PEN_THROWAY_DXL PEN_THROWAWAY_LOTUS PEN_THROWAWAY_RUSHMORE
		public char					SystemStatus;			// 'E','I','S','B','D'
		// error flags come from a byte into 4 bit pairs
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 3) ]
		public byte[]				ErrorFlag;
		public TOFSensorTypeSelect TOFSensorMode;
		public PresentMode			PresMode;
		public byte				PresentDelay;
		// USER_CORRECTION = (ActualUserChangedAmount / COUNTS_PER_INCH) * 800.0  (but stored as a SIGNED short (2 bits)

		public sbyte					TOFOffset;			// 0 is the factory default
		public sbyte					HorzOffset;			// 0 is the factory default
		public sbyte				PresentOffset;  			// 0 is the factory default  note that lifting the door may affect the present of the first label (it takes away its feeds)
		public sbyte				CutterOffset;			// 0 is the factory default

		public ushort					FactoryTOFOffset;	//  factory - END dist 
		
		public ushort					FactoryHorzOffset;	//  This is the offset from "theGap" for correcting position. Positive is outward.	
		public ushort					FactoryPresentOffset;	//  END - PRESENT dist enough the scrap The default = 5.6" * 800
		public ushort					FactoryCutterOffset;	//  END - CUT_BAR dist

		public byte				TOFSensorCal;	// calibration for top of form	(factory default is 127)
		public byte				PaperOutCal;	// cal for anti-static(add 20 to value saved here for VarianceADJ)  = factory 161.
		
		public MediaStatus_LX610			PaperPresentFlag;
		public byte				ClampStatus;			// STM8 ADC value is 10 bits = 255 value in 8 bits up steps for v3.3 = 13mV	Typical Adjusted = 80 (0x50)
		public ushort					CartridgeChanges;		// (total cartridge changes for this unit)
		
		// historical print statistics
		public ushort					MonoCartridgeChanges;	// (decimal value)
		/// <summary>
		/// 32-bit counters; byte order depends on the FixEndian setting in GetStatus.
		/// </summary>
		public uint					TotalPrints;			// - (decimal value)
		public uint					YellowSpits;
		public uint					MagentaSpits;
		public uint					CyanMonoSpits;
		
		// Motor Speeds
		public byte						FeedSpeed;				// 2V - 3.7V
		public byte						PrintSpeed;				// 1V - 2.1V
		public byte						ReverseFeedSpeed;		// 0.77v - 1.75v

		// Most and Least significant bits can cause a problem if not monitored or available
		// MSB = The Byte for the Flag mask:  MSB=PenInInstall
		// LSB = Byte rotating enable for carriage opening: LSB = PenCapped
		public CartridgeStatus		CartridgeStatus;			// Flags: PENIN = 0x10h, PENCAPPED = 0x20h

		public ushort					CartridgeChangePos;
		
		// 2 bytes out of 256 are left as flags to enable log files to be switched on
		public byte					LogIDCart1;
		
		// substract 128 then ">128" means no alignment.  <128 && >64 means black only, < 64 means black & color                     
		public byte					AlignNeededCart;
		
		// 5 bytes out of 16 are left so far as factory flags not to be changed....except by command
		public byte					AlignCMYKHorz;				// horz alignment for cartridge CMYK 
		public byte					AlignCMYKVert;				// vert alignment (1/4800?) for cartridge CMYK 
		public byte					AlignColorNearBidi;			// con't >0x80)
		public byte					AlignColorFarBidi;
		public byte					AlignBlackBidi;				//  (con't <0x80)
		public byte					AlignSkew;
		
		public ushort					CartridgeOEMID;				//  (Yellow HI=0x22h LO=0x37h = good; Other = Yellow no Chk)
		// implementation of OEMID allowed below shall prevent use of pens causing damage to unit
		public ushort					CartridgeOEMIDAllowed;
		public byte					HorizontalScanEnabled;
		public ushort					HorizontalScanOffset;
		public ushort					ScannedHorizontalOffset;
		
		public byte						AmbientTemp;
		public byte						HeadTemp;
		public byte						HeadTSROffset;		// adjustment current printer is using (after any thermal throttling)
		public byte						HeadTSRValue;		// current (due to thermal throttling) TSR adjustment
		
		public byte					CartridgeCurrent;
		
		public byte					TOFSensorValue;
		public byte						PaperOutValue;		// readback of diode (Not going to work because of flexible bracket).
		public byte					AASensorValue;		// detect alignment stripe
		public byte				AASensorCal;
		
		public ushort					CapTimer;	// max is one hour
		public byte					PenIdleTime;		//	how many 1/2 seconds to idle before auto-wipes occur ( 0 for off; 1 for 1/2 sec, etc., to 100 for 50 (.25 sec between) alignments
		public byte					PresentCount;			// once this reaches "PRESENT_EVERY_X" then we pop with a feed and a present; always send "feed 6" followed by "present"
		public byte					JobStatus;
		public byte					EndOfRollCheckLength;
		public byte					CutterMargin;
		public byte					MaxTOFSearchDistance;
		public byte					NumLabelsPerWipe;	// # of labels printed in advance of wipe position (many customers like lotus to "get it going" before the wipe, then the wipe has less impact on Print start times). (0=OFF)
		public byte					SensorLowTOF;			// 1.3V, board measured 
		public byte					SensorHighTOF;			// 1.7V board measured = 159
		public byte					FanOnTime;				// time for fan in seconds...an STM8 pin HIGH means fan is ON
		public byte					MinLoopCal;				// Min Value measured on ADC channel for loop-back to FPGA with signal = 255
		public byte					MidLoopCal;				// Mid Value measured on ADC channel for loop-back to FPGA with signal = 255
		public byte					MaxLoopCal;				// Max Value measured on ADC channel for loop-back to FPGA with signal = 255
		
		/// <summary>
		/// Padding keeps later offsets; do not change SizeConst.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 16) ]
		public byte[]			Filler;

		public byte				FeedTestCycleFlag;
		public byte				FeedTestPWMNominal;
		public byte				FeedTestSpeedChange;
		
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 14) ]
		public byte[]			FillerB;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 18) ]
		public byte[]			FillerSTMicro;
		/// <summary>
		/// Must remain the last fields before the record ends.
		/// </summary>
		public byte				Checksum;
		public byte				EndChar;					// <ETX>

	}
}
