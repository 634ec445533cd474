using UnityEngine;
using System;
using System.Collections.Generic;

public static class FractionConverter
{
    /// <summary>
    /// Formats a value as an integer part plus a reduced fraction, e.g. 2.5 gives "2 1/2"; whole
    /// values come back as plain numbers. Unless skip_rounding is set, the value is first rounded
    /// to the dplaces step.
    /// </summary>
    public static string Convert(float pvalue, bool skip_rounding = false, float dplaces = 0.0625f)
    {
        var _value = pvalue;
        if (!skip_rounding)
        {
            _value = DecimalRound(pvalue, dplaces);
        }

        if (_value == Mathf.Round(_value))
        {
            return _value.ToString();
        }

        // decimalPart holds the truncated integer part and wholePart the remaining fraction,
        // despite the names.
        float decimalPart = (int)_value;
        var wholePart = _value - decimalPart;

        uint den = 0;
        uint num = 1;

        if (wholePart > 0)
        {
            // Drops the leading "0." and reads the digits as a numerator over a power of ten, e.g.
            // 0.0625 gives 625/10000, reduced below to 1/16.
            var inverseNumber = wholePart.ToString().Remove(0, 2);
            var multiple = (uint)inverseNumber.Length;
            den = (uint)Mathf.Pow(10, multiple);
            uint.TryParse(inverseNumber, out num);
            uint greatestCommonDivisor = GreatestCommonDivisor(num, den);
            den /= greatestCommonDivisor;
            num /= greatestCommonDivisor;
        }

        string result = "";
        if (decimalPart > 0)
        {
            result += decimalPart; 
        }
        if(wholePart > 0)
        {
            if (result.Length > 0)
            {
                result += " ";
            }
            result += num;
            result += "/";
            result += den;
        }

        return result.ToString();
    }

    /// <summary>
    /// Subtraction form of Euclid's algorithm; if either argument is zero, the other is returned,
    /// e.g. (625, 10000) gives 625.
    /// </summary>
    private static uint GreatestCommonDivisor(uint valA, uint valB)
    {
        if (valA == 0 && valB == 0)
        {
            return 0;
        }
        if (valA == 0 && valB != 0)
        {
            return valB;
        }
        if (valA != 0 && valB == 0)
        {
            return valA;
        }

        uint _a = valA, _b = valB;

        while (_a != _b)
        {
            if (_a > _b)
            {
                _a -= _b;
            }
            else
            {
                _b -= _a;
            }
        }
        return _a;
    }

    //The user should pass a string that they want to have presented in the format of xxx'
    //and will receive back a string  that is in the format of "xxx' - xx.xx/x""
    public static bool ReformatForFeetAndInches(ref string meterString, bool zero_for_blank = true)
    {
        float meters;
        // Empty or unparseable input becomes "0'" when zero_for_blank is set and is left unchanged
        // otherwise; true is returned either way.
        if (string.IsNullOrEmpty(meterString) || !float.TryParse(meterString, out meters))
        {
            if (zero_for_blank)
            {
                meterString = "0'";
            }
            return true;
        }

        float feet = meters * 3.28084f;
        /*calculate x' - x" */
        meterString = feet.ToString();

        var val = float.Parse(meterString);
        var fval = Mathf.Floor(val);
        // Leftover fraction of a foot in inches, e.g. 1.5 m is 4.921 ft, giving 4' and 11.06",
        // shown as 11 1/16".
        var fract = val - fval;
        fract *= 12f;

        string feetpart = (fval == 0) ? "" : fval.ToString() + "'";
        string fractionpart = (fract == 0) ? "" : Convert(fract, false, 0.0625f) + "\"";
        // Under one foot only the inches part is shown.
        meterString = (fval == 0) ? fractionpart : string.Format("{0} - {1}", feetpart, fractionpart).Trim();

        if (string.IsNullOrEmpty(meterString))
        {
            if (zero_for_blank)
            {
                meterString = "0'";
            }
            return true;
        }

        return true;
    }

    /*
     * The result that we should be taking care of is for example
     * only showing the whole number and fraction, a float like 3.0625 to
     * be displayed or converted as 3.0625.
     * That is what the places variable is for. Its set to 0.0625f by default, but you can if you
     * wish, adjust this.
     */
    private static float DecimalRound(float val, float places)
    {
        // Only the step's denominator is used, so 0.0625 rounds to the nearest 1/16; skip_rounding
        // keeps Convert from calling back into here.
        var fractionParts = Convert(places, true, 0.0625f).Split('/');
        if (fractionParts.Length == 2)
        {
            int val2 = System.Convert.ToInt32(fractionParts[1]);
            return Mathf.Round(val * val2) / val2;
        }
        return val;
    }
}
