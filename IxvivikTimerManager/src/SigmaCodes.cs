/*
 * Holds constants for Sigma communication: numeric remote status codes, single-character markers,
 * and control characters built from ASCII bytes 0x02 through 0x16.
 */
using System.Text;

namespace Ixvivik.TimerManager
{
	public class SigmaCodes
	{
		/// <summary>
		/// Remote status values; only REMOTE_STOP is zero, and the fault and busy codes sit in the
		/// 990s.
		/// </summary>
		public const int REMOTE_STOP = 0;
		public const int REMOTE_BUSY = 990;
		public const int REMOTE_FAULT = 991;
		public const int REMOTE_FAILSAFEFAULT = 994;
		public const int REMOTE_SUNBEDFAULT = 995;
		public const int REMOTE_EMERGENCYSTOP = 998;

		/// <summary>
		/// SigmaConfig.GetBytes writes this character's ASCII byte as byte 83, the last byte of the
		/// 84-byte config block.
		/// </summary>
		public const char CHK_STAR = '*';
		/// <summary>
		/// Single-letter markers named for registered, unregistered and wrong-registration results.
		/// </summary>
		public const char REG_CHAR = 'V';
		public const char UNREG_CHAR = 'I';
		public const char WRGREG_CHAR = 'E';
		// Space, colon and comma of the registration request "D :reg,password".
		public const char H32_SP = ' ';
		public const char H32_CO = ':';
		public const char H32_CM = ',';

		/// <summary>
		/// Each CTRL_ letter is the ASCII control byte at that letter's position in the alphabet,
		/// so B is 0x02 and Q is 0x11. Each value is decoded once, at type initialization, through
		/// Encoding.ASCII, so the char equals the byte value.
		/// </summary>
		public static readonly char CTRL_B = Encoding.ASCII.GetChars( new byte[] { 0x02 } )[0];
		public static readonly char CTRL_C = Encoding.ASCII.GetChars( new byte[] { 0x03 } )[0];
		public static readonly char CTRL_D = Encoding.ASCII.GetChars( new byte[] { 0x04 } )[0];
		public static readonly char CTRL_E = Encoding.ASCII.GetChars( new byte[] { 0x05 } )[0];
		public static readonly char CTRL_F = Encoding.ASCII.GetChars( new byte[] { 0x06 } )[0];
		public static readonly char CTRL_G = Encoding.ASCII.GetChars( new byte[] { 0x07 } )[0];
		public static readonly char CTRL_H = Encoding.ASCII.GetChars( new byte[] { 0x08 } )[0];
		public static readonly char CTRL_I = Encoding.ASCII.GetChars( new byte[] { 0x09 } )[0];
		public static readonly char CTRL_J = Encoding.ASCII.GetChars( new byte[] { 0x0A } )[0];
		public static readonly char CTRL_K = Encoding.ASCII.GetChars( new byte[] { 0x0B } )[0];
		public static readonly char CTRL_L = Encoding.ASCII.GetChars( new byte[] { 0x0C } )[0];
		public static readonly char CTRL_M = Encoding.ASCII.GetChars( new byte[] { 0x0D } )[0];
		public static readonly char CTRL_N = Encoding.ASCII.GetChars( new byte[] { 0x0E } )[0];
		public static readonly char CTRL_O = Encoding.ASCII.GetChars( new byte[] { 0x0F } )[0];
		public static readonly char CTRL_P = Encoding.ASCII.GetChars( new byte[] { 0x10 } )[0];
		public static readonly char CTRL_Q = Encoding.ASCII.GetChars( new byte[] { 0x11 } )[0];
		public static readonly char CTRL_R = Encoding.ASCII.GetChars( new byte[] { 0x12 } )[0];
		public static readonly char CTRL_S = Encoding.ASCII.GetChars( new byte[] { 0x13 } )[0];
		public static readonly char CTRL_T = Encoding.ASCII.GetChars( new byte[] { 0x14 } )[0];
		public static readonly char CTRL_U = Encoding.ASCII.GetChars( new byte[] { 0x15 } )[0];
		public static readonly char CTRL_V = Encoding.ASCII.GetChars( new byte[] { 0x16 } )[0];


		// command that exits Comp Mode on Controller
		public static readonly string CMD_EXITCOMP = CTRL_Q.ToString() + "0";
		// command that exits Comp Mode Disable on Controller
		public static readonly string CMD_EXITCOMPDISABLE = CTRL_Q.ToString() + "1";
	}
}
