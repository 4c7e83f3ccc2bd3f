/*
 * Validates and normalizes identity numbers of 10 or 12 digits, optionally with a '-' or '+'
 * before the last four digits. GetOrgNoInfo does all the work: it classifies the input as an
 * organization, personal or samordnings number and produces a save form and a display form. The
 * other public methods call it and pick one output. A 10-digit form whose month digits are below
 * 20 is widened to 12 by choosing a century, then date rules and Mod10 on the last ten digits
 * decide validity. The static rsvStyle flag changes how 12-digit input that starts with 16 is
 * read.
 */
using System;
using System.Text;
using Util.DataTypeExtension;

namespace Util.DataTypes
{
    public class OrgNo
    {
        public static int MaxLen
        {
            get
            {
                return 14;
            }
        }

        public static bool IsValidOrgNo(string orgNo)
        {
            // Empty input counts as valid here, and the result is true for personal and
            // samordnings numbers as well.
            return IsValidOrgNo(orgNo, true);
        }

        public static bool IsValidOrgNo(string orgNo, bool allowEmpty)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(orgNo, allowEmpty, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                        out validDodsbo,
                        out valueForSave, out valueForDisplay);
            return validOrgNo || validPersonalNo || validSamordningsNo;
        }

        private static int GetAge(string personalNo)
        {
            // Expects the 12-digit form starting with century, year, month and day; the wrong
            // length or an impossible date gives -1.
            if (personalNo.Length != 12)
                return -1;

            int century = (personalNo[0] - '0') * 10 + (personalNo[1] - '0');
            int year = (personalNo[2] - '0') * 10 + (personalNo[3] - '0') + century * 100;
            int month = (personalNo[4] - '0') * 10 + (personalNo[5] - '0');
            int day = (personalNo[6] - '0') * 10 + (personalNo[7] - '0');

            DateTime dob; // DateOfBirth
            try
            {
                dob = new DateTime(year, month, day);
            }
            catch
            {
                return -1;
            }

            DateTime today = DateTime.Today;
            int age = today.Year - dob.Year;
            // One year is taken off when this year's birthday has not come yet, so the result
            // counts completed years.
            if (dob.Month > today.Month || (dob.Month == today.Month && dob.Day > today.Day))
                age--;
            return age;
        }

