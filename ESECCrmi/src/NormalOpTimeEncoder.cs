using System;
using System.Linq;
using System.Text;

namespace ESECCrmi
{
    /// <summary>
    /// Holds one hex number per weekday, comma-separated; bit n of a day set means hour n is inside
    /// normal operating time.
    /// </summary>
    public class NormalOpTimeEncoder
    {
        private String[] _Days;

        public NormalOpTimeEncoder(string strEncodedNOT)
        {
            GfiLogging.GFILog.LogInfo("String is: {0}", strEncodedNOT);

            _Days = strEncodedNOT.Split(",".ToCharArray());
            // With fewer than 7 fields every day is cleared; with more, the extra fields are
            // ignored by ToString.
            if (_Days.Length < 7)
            {
                _Days = new string[7];
                for (int i = 0; i < 7; i++ )
                {
                    _Days[i] = "0x0";
                }
            }

        }

        /// <summary>
        /// Always leaves a trailing comma, e.g. "ff,0x0,0x0,0x0,0x0,0x0,0x0,"; splitting this again
        /// gives 8 fields, and the constructor still accepts it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 7; i++)
            {
                sb.Append(_Days[i] + ",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get or set the state of the hour for the day
        /// </summary>
        /// <param name="day">The day of the week (0..6)</param>
        /// <param name="hour">The hour being checked (0..23)</param>
        /// <returns></returns>
        public bool this[int day, int hour]
        {
            get
            {
                // Base-16 parsing accepts an optional "0x" prefix, so "0x0" and "ff" both parse.
                Int32 intForDay = Convert.ToInt32(_Days[day], 16);
                return GetBit(intForDay, hour);
            }
            set
            {
                Int32 intForDay = Convert.ToInt32(_Days[day], 16);
                // Written back without a prefix, e.g. setting hour 3 on "0x0" stores "8".
                _Days[day] = Convert.ToString(SetBit(intForDay, hour, value), 16);
            }
        }

        /// <summary>
        /// Get the state of the hour for the day
        /// </summary>
        /// <param name="day">The day of the week (0..6)</param>
        /// <param name="hour">The hour being checked (0..23)</param>
        /// <returns></returns>
        public bool GetIsInTimeSelection(int day, int hour)
        {
            Int32 intForDay = Convert.ToInt32(_Days[day], 16);
            return GetBit(intForDay, hour);
        }

        /// <summary>
        /// Set the state of the hour for the day
        /// </summary>
        /// <param name="day">The day of the week (0..6)</param>
        /// <param name="hour">The hour being checked (0..23)</param>
        /// <param name="value">The value for the hour</param>
        /// <returns></returns>
        public void SetIsInTimeSelection(int day, int hour, bool value)
        {
            Int32 intForDay = Convert.ToInt32(_Days[day], 16);
            _Days[day] = Convert.ToString(SetBit(intForDay, hour, value), 16);
        }

        private int SetBit(int number, int bitPos, bool selection)
        {
            // Hours 0..23 use only the low 24 bits; the shift count is taken modulo 32, so hour 24
            // would wrap to bit 24 and hour 32 to bit 0.
            int mask = 1 << bitPos;
            if (selection)
                return number | mask;

            return number & ~mask;
        }

        private bool GetBit(int number, int bitPos)
        {
            int mask = 1 << bitPos;
            return ((mask & number) == 0) ? false : true;
        }
    }
}
