/*
 * Holds crafting helpers: extension methods that classify a CraftingType, and hex-string tools
 * that read a field as a number or as a fraction of its range and write a number into a
 * fixed-width field.
 */
using System;
using UnityEngine;

namespace SOLNOZO.Model {
    public static  class Craft {
        public const string NEW_ITEM_HASH = "<N3w173M<";

        public enum CraftingType {
            BasicHeroItem,
            MasterHeroItem,
            BasicArtifact,
            MasterArtifact
        }

        public static bool IsMasterCrafting(this CraftingType type) {
            return type == CraftingType.MasterHeroItem || type == CraftingType.MasterArtifact;
        }

        public static bool IsHeroItemCrafting(this CraftingType type) {
            return type == CraftingType.MasterHeroItem || type == CraftingType.BasicHeroItem;
        }

        /// <summary>
        /// Divides by 16 to the power of the string's length, so 8 gives 0.5 and FF gives 255/256
        /// and the roll stays in [0, 1). More than eight hex digits throws OverflowException.
        /// </summary>
        public static  double GetRollFromHex(string hex) {
            double total = Math.Pow(16, hex.Length);
            return System.Convert.ToUInt32(hex, 16)/total;
        }

        public static  uint GetNumberFromHex(string hex) {
            return System.Convert.ToUInt32(hex, 16);
        }

        /// <summary>
        /// Writes the number's uppercase hex right-aligned into hex[position, position+length),
        /// padding with '0' and dropping high digits that don't fit; ReplaceHex(ABCDEF, 10, 1, 3)
        /// gives A00AEF.
        /// </summary>
        public static string ReplaceHex(string hex, int number, int position, int length) {
            string hexnumber = number.ToString("X");
            System.Text.StringBuilder builder = new System.Text.StringBuilder(hex);
            for (int i = 0; i < length; i++)
                if(i < hexnumber.Length)
                    builder[position + length - i - 1] = hexnumber[hexnumber.Length - i - 1];
                else
                    builder[position + length - i - 1] = '0';
            return builder.ToString();
        }
    }
}
