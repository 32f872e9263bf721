/*
 * Holds the settings for one serial connection: baud rate, parity, data bits, stop bits, an async
 * flag and five timeout values. Three constructors fill them, either with fixed defaults, from a
 * ready-made timeout struct or from separate timeout numbers. Every field is public and can be
 * changed afterwards, so values are checked only when GetConnectionString builds its text, and a
 * resource string is returned instead when a value is out of range.
 */
using System.Runtime.CompilerServices;

namespace Ixvivik.SerialPort
{
    public class COMPortParams
    {
        /// <summary>
        /// Groups the five timeout values; as a struct it is copied whole whenever it is assigned.
        /// </summary>
        public struct COMtimeouts
        {
            public int ReadIntervalTimeout;
            public int ReadTotalTimeoutMultiplier;
            public int ReadTotalTimeoutConstant;
            public int WriteTotalTimeoutMultiplier;
            public int WriteTotalTimeoutConstant;
        }
        /// <summary>
        /// Parity must be one of these two characters; GetConnectionString treats any other value
        /// as invalid.
        /// </summary>
        public const char PARITY = 'p';
        public const char NON_PARITY = 'n';

        
        public COMtimeouts TimeOuts;
        public bool Async;
        public long BaudRate;
        public char Parity;
        public int DataBits;
        public int StopBits;

        /// <summary>
        /// The defaults are 9600 baud, no parity, 8 data bits, 1 stop bit and not async. Read
        /// timeouts are interval 500 and constant 2000, the write constant is 500, and both
        /// multipliers are zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public COMPortParams()
        {
            
            this.Async = false;
            this.BaudRate = 9600;
            this.Parity = NON_PARITY;
            this.DataBits = 8;
            this.StopBits = 1;
            // TimeOuts is a struct field, so its members can be set in place without creating it
            // first.
            TimeOuts.ReadIntervalTimeout = 500;
            TimeOuts.ReadTotalTimeoutMultiplier = 0;
            TimeOuts.ReadTotalTimeoutConstant = 2000;
            TimeOuts.WriteTotalTimeoutMultiplier = 0;
            TimeOuts.WriteTotalTimeoutConstant = 500; 
        }

        /// <summary>
        /// The timeouts struct is copied on assignment, so later changes to the caller's copy do
        /// not reach this object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public COMPortParams(long baudRate, char parity, int dataBits, int stopBits, bool async, COMtimeouts timeouts)
        {
           
            this.Async = async;
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
            TimeOuts = timeouts;

        }

        /// <summary>
        /// Same as the struct-based constructor, but each timeout member is set from its own
        /// argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public COMPortParams(long baudRate, char parity, int dataBits, int stopBits, bool async,
        int readIntervalTimeout, int readTotalTimeoutMultiplier, int readTotalTimeoutConstant, 
            int writeTotalTimeoutMultiplier, int writeTotalTimeoutConstant)
        {
          
            this.Async = async;
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
            TimeOuts.ReadIntervalTimeout = readIntervalTimeout;
            TimeOuts.ReadTotalTimeoutMultiplier = readTotalTimeoutMultiplier;
            TimeOuts.ReadTotalTimeoutConstant = readTotalTimeoutConstant;
            TimeOuts.WriteTotalTimeoutMultiplier = writeTotalTimeoutMultiplier;
            TimeOuts.WriteTotalTimeoutConstant = writeTotalTimeoutConstant;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetConnectionString()
        {
            // The only checks are a baud rate of at least 300, one of the two parity characters,
            // and data and stop bits of at least 1; there is no upper bound. For example, 9600,
            // 'n', 8, 1 passes, but a baud rate of 110 returns the fallback string.
            if (BaudRate < 300 || (Parity != NON_PARITY && Parity != PARITY) || DataBits < 1 || StopBits < 1)
                return StringResources.ai4L7ZD4n(968);

            // The result joins baud rate, parity character, data bits and stop bits in that order,
            // with a resource separator between each pair; the numbers use their default ToString
            // form.
            return BaudRate + StringResources.ai4L7ZD4n(992) + Parity + StringResources.ai4L7ZD4n(998) + DataBits + StringResources.ai4L7ZD4n(1004) + StopBits;
        }



    }
}
