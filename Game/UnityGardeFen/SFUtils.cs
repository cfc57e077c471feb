/*
 * Converts strings into colors, floats and bools, returning a fallback instead of throwing on bad
 * input. HexToColor relies on StringToBytes, which checks the "#RRGGBB" shape and uses IsHex on
 * the digits before parsing each pair, so it always returns three bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityGardeFen;

namespace UnityGardeFen
{
    class SFUtils
    {
        public static Color32 HexToColor(string hexColor)
        {
            var bytes = StringToBytes(hexColor);
            // Alpha is fixed at 255, so the color is always opaque, and invalid input gives opaque
            // black.
            return new Color32(bytes[0], bytes[1], bytes[2], 255);
        }

        public static float DataToFloat(string possibleFloat, float defaultValue)
        {
            float data = 0;
            // InvariantCulture makes "." the decimal separator whatever the device locale, and
            // NumberStyles.Any also accepts thousands separators and currency symbols.
            if (!float.TryParse(possibleFloat,
                          NumberStyles.Any,
                          CultureInfo.InvariantCulture,
                          out data)
            )
            {
                SFDebug.LogWarning($"[SFUtil] Unable to convert to float:{possibleFloat}");
                return defaultValue;
            }

            return data;
        }

        public static bool DataToBool(string possibleBool)
        {
            // Null counts as false, and only "true" or "1" count as true, ignoring case and
            // surrounding whitespace.
            var checkBool = (possibleBool ?? "").Trim().ToLower();
            return checkBool == "true" || checkBool == "1";
        }

        public static List<byte> StringToBytes(string possibleHexColor)
        {
            //length should be 7 from the # character and should have two digits each for R,G,B values
            if (String.IsNullOrEmpty(possibleHexColor) || possibleHexColor.Length != 7 || possibleHexColor[0] != '#')
            {
                return new List<byte> { 0, 0, 0 };
            }

            var hex = possibleHexColor.Substring(1);

            if (!IsHex(hex))
            {
                return new List<byte> { 0, 0, 0 };
            }

            // For "#FF8000" the pairs give red 255, green 128 and blue 0, and IsHex has already
            // ensured these parses cannot fail.
            byte red = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte green = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte blue = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            return new List<byte> { red, green, blue };
        }

        static bool IsHex(IEnumerable<char> chars)
        {
            foreach (char c in chars)
            {
                bool isHex = ((c >= '0' && c <= '9') ||
                              (c >= 'a' && c <= 'f' ) ||
                              (c >= 'A' && c <= 'F'));
                if (!isHex)
                {
                    return false;
                }
            }
            return true;

        }
    }
}
