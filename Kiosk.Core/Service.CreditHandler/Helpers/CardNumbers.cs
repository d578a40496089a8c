/*
 * Parses track 2 (';PAN=YYMM...?'): GetPan extracts the number of any card, and GetDeclineReason
 * rejects a bad format, a failed Luhn checksum or a past expiry before a charge.
 */
using System;
using System.Globalization;
using System.Linq;
using Service.Device;

namespace Service.CreditHandler.Helpers
{
    // Reads the card number and expiry date of a track 2 (";PAN=YYMM...?").
    public static class CardNumbers
    {
        public static string GetPan(CardData card)
        {
            // Falls back to the masked track, so the result may be masked; a null card gives an
            // empty string.
            string track = !string.IsNullOrEmpty(card?.Track2) ? card.Track2 : card?.Track2Masked;
            if (string.IsNullOrEmpty(track))
            {
                return string.Empty;
            }
            // With no '=', TrimEnd strips the end sentinel, so ';123456?' gives 123456.
            return track.Trim().TrimStart(';').Split('=')[0].TrimEnd('?');
        }

        // Null when the card can be charged, else why not.
        public static string GetDeclineReason(CardData card, DateTime now)
        {
            string track = card?.Track2?.Trim().TrimStart(';').TrimEnd('?');
            string[] parts = track?.Split('=');
            // Needs one '=', a PAN of 12 to 19 digits and four YYMM digits after it; a null card
            // also lands here.
            if (parts == null || parts.Length != 2 || parts[0].Length < 12 || parts[0].Length > 19 || !parts[0].All(char.IsDigit)
                || parts[1].Length < 4 || !parts[1].Substring(0, 4).All(char.IsDigit))
            {
                return "Card data unreadable";
            }
            if (!LuhnValid(parts[0]))
            {
                return "Invalid card number";
            }
            int year = 2000 + int.Parse(parts[1].Substring(0, 2), CultureInfo.InvariantCulture);
            int month = int.Parse(parts[1].Substring(2, 2), CultureInfo.InvariantCulture);
            if (month < 1 || month > 12)
            {
                return "Card data unreadable";
            }
            // The card is good through its expiry month and is declined from the first instant of
            // the next month.
            if (new DateTime(year, month, 1).AddMonths(1) <= now)
            {
                return "Card expired";
            }
            return null;
        }

        /// <summary>
        /// From the right, every second digit is doubled, less 9 when above 9: 18 gives 8 + 2 = 10,
        /// which is valid. An empty string sums to 0 and passes.
        /// </summary>
        public static bool LuhnValid(string number)
        {
            int sum = 0;
            for (int i = 0; i < number.Length; i++)
            {
                int digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        digit -= 9;
                    }
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        public static string Last4(string pan)
        {
            return pan.Length > 4 ? pan.Substring(pan.Length - 4) : pan;
        }
    }
}
