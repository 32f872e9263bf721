/*
 * Provides the string and number transforms used to build and check licensing codes: a
 * little-endian base-26 letter encoding and its inverse, two character checksums, a seeded
 * permutation of positions with matching encode and decode, a ROT13-plus-reverse scramble, and a
 * six-hex-digit date format. Every method is static and keeps no state. GetMatrix produces the
 * permutation that EncodeMatrix and DecodeMatrix consume, and the two must be given the same array
 * for a round trip. Callers turn the checksums into letters by adding 65.
 */
using System;

public class ApplicationServicesEncodeDecodeHelper 
{
		/// <summary>
		/// Writes num as base-26 letters, with 'A' as zero and the least significant digit at index
		/// 0, padded with 'A' to at least dp characters. Example with num 27 and dp 3: zerolen
		/// becomes 2 because 26 &lt;= 27 &lt; 676, index 2 is padded with 'A', index 1 takes 'B'
		/// leaving 27 - 26 = 1, and index 0 takes 'B', giving B, B, A. A num of 0 gives dp 'A's, or
		/// an empty array when dp is 0.
		/// </summary>
		internal static char[] ToBase26(long num, int dp)
		{
			char[] charList = new char[]{'A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z'};
			int zerolen = 0;
			long temp = num;
		
			// Counts the digits num needs; the loop stops at the first power of 26 above num.
			while(Math.Pow(26, zerolen) <= num) { // calculate quantity of characters to return (not to include leading 'A's
                zerolen++;
			}

			char[] chars;
			if(dp >= zerolen) {
				chars = new char[dp];
			} else {
				chars = new char[zerolen];
			}

			for(int i = dp-1; i >= zerolen; i--) { // add leading 'A's to array in place of dp
				chars[i] = 'A';
			}
				
			for(int z = zerolen - 1; z >= 0; z--) { // for each offset in array starting at the end
				// Greedy step: walks the letters upward and keeps the last one whose digit value
				// still fits into the remainder, and the break ends the walk at the first letter
				// that overshoots.
				foreach(char cCheck in charList) { // try to place every leading character
					if((temp - (Math.Pow(26, z) * (cCheck - 65))) >= 0) {
						chars[z] = cCheck;
					} else {
						break;
					}
				}
				// Subtracts the chosen digit's value so that the lower positions work only on the
				// remainder.
				temp = Convert.ToInt64((temp - (Math.Pow(26, z) * (chars[z] - 65)))); // remove the character value of the offset and repeat for next offset
			}
			return chars;
		}

        /// <summary>
        /// Inverse of ToBase26: the character at index i is weighted by 26 to the power i, so B, B,
        /// A gives 1 + 26 + 0 = 27. Characters are not checked to lie in 'A'..'Z'.
        /// </summary>
        internal static long FromBase26ToBase10(string stringChars)
        {
            char[] charList = stringChars.ToCharArray();

            long num = 0;

            for (int index = 0; index < charList.Length; index++)
            {
                char c = charList[index];

                num += Convert.ToInt64(Math.Pow(26, index) * (c - 65));
            }

            return num;
        }

        /// <summary>
        /// Runs the same multiplicative recurrence as CheckSumMulti but returns the raw value with
        /// no final modulus. For "AB" it goes from 1 to 66, then to 66 + 4356 = 4422. An empty
        /// string returns 1. GetHardwareIDMatrix uses the result as the key for GetMatrix.
        /// </summary>
        internal static int ConvertStringToInt(string StringToConvert)
        {
            int i = 0;
            int ia = 1;
            for (int a = 0; a < StringToConvert.Length; a++)
            {
                i = Convert.ToInt32(StringToConvert[a]);

                //perform checksum x1 math looping as it moves through the string
                ia = ia + ((ia * i) % 8421504);
            }
            return ia;
        }

        /// <summary>
        /// Returns size + 1 entries holding 0..size, shuffled by 3 * size swaps drawn from a Random
        /// seeded with the key, so the same key and size give the same shuffle for a given Random
        /// implementation. Next's upper bound is exclusive, so the drawn indexes lie in 0..size-2.
        /// </summary>
        internal static int[] GetMatrix(int key, int size)
        {
            int[] matrix = new int[size+1];

            for (int i = 0; i <= size; i++)
            {
                matrix[i] = i;
            }

            Random gen;
            gen = new Random((key*835457) % int.MaxValue);

            for (int i = 0; i < size*3; i++)
            {
                int index1 = gen.Next(0, size - 1);
                int index2 = gen.Next(0, size - 1);

                matrix = Swap(matrix, index1, index2);
            }

            return matrix;
        }

        /// <summary>
        /// Swaps in place and returns the same array; an index at or past the end leaves the array
        /// unchanged.
        /// </summary>
        protected static int[] Swap(int[] matrix, int index1, int index2)
        {
            if (index1 < matrix.Length && index2 < matrix.Length)
            {
                int temp1 = matrix[index1];
                int temp2 = matrix[index2];
                matrix[index1] = temp2;
                matrix[index2] = temp1;
            }

            return matrix;
        }

