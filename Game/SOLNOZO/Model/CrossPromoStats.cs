/*
 * Parses a single cross-promotion record from one '^'-separated string rather than from a table.
 * Dates and colours are handed to WorldStats helpers. The popup and button texts are kept as
 * StringMultilang values parsed with '*' and become strings only when the properties are read.
 */
using System;
using UnityEngine;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model {
    public class CrossPromoStats {
        StringMultilang m_popupText;
        StringMultilang m_buttonText;

        public Color TextColor { get; private set; }
        public Color RimColor { get; private set; }
        public Color ShineColor { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public string Title { get; private set; }
        public string Link { get; private set; }

        /// <summary>
        /// Null when the record carried no popup text.
        /// </summary>
        public string PopupText {
            get {
                return m_popupText == null ? null : m_popupText.ToString();
            }
        }

        public string ButtonText {
            get {
                return m_buttonText == null ? null : m_buttonText.ToString();
            }
        }

        public static CrossPromoStats Load(string data) {
            char separator = '^';

            CrossPromoStats temp = new CrossPromoStats();

            string[] values = data.Split(new char[] { separator });

            int lineIndex = 0;
            // A string with no '^' leaves every property at its default: default DateTime and
            // Color values and null texts. Once there is a separator, the first seven fields are
            // all required.
            if (values != null && values.Length > 1) {
                temp.StartDate = WorldStats.ParseDateTime(values[lineIndex++]);
                temp.EndDate = WorldStats.ParseDateTime(values[lineIndex++]);
                temp.TextColor = WorldStats.GetColorFromString(values[lineIndex++]);
                temp.RimColor = WorldStats.GetColorFromString(values[lineIndex++]);
                temp.ShineColor = WorldStats.GetColorFromString(values[lineIndex++]);
                temp.Title = values[lineIndex++];
                temp.Link = values[lineIndex++];
                // Optional texts are read only while at least two fields remain from the current
                // index. Popup text needs 9 or more fields and button text 10 or more, so with
                // exactly 8 fields the eighth field is not read.
                if (values.Length > lineIndex + 1)
                    temp.m_popupText = StringMultilang.Parse(values[lineIndex++], '*');
                if (values.Length > lineIndex + 1)
                    temp.m_buttonText = StringMultilang.Parse(values[lineIndex++], '*');
            }

            return temp;
        }
    }
}
