namespace Util.DataTypes
{
  /// <summary>
  /// Klass för kontroll av match med Mod10 (luhn)
  /// </summary>
  public class Mod10
  {
    /// <summary>
    /// Kollar om strängen innehåller ett matchande chechsum med Mod 10 regeln
    /// </summary>
    public static bool CheckCheckSum(string num)
    {
      return CheckCheckSum(num, 10, 32767);
    }

    /// <summary>
    /// Kollar om strängen innehåller ett matchande chechsum med Mod 10 regeln
    /// </summary>
    public static bool CheckCheckSum(string num, int minNoOfDigits, int maxNoOfDigits)
    {
      // Digits are counted from the right with every second one doubled. A doubled value above 9
      // contributes its digit sum, for example 8 gives 16, which adds 1 + 6 = 7. Non-digits are
      // skipped.
      int cs = 0;
      int i;
      int j;
      int noOfDigits = 0;

      if (num != null)
      {
        i = num.Length - 1;
        bool double_digit = false;
        while (i >= 0)
        {
          if (num[i] >= '0' && num[i] <= '9')
          {
            j = (num[i]) - '0';
            if (double_digit)
            {
              j += j;
            }
            if (j > 9)
            {
              cs++;
            }
            cs += j % 10;
            double_digit = !double_digit;
            noOfDigits++;
          }
          i--;
        }
      }
      // Null or too few digits gives false; the default requires 10 to 32767 digits.
      return (noOfDigits >= minNoOfDigits && noOfDigits <= maxNoOfDigits && cs % 10 == 0);
    }

    /// <summary>
    /// Tar 'num' och räknar ut kontrollsiffran.
    /// Viktigt med att num inte innehåller kontrollsiffran.
    /// </summary>
    public static char GetCheckDigit(string num)
    {
      int cs = 0;
      int i;
      int j;

      if (num != null)
      {
        i = num.Length - 1;
        // Doubling starts on the rightmost digit, because the check digit will be appended to its
        // right.
        bool double_digit = true;
        while (i >= 0)
        {
          if (num[i] >= '0' && num[i] <= '9')
          {
            j = (num[i]) - '0';
            if (double_digit)
            {
              j += j;
            }
            if (j > 9)
            {
              cs++;
            }
            cs += j % 10;
            double_digit = !double_digit;
          }
          i--;
        }
      }
      // For "7992739871" the sum is 67, so the result is (10 - 7) % 10 = 3. The outer % 10 turns
      // 10 into 0.
      return (char)(((10 - (cs % 10)) % 10) + '0');
    }
  }
}
