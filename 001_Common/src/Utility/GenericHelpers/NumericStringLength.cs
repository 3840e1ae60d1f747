using System;

namespace Common.Utility.GenericHelpers
{
    public class NumericStringLength
    {        
        /// <summary>
        /// Returns the number of bytes required to represent a string of numeric digits
        /// </summary>
        public static int GetMaxByteSizeFromNumericStringLength(int pNumericStringLength)
        {
            /* If the input numeric string length is 309, the maximum possible value cannot be represented by 128 unsigned bytes */
            if (pNumericStringLength > 308)
            {
                // 10^309 overflows a double to infinity, hence the limit; 308 digits need 128
                // bytes.
                throw new Exception("Byte size exceeds 128 bytes, this method does not support this range");
            }
            // Zero digits need zero bytes; without this, log10(0) is negative infinity and the
            // conversion throws.
            if (pNumericStringLength == 0)
            {
                return 0;
            }

            // Example: length 3 gives 999, and log10(999) / (8 · log10 2) ≈ 2.9996 / 2.408 ≈ 1.25,
            // which rounds up to 2 bytes.
            double lMaxStringValue = Math.Pow(10, Convert.ToDouble(pNumericStringLength)) - 1;
                      
            /*
             * Finds the smallest x with 2^(8x) > lMaxStringValue, the maximum possible value for the given pNumericStringLength.
             */
            int lRequiredByteSize = Convert.ToInt32(Math.Ceiling(Math.Log10(lMaxStringValue) / (8.0 * Math.Log10(2.0))));
            return lRequiredByteSize;
        }

        public static int GetSignedMaxByteSizeFromNumericStringLength(int pNumericStringLength)
        {
            /*If the string length is 309, result may not fit in 128 bytes, therefore it has to be an exception. Therefore we support only 308 or less*/
            if (pNumericStringLength > 308)
            {
                throw new Exception("Byte size exceeds 128 bytes, this method does not support this range");
            }
            if (pNumericStringLength == 0)
            {
                return 0;
            }


            // Example: length 3 gives 999, and log2(999) + 1 sign bit ≈ 10.96 bits, which divided
            // by 8 rounds up to 2 bytes.
            double lMaxStringValue = Math.Pow(10, Convert.ToDouble(pNumericStringLength)) - 1;

            /*
             * Finds the smallest x with 2^(8x-1) > lMaxStringValue, the maximum possible value for the given pNumericStringLength.
             */
            int lRequiredByteSize = Convert.ToInt32(Math.Ceiling((Math.Log10(lMaxStringValue) / Math.Log10(2.0) + 1) / 8.0));
            return lRequiredByteSize;
        }

        public static int GetMaxGuaranteedNumericStringLengthFromByteSize(int pByteSize)
        {         
            // 2^1024 overflows a double, so 127 bytes (2^1016) is the largest size accepted.
            if (pByteSize > 127)
            {
                throw new Exception("Cannot support byte sizes greater than 127");
            }

            double lMaxStringValue = 2;
            // Example: 1 byte gives 256, so 2 digits always fit (99) but 3 do not; 2 bytes give
            // 65536, so 4 digits.
            lMaxStringValue = Math.Pow(2, pByteSize * 8);

            // Takes the digit count of the power minus one. A power of two is never a power of
            // ten, so every number one digit shorter is below it.
            string val = string.Format("{0:#.#}", lMaxStringValue);
            int lMaxDigits = val.Length - 1;

            return lMaxDigits;
        }

        public static int GetMaxSignedGuaranteedNumericStringLengthFromByteSize(int pByteSize)
        {
            if (pByteSize > 127)
            {
                throw new Exception("Cannot support byte sizes greater than 127");
            }
             
            double lMaxStringValue = 2;
            // The sign bit is excluded: 1 byte gives 128, so 2 digits.
            lMaxStringValue = Math.Pow(2, pByteSize*8 - 1);

            string val = string.Format("{0:#.#}", lMaxStringValue);
            int lMaxDigits = val.Length - 1;

            return lMaxDigits;
        }
    }
}
