// Stand-in for the FMOD core API (namespace FMOD): RESULT, VECTOR, ATTRIBUTES_3D, GUID, CPU_USAGE,
// SPEAKERMODE, System, ChannelGroup, Channel, DSP. No sound is made; handles are plain values, calls answer RESULT.OK with
// default out values (a DSP or channel group is always available).
using System;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_EVENT_NOTFOUND,
	}

	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
		public VECTOR velocity;
		public VECTOR forward;
		public VECTOR up;
	}

	public struct GUID : IEquatable<GUID>
	{
		internal int Data1;
		internal int Data2;
		internal int Data3;
		internal int Data4;

		internal GUID(Guid guid)
		{
			byte[] b = guid.ToByteArray();
			Data1 = BitConverter.ToInt32(b, 0);
			Data2 = BitConverter.ToInt32(b, 4);
			Data3 = BitConverter.ToInt32(b, 8);
			Data4 = BitConverter.ToInt32(b, 12);
		}

		public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

		public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;

		public override bool Equals(object obj) => obj is GUID other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);

		public override string ToString()
		{
			byte[] b = new byte[16];
			BitConverter.GetBytes(Data1).CopyTo(b, 0);
			BitConverter.GetBytes(Data2).CopyTo(b, 4);
			BitConverter.GetBytes(Data3).CopyTo(b, 8);
			BitConverter.GetBytes(Data4).CopyTo(b, 12);
			return new Guid(b).ToString("B");
		}
	}

	public struct CPU_USAGE
	{
		public float dsp;
		public float update;
	}

	public enum SPEAKERMODE
	{
		DEFAULT,
		RAW,
		MONO,
		STEREO,
		QUAD,
		SURROUND,
		_5POINT1,
		_7POINT1,
		_7POINT1POINT4,
	}

	// The scripts use its values only as constants (DSP parameter indexes), which IL holds as plain numbers.
	public enum DSP_TRANSCEIVER
	{
		TRANSMIT,
		GAIN,
		CHANNEL,
		TRANSMITSPEAKERMODE,
	}

	/// <summary>The core system (RuntimeManager.CoreSystem): one stand-in output driver, the DSP buffer size kept.</summary>
	public struct System
	{
		private static uint _dspBufferLength = 1024;
		private static int _dspNumBuffers = 4;

		internal static void Clear()
		{
			_dspBufferLength = 1024;
			_dspNumBuffers = 4;
		}

		public RESULT setDSPBufferSize(uint bufferlength, int numbuffers)
		{
			_dspBufferLength = bufferlength;
			_dspNumBuffers = numbuffers;
			return RESULT.OK;
		}

		public RESULT getDSPBufferSize(out uint bufferlength, out int numbuffers)
		{
			bufferlength = _dspBufferLength;
			numbuffers = _dspNumBuffers;
			return RESULT.OK;
		}

		public RESULT getChannelsPlaying(out int channels, out int realchannels)
		{
			channels = 0;
			realchannels = 0;
			return RESULT.OK;
		}

		public RESULT getNumDrivers(out int numdrivers)
		{
			numdrivers = 1;
			return RESULT.OK;
		}

		public RESULT getDriver(out int driver)
		{
			driver = 0;
			return RESULT.OK;
		}

		public RESULT getDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode,
			out int speakermodechannels)
		{
			name = "Default";
			guid = Guid.Empty;
			systemrate = 48000;
			speakermode = SPEAKERMODE.STEREO;
			speakermodechannels = 2;
			return id == 0 ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}

	}

	public struct ChannelGroup
	{
		internal IntPtr handle;

		internal ChannelGroup(IntPtr ptr)
		{
			handle = ptr;
		}

		public bool hasHandle() => handle != IntPtr.Zero;

		public RESULT getDSP(int index, out DSP dsp)
		{
			dsp = default;
			return RESULT.OK;
		}

		/// <summary>No sound plays, so a group holds no channels and no sub-groups.</summary>
		public RESULT getNumChannels(out int numchannels)
		{
			numchannels = 0;
			return RESULT.OK;
		}

		public RESULT getChannel(int index, out Channel channel)
		{
			channel = default;
			return RESULT.ERR_INVALID_PARAM;
		}

		public RESULT getNumGroups(out int numgroups)
		{
			numgroups = 0;
			return RESULT.OK;
		}

		public RESULT getGroup(int index, out ChannelGroup group)
		{
			group = default;
			return RESULT.ERR_INVALID_PARAM;
		}
	}

	/// <summary>No channel plays (a group holds none), so any channel is an empty handle.</summary>
	public struct Channel
	{
		public RESULT isVirtual(out bool isvirtual)
		{
			isvirtual = false;
			return RESULT.ERR_INVALID_HANDLE;
		}
	}

	public struct DSP
	{
		public RESULT getInfo(out string name, out uint version, out int channels, out int configwidth, out int configheight)
		{
			name = "DSP";
			version = 0;
			channels = 0;
			configwidth = 0;
			configheight = 0;
			return RESULT.OK;
		}

		public RESULT setParameterInt(int index, int value)
		{
			return RESULT.OK;
		}
	}
}