        public static void GetOrgNoInfo(string orgNo, bool allowEmpty,
            out bool validOrgNo, out bool validPersonalNo, out bool validSamordningsNo,
            out bool validDodsbo,
            out string valueForSave, out string valueForDisplay)
        {
            GetOrgNoInfo(orgNo, allowEmpty, true, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
        }

        /// <summary>
        /// Public and mutable, so one change affects every later call; only when true can 12-digit
        /// input with century 16 and month 20 or more become an organization number.
        /// </summary>
        public static bool rsvStyle = true;

        public static void GetOrgNoInfo(string orgNo, bool allowEmpty, bool usePlusInDisplay,
            out bool validOrgNo, out bool validPersonalNo, out bool validSamordningsNo,
            out bool validDodsbo,
            out string valueForSave, out string valueForDisplay)
        {
            // All flags start false and both outputs start as the input, so every early return
            // below reports invalid input and leaves it as given.
            validPersonalNo = false;
            validOrgNo = false;
            validSamordningsNo = false;
            validDodsbo = false;
            valueForSave = orgNo;
            valueForDisplay = orgNo;

            if (orgNo == null)
            {
                valueForSave = string.Empty;
                valueForDisplay = string.Empty;
                return;
            }

            // Empty input sets only the organization and personal flags from allowEmpty; the
            // samordnings flag stays false.
            if (orgNo.Equals(string.Empty))
            {
                validPersonalNo = allowEmpty;
                validOrgNo = allowEmpty;
                return;
            }

            int i;
            int dashPos;
            int len = orgNo.Length;
            StringBuilder orgNoPart = new StringBuilder(13);

            // Lengths 11 and 13 must have '-' or '+' just before the last four digits, e.g. index
            // 6 in an 11-character input; any length other than 10 to 13 is invalid.
            switch (len)
            {
                case 10:
                case 12:
                    dashPos = -1;
                    break;
                case 11:
                case 13:
                    dashPos = len - 5;
                    if (!orgNo[dashPos].Equals('-') && !orgNo[dashPos].Equals('+'))
                        return;
                    break;
                default:
                    return;
            }

            // Any non-digit outside the separator position makes the input invalid; orgNoPart
            // keeps only the digits.
            for (i = 0; i < len; i++)
            {
                if (i != dashPos)
                {
                    if (orgNo[i] < '0' || orgNo[i] > '9')
                        return;
                    else
                        orgNoPart.Append(orgNo[i]);
                }
            }

            int year;
            int month;
            int day;
            bool isStartOfPersonalNo = false;

            // gör om 10-siffrigt personnr till personnr med 12 siffror
            if (len == 10 || len == 11)
            {
                // Month digits of 20 or more in the short form mean an organization number, which
                // stays at 10 digits and skips the date checks.
                month = (orgNoPart[2] - '0') * 10 + (orgNoPart[3] - '0');
                day = (orgNoPart[4] - '0') * 10 + (orgNoPart[5] - '0');
                if (month < 20)
                {
                    int xyz;
                    // The current century is used unless the two-digit year is later than this
                    // year, or is this year with a month and day still to come, in which case the
                    // previous century is used.
                    int yearThisCentury = DateTime.Today.Year / 100;
                    xyz = (orgNoPart[0] - '0') * 10 + (orgNoPart[1] - '0') + yearThisCentury * 100;
                    if (xyz == DateTime.Today.Year && month != 0 && (month > DateTime.Today.Month || (month == DateTime.Today.Month && day > DateTime.Today.Day)))
                        yearThisCentury--;
                    else
                    {
                        if (xyz > DateTime.Today.Year)
                            yearThisCentury--;

                        // A '+' separator moves one more century back, but only when the year was
                        // not already moved for being later this year.
                        if (dashPos != -1 && orgNo[dashPos] == '+')
                            yearThisCentury--;
                    }
                    // Only centuries 18 to 20 are accepted; the chosen century is then prefixed so
                    // the rest runs on 12 digits.
                    if (yearThisCentury < 18 || yearThisCentury > 20)
                        return;
                    orgNoPart = orgNoPart.Insert(0, yearThisCentury);
                    isStartOfPersonalNo = true;
                }
            }
            else
            {
                // Twelve-digit input is always read as century, year, month, day and a final four.
                isStartOfPersonalNo = true;
            }

            if (isStartOfPersonalNo)
            {
                int CC = (orgNoPart[0] - '0') * 10 + (orgNoPart[1] - '0');
                year = (orgNoPart[2] - '0') * 10 + (orgNoPart[3] - '0') + CC * 100;
                month = (orgNoPart[4] - '0') * 10 + (orgNoPart[5] - '0');
                day = (orgNoPart[6] - '0') * 10 + (orgNoPart[7] - '0');
                if (month == 0 && day == 0)
                    return;

                DateTime DateOfBirth = DateTime.MinValue;
                bool validDay = false;
                bool validDate = false;
                // First try a real birth date; the DateTime constructor rejects impossible days
                // such as February 29 in a non-leap year.
                if (CC >= 18 && CC <= 20 && month >= 1 && month <= 12 && day >= 1 && day <= 31)
                {
                    try
                    {
                        DateOfBirth = new DateTime(year, month, day);
                        validDate = true;
                    }
                    catch { } //covers leap years too
                }

                if (!validDate)
                {
                    // testing about HIC or organization number
                    if (month >= 20)
                    {
                        // A month of 20 or more in 12 digits is accepted only with rsvStyle set
                        // and century 16; dropping those two digits leaves a 10-digit organization
                        // number.
                        if (!rsvStyle || CC != 16)
                        {
                            return;
                        }
                        else
                        {
                            orgNoPart = orgNoPart.Remove(0, 2);
                            validDay = false;
                        }
                    }
                    else
                    {
                        // Month 0 is replaced by the first of January so that only the year has to
                        // form a valid date.
                        if (month == 0)
                        {
                            month = 1;
                            day = 1;
                        }
                        else
                        {
                            // A day from 61 to 91 is reduced by 60 for the date check; the
                            // original digits are kept and later set validSamordningsNo.
                            if (day >= 61 && day <= 91)
                            {
                                day -= 60;
                            }
                        }

                        validDate = false;
                        if (CC >= 18 && CC <= 20 && month >= 1 && month <= 12 && day >= 1 && day <= 31)
                        {
                            try
                            {
                                DateOfBirth = new DateTime(year, month, day);
                                validDate = true;
                            }
                            catch { } //covers leap years too
                        }
                        if (!validDate)
                            return;
                    }
                }

                if (validDay)
                {
                    if (DateOfBirth > DateTime.Today)  //not a valid personal number
                        return;
                }
            }

            // The checksum runs on the last ten digits only, so the century prefix is not part of
            // it.
            string s = orgNoPart.ToString();
            //Check checksum
            if (!Mod10.CheckCheckSum(s.SubstringSafe(s.Length - 10, 10)))
                return;

            // The flags follow the final digit count: ten for an organization number, twelve for a
            // personal number.
            validOrgNo = orgNoPart.Length == 10;
            validPersonalNo = orgNoPart.Length == 12;
            int day2 = (orgNoPart[6] - '0') * 10 + (orgNoPart[7] - '0');
            // A samordnings number also has validPersonalNo set, so callers that test only the
            // personal flag accept both.
            validSamordningsNo = validPersonalNo && day2 >= 60 && day2 <= 91;
            if (validPersonalNo || validSamordningsNo)
            {
                valueForSave = s;
            }
            else
            {
                if (validOrgNo)
                {
                    // An organization number is saved with "16" in front, and one starting with
                    // '1' also sets validDodsbo.
                    if (s[0] == '1')
                        validDodsbo = true;
                    valueForSave = s.Insert(0, "16");
                }
            }

            if (validOrgNo)
            {
                // Organization numbers show as six digits, '-', four digits.
                orgNoPart = orgNoPart.Insert(6, "-");
                valueForDisplay = orgNoPart.ToString();
            }
            else if (validPersonalNo || validSamordningsNo)
            {
                string d = "-";
                // Personal numbers drop the century for display, so a '+' separator marks an age
                // of 100 or more when usePlusInDisplay is set.
                if (usePlusInDisplay && GetAge(orgNoPart.ToString()) >= 100)
                {
                    d = "+";
                }
                // Inserting at 8 before removing the first two characters yields YYMMDD, the
                // separator, then the final four digits.
                orgNoPart = orgNoPart.Insert(8, d);
                orgNoPart = orgNoPart.Remove(0, 2);
                valueForDisplay = orgNoPart.ToString();
            }
        }

        public static bool IsValidPersonalNo(string personalNo)
        {
            return IsValidPersonalNo(personalNo, true);
        }

        public static bool IsValidPersonalNo(string personalNo, bool allowEmpty)
        {
            bool validPersonalNo;
            bool validOrgNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(personalNo, allowEmpty, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            return validPersonalNo;
        }

        public static bool IsValidSamordningsNo(string SamordningsNo)
        {
            return IsValidSamordningsNo(SamordningsNo, true);
        }

        public static bool IsValidSamordningsNo(string SamordningsNo, bool allowEmpty)
        {
            bool validSamordningsNo;
            bool validOrgNo;
            bool validPersonalNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(SamordningsNo, allowEmpty, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            return validSamordningsNo;
        }

        public static string GetOrgNoForDisplay(string orgNo)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(orgNo, true, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            return valueForDisplay;
        }

        public static string GetPersonalNoForDisplay(string personalNo)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(personalNo, true, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            // A pure organization number is returned as typed instead of in the organization
            // display form.
            if (validOrgNo && !validPersonalNo && !validSamordningsNo)
                valueForDisplay = personalNo;
            return valueForDisplay;
        }

        public static string GetOrgNoForSave(string orgNo)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(orgNo, true, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            return valueForSave;
        }

        public static string GetPersonalNoForSave(string personalNo)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(personalNo, true, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                         out validDodsbo, out valueForSave, out valueForDisplay);
            // A pure organization number is returned as typed, without the "16" prefix that
            // GetOrgNoForSave adds.
            if (validOrgNo && !validPersonalNo && !validSamordningsNo)
                valueForSave = personalNo;
            return valueForSave;
        }

        public static bool IsMan(string personalNo)
        {
            bool validOrgNo;
            bool validPersonalNo;
            bool validSamordningsNo;
            bool validDodsbo;
            string valueForSave;
            string valueForDisplay;
            GetOrgNoInfo(personalNo, false, out validOrgNo, out validPersonalNo, out validSamordningsNo,
                out validDodsbo, out valueForSave, out valueForDisplay);
            // The second-last digit of the 12-digit save form decides: odd means true; invalid or
            // empty input short-circuits to false before any indexing.
            return (validPersonalNo || validSamordningsNo) && (valueForSave[valueForSave.Length - 2] - '0' & 1) != 0;
        }

        public static bool Equals(string orgNoA, string orgNoB)
        {
            // Compares the save forms, so dashed, plus-separated and 12-digit forms of one number
            // are equal; invalid inputs are compared as given and null as empty.
            return GetOrgNoForSave(orgNoA).Equals(GetOrgNoForSave(orgNoB));
        }
    }
}
