/*
 * Wraps one raw variation string and reads it as a string, color, bool or float by passing it to
 * the SFUtils converters, which fall back to black, false or the caller's default on bad input.
 */
using UnityEngine;

namespace UnityGardeFen
{
    public class SFVariationHelper
    {
        internal string variationData;

        internal SFVariationHelper(string _variationData)
        {
            variationData = _variationData;
        }

        public string DataToString()
        {
            return variationData;
        }

        public Color32 DataToColor32()
        {
            return SFUtils.HexToColor(variationData);
        }

        public bool DataToBool()
        {
            return SFUtils.DataToBool(variationData);
        }

        public float DataToFloat(float defaultValue)
        {
            return SFUtils.DataToFloat(variationData, defaultValue);
        }
    }
}