        /// <summary>
        /// Reverses the string by swapping characters from both ends toward the middle with three
        /// XORs. For an odd length the middle character stays put, so "abc" becomes "cba".
        /// </summary>
        internal static string ReverseString(string InputStr)
        {
            char[] temp = InputStr.ToCharArray();

            for (int i = InputStr.Length - 1, j = 0; j < i; j++, i--)
            {
                temp[j] ^= temp[i];
                temp[i] ^= temp[j];
                temp[j] ^= temp[i];
            }

            return new string(temp);
        }

        /// <summary>
        /// Shifts ASCII letters 13 places within their case and leaves every other character as it
        /// is, then reverses the whole string: "Ab1" becomes "No1" and then "1oN". Each step undoes
        /// itself, so applying the method twice returns the input.
        /// </summary>
        public static string EncodeROT13(string str)
        {
            char chrChar;
            string strBuffer = "";
            for (int i = 0; i < str.Length; i++)
            {
                // '[' and '{' are the characters just after 'Z' and 'z', so these tests cover
                // exactly the 26 letters of each case.
                if (str[i] >= 'A' && str[i] < '[')
                {
                    chrChar = (char)(str[i] + 13);
                    if (chrChar >= '[')
                    {
                        chrChar = (char)(chrChar - 26);
                    }
                }
                else if (str[i] >= 'a' && str[i] < '{')
                {
                    chrChar = (char)(str[i] + 13);
                    if (chrChar >= '{')
                    {
                        chrChar = (char)(chrChar - 26);
                    }
                }
                else
                {
                    chrChar = str[i];
                }

                strBuffer += Convert.ToString(chrChar);
            }

            return ReverseString(strBuffer);
        }

        /// <summary>
        /// Output position k takes input character Matrix[k], so with Matrix 2, 0, 1 the string
        /// "abc" becomes "cab". A length mismatch returns the literal "Fail" instead of throwing.
        /// </summary>
        public static string EncodeMatrix(string StringToEncode, int[] Matrix)
        {
            if (Matrix.Length == StringToEncode.Length)
            {
                string OutputString = "";

                int counter = 0;

                foreach (int i in Matrix)
                {
                    OutputString += StringToEncode[i].ToString();
                    counter++;
                }

                return OutputString;
            }
            else
            {
                return "Fail";
            }
        }

        /// <summary>
        /// Inverts EncodeMatrix by writing input character i back to position Matrix[i], so "cab"
        /// with 2, 0, 1 gives back "abc". Matrix must be a permutation of 0..length-1, or some
        /// positions stay unfilled.
        /// </summary>
        public static string DecodeMatrix(string StringToDecode, int[] Matrix)
        {
            if (Matrix.Length == StringToDecode.Length)
            {
                char[] OutputString = new char[StringToDecode.Length];

                for (int i = 0; i < StringToDecode.Length; i++)
                {
                    OutputString[Matrix[i]] = StringToDecode[i];
                }

                return new string(OutputString); ;
            }
            else
            {
                return "Fail";
            }
        }

        /// <summary>
        /// Sums the character codes and reduces the total modulo maxLength; "AB" gives 131 % 25 =
        /// 6.
        /// </summary>
        public static int CheckSumAdd(string Data, int maxLength)
        {
            int a = 0;

            for(int i = 0; i < Data.Length; i++)
            {
                a += Convert.ToInt32(Data[i]);
            }

            return a % maxLength;
        }

        public static int CheckSumMulti(string Data, int maxLength)
        {
            int i = 0;
            int a = 1;
            for (int i2 = 0; i2 < Data.Length; i2++)
            {
                i = Convert.ToInt32(Data[i2]);

                //perform checksum x1 math looping as it moves through the string
                a = a + ((a * i) % 8421504);
            }
            return a % maxLength;
        }

        public static string EncodeDate(DateTime ExpiryDate)
        {
            // The day is always two hex digits and the month one (1 to C), while the year is
            // written in plain hex, which is three digits for years 256 through 4095. For such
            // years the result is six characters; for example, day 31 gives 1F and month 12 gives
            // C.
            string day = "" + ExpiryDate.Day.ToString("X2");
            string month = Convert.ToString(ExpiryDate.Month, 16);
            string year = ExpiryDate.ToString("yyyy");
            int iyear = Convert.ToInt32(year);
            string year2 = Convert.ToString(iyear, 16);
            string day2 = day + month;
            string result = day2 + year2;
            // Convert.ToString with base 16 produces lower-case digits, so this makes the whole
            // code upper-case.
            result = result.ToUpper();

            return result;
        }

        /// <summary>
        /// Reads the layout EncodeDate writes once hyphens are removed: two hex digits of day, one
        /// of month and three of year. A short string, a bad hex digit or an invalid calendar date
        /// all fall into the catch and yield the current time rather than an error.
        /// </summary>
        public static DateTime DecodeDate(string Date)
        {
            try
            {
                Date = Date.Replace("-", "");
                int day = Convert.ToInt32(Date.Substring(0, 2), 16);
                int month = Convert.ToInt32(Date.Substring(2, 1), 16);
                int year = Convert.ToInt32(Date.Substring(3, 3), 16);

                return new DateTime(year, month, day);
            }
            catch
            {
                return DateTime.Now;
            }
        }
}
