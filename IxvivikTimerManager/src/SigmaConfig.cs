using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;

namespace Ixvivik.TimerManager
{
	/// <summary>
	/// The controller's settings block, packed into 84 bytes and parsed back from them.
	/// </summary>
	public class SigmaConfig
	{
		protected static readonly ILog Logger =
		LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		// The unique address of the system.
		private string m_stationAddress;
		// The number of Remotes in a workstation (1-10).
		private int m_numberOfRemotes;
		// The start mode control for each position. 0= Manual, 1= Automatic.
		private int[] m_startType;
		// The number of seconds (0-255) which will elapse prior to the start of
		// the treatment timer.
		private int[] m_preTime;
		// The number of seconds (0-60) that the fan runs after the treatment time
		// expires.
		private int[] m_fanRunOnTime;
		// The length of lockout time for 0, 10, 20...150 seconds.
		private int[] m_lockTimes;
		// Sets a new password.
		private string m_password;
		// Sets a new Manual Control Password.
		private string m_manPassword;
		
		// You can optionally parse a SigmaConfig instance using an array of bytes.
		// The static method Parse is used to read in those bytes.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SigmaConfig() : base()
		{
			this.m_stationAddress = "";
			// -1 marks the remote count as not set. GetBytes throws on it unless a value from 0 to
			// 255 is assigned first.
			this.m_numberOfRemotes = -1;
			// Each per-position array must hold at least 16 entries, because GetBytes and Parse
			// index positions 0 to 15.
			this.m_startType = new int[16];
			this.m_preTime = new int[16];
			this.m_fanRunOnTime = new int[16];
			this.m_lockTimes = new int[16];
			this.m_password = "";
			this.m_manPassword = "";
		}

		// The unique address of the system.
		public string StationAddress
		{
			get { return m_stationAddress; }
			set { m_stationAddress = value; }
		}
		// The number of Remotes in a workstation (1-10).
		public int NumberOfRemotes
		{
			get { return m_numberOfRemotes; }
			set { m_numberOfRemotes = value; }
		}
		// The start mode control for each position. 0= Manual, 1= Automatic.
		public int[] StartType
		{
			get { return m_startType; }
			set { m_startType = value; }
		}
		// The number of seconds (0-255) which will elapse prior to the start of
		// the treatment timer.
		public int[] PreTime
		{
			get { return m_preTime; }
			set { m_preTime = value; }
		}
		// The number of seconds (0-60) that the fan runs after the treatment time
		// expires.
		public int[] FanRunOnTime
		{
			get { return m_fanRunOnTime; }
			set { m_fanRunOnTime = value; }
		}
		// The length of lockout time for 0, 10, 20...150 seconds.
		public int[] LockTimes
		{
			get { return m_lockTimes; }
			set { m_lockTimes = value; }
		}
		// Sets a new password.
		public string Password
		{
			get { return m_password; }
			set { m_password = value; }
		}
		// Sets a new Manual Control Password.
		public string ManualPassword
		{
			get { return m_manPassword; }
			set { m_manPassword = value; }
		}
		
