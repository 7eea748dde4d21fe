/*
 * Builds a receipt number from three base-32 parts: a client ID part, a part from the milliseconds
 * elapsed since a fixed start date, and a random part. It swaps alternate characters between the
 * two halves and then rewrites some characters. Each part is left-padded to a fixed width, which
 * gives the 16 characters that Transpose indexes.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic;

namespace selbeVio.eSign
{
    public class ReceiptNumberGenerator
	{
		public static string GenerateReceiptNumber(int clientID)
		{
			return Beautify(Transpose(GenerateClientIDValue(clientID) + GenerateDateTimeValue() + GenerateRandomValue()));
		}

		private static string GenerateClientIDValue(int clientID)
		{
			if (clientID > 999999)
				throw new Exception("The client ID used for the receipt number must be between 0 and 999999");
			// The six digits are reversed before conversion. For example, ID 12 becomes "000012",
			// then "210000", and that is the value converted. The largest ID, 999999, is below
			// 32^4, so the result fits in 4 digits.
			return DecimalToBaseX(long.Parse(Reverse(clientID.ToString("D6"))), 32).PadLeft(4, '0');
		}

		private static string GenerateDateTimeValue()
		{
			if (DateTime.Now > DateTime.Parse("9/8/2031"))
				throw new Exception("The maximum date that can be used for the receipt number is 9/8/2031");
			return DecimalToBaseX(long.Parse(Reverse(Convert.ToString(((long)DateTime.Now.Subtract((DateTime.Parse("1/1/2000"))).TotalMilliseconds).ToString("D12")))), 32).PadLeft(8, '0');
		}

		private static string GenerateRandomValue()
		{
			byte[] bytes = new byte[4];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(bytes);
			// The random result is at most 148575, which is below 32^4 and so fits in 4 digits.
			return DecimalToBaseX((new Random(BitConverter.ToInt32(bytes, 0))).Next(1, 148576), 32).PadLeft(4, '0');
		}

		private static string Transpose(string receiptNumber)
		{
			char[] x = receiptNumber.ToArray();
			char tmpX = '\0';

			// Positions 0, 2, 4 and 6 are swapped with 15, 13, 11 and 9, which requires a string
			// of at least 16 characters.
			for(int i = 0; i <= 6; i += 2)
			{
				tmpX = x[i];
				x[i] = x[15 - i];
				x[15 - i] = tmpX;
			}
			return new string(x);
		}

		private static string Beautify(string receiptNumber)
		{
			// Base-32 digits only use 0-9 and A-V, so replacing 0, 1, O and L with W, X, Y and Z
			// cannot collide with any digit that is already present.
			return receiptNumber.ToUpper().Replace('0', 'W').Replace('1', 'X').Replace('O', 'Y').Replace('L', 'Z');
		}

		private static string DecimalToBaseX(long decimalValue, int @base)
		{
			if (@base > 36)
				throw new Exception("The base specified must be no higher than 36");

			bool negative = decimalValue < 0;
			string val = string.Empty;
			long r = 0;
			decimalValue = Math.Abs(decimalValue);

			do
			{
				r = decimalValue % @base;
				// Remainders of 10 or more become letters through character code r + 55, so 10
				// becomes 'A'. For example, 35 in base 32 gives "13".
				if (r >= 10)
					val = Strings.Chr((int)r + 55) + val;
				else
					val = r + val;

				decimalValue /= @base;
			}
			while (decimalValue > 0);

			if (negative)
				val = "-" + val;
			return val;
		}

		private static string Reverse(string value)
		{
			if (value.Length > 1)
			{
				System.Text.StringBuilder rtn = new System.Text.StringBuilder();
				for (int i = value.Length - 1; i >= 0; i--)
				{
					rtn.Append(value[i]);
				}
				return rtn.ToString();
			}
			else
				return value;
		}
	}
}
