using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace ESECCrmi
{
    /// <summary>
    /// Utility functions
    /// </summary>
    public class Utils
    {
        public Utils()
        { }

        /// <summary>
        /// Function to Generate a GUID
        /// </summary>
        public string GenerateGUID()
        {
            return System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Function to Decrypt string
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Data"></param>
        public string DecryptStr(string Key, string Data)
        {
            try
            {
                //2 chars are needed to encode 1 char
                byte[] bytData = ASCIIEncoding.ASCII.GetBytes(Data);
                byte[] bytDecData = new byte[bytData.Length / 2];
                int intKeyIndex = 0;

                for (int byti = 0; byti < bytData.Length; )
                {
                    int a = bytData[byti++] - 33 & 3; //33

                    if (bytData[byti] != 0)
                    {
                        int b = bytData[byti++] - 33; //33

                        if (a == 3)
                            a = 2;

                        byte bytTemp = (byte)(a * 90 + b);

                        if (Key[0] != 0)
                        {
                            //ASC of each char will be subtracted by the respective char position of the KEY
                            bytTemp -= (byte)Key[intKeyIndex];
                            bytDecData[byti / 2 - 1] = bytTemp;
                            intKeyIndex++;
                            if (intKeyIndex == Key.Length)
                                intKeyIndex = 0;
                        }
                    }
                }//end for

                var chars = new char[UnicodeEncoding.Unicode.GetCharCount(bytDecData, 0, bytDecData.Length)];
                UnicodeEncoding.Unicode.GetChars(bytDecData, 0, bytDecData.Length, chars, 0);

                return new string(chars);
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error decrypting string: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Function to Encrypt string
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Data"></param>
        public string EncryptStr(string Key, string Data)
        {
            try
            {
                if (Data == null || Data.Length == 0)
                {
                    GfiLogging.GFILog.LogError("The data to be encoded is empty!");
                    return "";
                }

                string strDataEncoded = "";
                int bytIndex = 0;
                int keyIndex = 0;
                int strDataEncodedIndex = 0;

                UnicodeEncoding gftUniEncode = new UnicodeEncoding();
                byte[] bytData = gftUniEncode.GetBytes(Data);

                for (; bytIndex < bytData.Length; )
                {
                    //ASC of each char will be added by the respective char position of the KEY
                    int bytTemp;

                    if (Key[0] != 0)
                    {
                        bytTemp = bytData[bytIndex++] + Key[keyIndex++];
                        if (keyIndex == Key.Length)
                            keyIndex = 0;
                    }
                    else
                        bytTemp = bytData[bytIndex++];

                    while (bytTemp > 255) //if it is more than 1 byte, wrap it around
                        bytTemp -= 256;

                    int bytA = bytTemp / 90;
                    int bytB = bytTemp % 90;

                    System.Random rnd = new System.Random();
                    int bytX = rnd.Next(89);//range from 0-88

                    bytX &= 252; //bytX wil be from 0-252
                    bytX |= bytA;

                    if (bytA == 2)
                        bytX |= (byte)(rnd.Next() % 2);

                    strDataEncoded += (char)(bytX + 33); //33
                    strDataEncoded += (char)(bytB + 33); //33
                    strDataEncodedIndex++;
                }//end for

                return strDataEncoded;
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error encrypting string: " + ex.Message);
                return "";
            }
        }


        /// <summary>
        /// Takes a string, removes characters that are not part of
        /// a convertable double-number and then converts it.
        /// </summary>
        /// <param name="strDouble"></param>
        /// <returns></returns>
        public static double SafeConvertToDouble(string strDouble)
        {
            try
            {
                // This should never happen
                if (strDouble == "")
                    return 0;

                string sanitisedDouble = "";

                // Create a sting from all valid digits including the decimalseparator
                string validCharacters = "0123456789";
                bool needSeparator = false;

                for (int digit = 0; digit < strDouble.Length; digit++)
                {
                    // A leading minus sign is kept, not taken for the decimal separator.
                    if (digit == 0 && strDouble[digit] == '-')
                        sanitisedDouble += "-";
                    else if (!validCharacters.Contains(strDouble[digit].ToString()))
                    {
                        if (needSeparator == false)
                            sanitisedDouble += ".";

                        needSeparator = true;
                    }
                    else
                        sanitisedDouble += strDouble[digit];
                }

                // Convert from string to double, with the default (American) culture as a failsafe
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                culture.NumberFormat.NumberGroupSeparator = "";
                culture.NumberFormat.NumberDecimalDigits = 12; // Enough for io intensity
                culture.NumberFormat.NumberDecimalSeparator = ".";
                culture.NumberFormat.NegativeSign = "-";

                double convertedDouble = Convert.ToDouble(sanitisedDouble, culture);

                return convertedDouble;
                
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error converting string {0} to double: {1}", new object[2] { strDouble, ex.Message });
                return 0;
            }
        }

    }
}