		// Returns an array of bytes that represent this instance
		// of a SigmaConfig object.
		// The values were pulled from the Sigma Config Report document.
		// Commands listed as "No Return Value" in that document
		// DO NOT count towards the byte offsets listed in the comments below:
		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] GetBytes()
		{
			// Layout of the 84 bytes: address 0-4, remotes 5, start type 6-21, pre time 22-37, fan
			// run-on 38-53, lock times 54-69, password 70-77, manual password 78-82, and '*' at
			// 83.
			byte[] dataBytes = new byte[84];

			// below commands do NOT have validation fields
			// so no need to check if they are > 84 bytes

			// Set Station Address ASCII - bytes 0-4
			if ((this.StationAddress == null) || (this.StationAddress.Length != 5))
			{
				// A null address is replaced with "" on the object itself, so GetBytes changes
				// this instance.
				if (this.StationAddress == null)
					this.StationAddress = "";

				// Short values are padded with spaces. Longer values encode to more than 5 bytes,
				// and only the first 5 are copied, so the value is cut. Characters outside ASCII
				// become '?'.
				Array.Copy(Encoding.ASCII.GetBytes(this.StationAddress.PadRight(5, ' ')), 0,
					dataBytes, 0, 5);
				Logger.Warn("A null or invalid StationAddress was provided.  Pad or truncate to 5 characters.");
			}
			else
			{
				Array.Copy(Encoding.ASCII.GetBytes(this.StationAddress), 0,
					dataBytes, 0, 5);
			}

			// Set number of Remotes - byte 5
			dataBytes[5] = Convert.ToByte(this.NumberOfRemotes);

			// Set Start Type 16 positions - bytes 6-21
			dataBytes[6] = Convert.ToByte(this.StartType[0]);
			for (int i = 1; i < 16; i++)
			{
				dataBytes[i + 6] = Convert.ToByte(this.StartType[i]);
			}
			// Set Pre Time 16 positions - bytes 22-37
			dataBytes[22] = Convert.ToByte(this.PreTime[0]);
			for (int i = 1; i < 16; i++)
			{
				dataBytes[i + 22] = Convert.ToByte(this.PreTime[i]);
			}
			// Set Fan Run On Time 16 positions - bytes 38-53
			dataBytes[38] = Convert.ToByte(this.FanRunOnTime[0]);
			for (int i = 1; i < 16; i++)
			{
				dataBytes[i + 38] = Convert.ToByte(this.FanRunOnTime[i]);
			}

			// Set Lock Times 16 positions	 - bytes 54-69
			dataBytes[54] = Convert.ToByte(this.LockTimes[0]);
			for (int i = 1; i < 16; i++)
			{
				dataBytes[i + 54] = Convert.ToByte(this.LockTimes[i]);
			}

			// Set New Password ASCII - bytes 70-77
			if ((this.Password == null) || (this.Password.Length != 8))
			{
				if (this.Password == null)
					this.Password = ""; 
				
				Array.Copy(Encoding.ASCII.GetBytes(this.Password.PadRight(8, ' ')), 0,
					dataBytes, 70, 8);
				Logger.Warn("A null or invalid Password was provided.  Pad or truncate to 8 characters.");
			}
			else
			{
				Array.Copy(Encoding.ASCII.GetBytes(this.Password), 0,
					dataBytes, 70, 8);
			}

			// Set New Manual Control Password ASCII - bytes 78-82
			if ((this.ManualPassword == null) || (this.ManualPassword.Length != 5))
			{
				if (this.ManualPassword == null)
					this.ManualPassword = "";
				
				Array.Copy(Encoding.ASCII.GetBytes(this.ManualPassword.PadRight(5, ' ')), 0,
					dataBytes, 78, 5);
				Logger.Warn("A null or invalid ManualPassword was provided.  Pad or truncate to 5 characters.");
			}
			else
			{
				Array.Copy(Encoding.ASCII.GetBytes(this.ManualPassword), 0,
					dataBytes, 78, 5);
			}
			
			// Set checksum - byte 83
			dataBytes[83] = Encoding.ASCII.GetBytes(SigmaCodes.CHK_STAR.ToString())[0];
			return dataBytes;
		}

		// Parses the provided array of bytes and creates a corresponding
		// SigmaConfig instance from those bytes.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SigmaConfig Parse(byte[] data)
		{
			// Anything shorter than 84 bytes, or null, yields null rather than a partial config.
			// Bytes past the block are ignored.
			if ((data != null) && (data.Length >= 84))
			{
				// NOTE: since data.Length >= 84 we can assume all of the
				// values are there to make parsing out easier,
				// otherwise we couldn't assume they were there.
				SigmaConfig config = new SigmaConfig();

				// Parse Station Address
				config.StationAddress = ConvertFromASCII(data, 0, 5);

				// Parse number of Remotes
				config.NumberOfRemotes = Convert.ToInt32(data[5]);

				// Parse Start Type 16 positions
				config.StartType[0] = Convert.ToInt32(data[6]);
				for (int i = 1; i < 16; i++)
				{
					config.StartType[i] = Convert.ToInt32(data[6 + i]);
				}
				// Parse Pre Time 16 positions
				config.PreTime[0] = Convert.ToInt32(data[22]);
				for (int i = 1; i < 16; i++)
				{
					config.PreTime[i] = Convert.ToInt32(data[22 + i]);
				}
				// Parse Fan Run On Time 16 positions
				config.FanRunOnTime[0] = Convert.ToInt32(data[38]);
				for (int i = 1; i < 16; i++)
				{
					config.FanRunOnTime[i] = Convert.ToInt32(data[38 + i]);
				}
				// Parse Lock Times 16 positions
				config.LockTimes[0] = Convert.ToInt32(data[54]);
				for (int i = 1; i < 16; i++)
				{
					config.LockTimes[i] = Convert.ToInt32(data[54 + i]);
				}

				// Parse Password
				config.Password = ConvertFromASCII(data, 70, 8);

				// Parse Manual Password
				config.ManualPassword = ConvertFromASCII(data, 78, 5);

				return config;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected static string ConvertFromASCII(byte[] data, int startByte, int length)
		{
			// An out-of-range or negative request returns "" instead of throwing.
			if ((data != null) && (data.Length >= ((startByte + length))) && (startByte >= 0) && (length >= 0))
			{
				byte[] dataBytes = new byte[length];

				for (int i = startByte; i < (startByte + length); i++)
				{
					dataBytes[i - startByte] = data[i];
				}

				return Encoding.ASCII.GetString(dataBytes);
			}

			return "";
		}
	}
}
