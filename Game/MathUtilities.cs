/*
 * Stateless numeric helpers: evaluating a polynomial from ';'-separated coefficients, comparing
 * bools for sorting, and interpolating with a clamped fraction.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;

public class MathUtilities
{
    /// <summary>
    /// Coefficients run from the highest power down to the constant. For example, {2, 3, 4} at x =
    /// 5 gives ((2*5 + 3)*5) + 4 = 69. At least one coefficient is required.
    /// </summary>
    public static double Horner(double[] coefficients, double x)
    {
        if (coefficients.Length == 1)
        {
            return coefficients[0];
        }
        double polinomResult = coefficients[0] * x;
        for (int i = 1; i < coefficients.Length - 1; i++)
        {
            polinomResult += coefficients[i];
            polinomResult *= x;
        }
        polinomResult += coefficients[coefficients.Length - 1];
        return polinomResult;
    }

    public static double[] ReadCoeffictients(string coeffsString)
    {
        // Empty entries are dropped, so "1;;2;" gives two coefficients. double.Parse follows the
        // current culture's decimal separator.
        string[] splits = coeffsString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        double[] coeffictients = new double[splits.Length];
        for (int i = 0; i < coeffictients.Length; i++)
        {
            coeffictients[i] = double.Parse(splits[i]);
        }
        return coeffictients;
    }

    public static int CompareBool(bool a, bool b)
    {
        if (a == b)
        {
            return 0;
        }
        // Orders false before true.
        return a ? 1 : -1;
    }

    public static float LerpWithSmoothstep(float min, float max, float time)
    {
        // Smoothstep returns the clamped fraction of the way from min to max, so lerping back
        // gives the input itself clamped to [min, max]. When min equals max, the result is min.
        float normalizedValue = Smoothstep(min, max, time);
        return Lerp(min, max, normalizedValue);
    }

    public static float Lerp(float min, float max, float time)
    {
        return (1 - time) * min + time * max;
    }

    public static float Smoothstep(float min, float max, float value)
    {
        // Equal bounds return 0 rather than dividing by zero.
        if (max - min == 0)
            return 0;

        float x = (value - min) / (max - min);

        return Math.Min(Math.Max(0, x), 1);
    }
}
