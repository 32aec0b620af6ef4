/*
 * Extends a localization tag with a list of styles that wrap or alter text with rich-text tags.
 * ProcessText looks up the tag's localized text and passes it through StyleText once per entry in
 * locaStyles. It then puts the result in place of the tag in the given text. For a NONE tag the
 * styles are applied to the whole given text instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Settings;
using TerraScape.Loca;

namespace TerraScape.Loca
{
    /// <summary>
    /// Localization Tag
    /// </summary>
    [Serializable]
    public class LocaTagStyle : LocaTag
    {
        /// <summary>
        /// Applied in list order, each style acting on the result of the previous one; null means
        /// no styling.
        /// </summary>
        public List<LocaStyleType> locaStyles;

        public LocaTagStyle()
        {
        }

        /// <summary>
        /// Copies the tag without styles. A call with only a LocaTag picks this overload over the
        /// one with the optional colorStyle, so locaStyles stays null.
        /// </summary>
        public LocaTagStyle(LocaTag locaTag)
        {
            this.locaID = locaTag.locaID;
            this.locaTagType = locaTag.locaTagType;
            this.color = locaTag.color;
        }

        /// <summary>
        /// Reached only when colorStyle is passed explicitly; true gives a single Color style that
        /// uses the copied color.
        /// </summary>
        public LocaTagStyle(LocaTag locaTag, bool colorStyle = true)
        {
            this.locaID = locaTag.locaID;
            this.locaTagType = locaTag.locaTagType;
            this.color = locaTag.color;

            if (colorStyle)
            {
                this.locaStyles = new List<LocaStyleType> { LocaStyleType.Color };
            }
        }

        /// <summary>
        /// Builds a tag from its parts; by default it is colored with the given color.
        /// </summary>
        public LocaTagStyle(string locaID, LocaTagType locaTagType, Color color, bool colorStyle = true)
        {
            this.locaID = locaID;
            this.locaTagType = locaTagType;
            this.color = color;

            if (colorStyle)
            {
                this.locaStyles = new List<LocaStyleType> { LocaStyleType.Color };
            }
        }

        /// <summary>
        /// Returns a text with replaced tags with localized texts
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public override string ProcessText(string text)
        {
            // NONE styles the whole text rather than replacing a tag.
            if (locaTagType == LocaTagType.NONE)
            {
                if (this.locaStyles != null)
                {
                    for (int i = 0; i < this.locaStyles.Count; i++)
                    {
                        text = StyleText(text, this.locaStyles[i], this.color);
                    }
                }

                return text;
            }

            string replaceText = GetReplaceText();

            if (this.locaStyles != null)
            {
                // Order matters: with Bold then Color, the text "x" becomes
                // "<color=#...><b>x</b></color>".
                for (int i = 0; i < this.locaStyles.Count; i++)
                {
                    replaceText = StyleText(replaceText, this.locaStyles[i], this.color);
                }
            }

            // Every occurrence of the tag is replaced with the same styled text.
            return text.Replace(GetReplaceTag, replaceText);
        }

        /// <summary>
        /// Add styles to loca text
        /// </summary>
        /// <param name="text">The text to style</param>
        /// <param name="locaStyle">Style type</param>
        /// <param name="color">Color called for some styles</param>
        /// <returns></returns>
        public string StyleText(string text, LocaStyleType locaStyle, Color color)
        {
            // Style values without a case here leave the text unchanged.
            switch (locaStyle)
            {
                case LocaStyleType.Bold:
                    text = "<b>" + text + "</b>";
                    break;
                case LocaStyleType.Italic:
                    text = "<i>" + text + "</i>";
                    break;
                case LocaStyleType.Colon:
                    text = $"{text}:";
                    break;
                case LocaStyleType.Color:
                    text = AddColorToText(text, color);
                    break;
                case LocaStyleType.Underline:
                    text = "<u>" + text + "</u>";
                    break;
                case LocaStyleType.Strikethrough:
                    text = "<s>" + text + "</s>";
                    break;
                // Case styles act on the whole string, markup included, so UpperCase after Bold
                // turns "ok" into "<B>OK</B>".
                case LocaStyleType.UpperCase:
                    text = text.ToUpper();
                    break;
                case LocaStyleType.LowerCase:
                    text = text.ToLower();
                    break;
            }

            return text;
        }

        public string AddColorToText(string text, Color highlightColor)
        {
            // ToHtmlStringRGBA yields eight hex digits including alpha, so opaque red gives
            // "<color=#FF0000FF>".
            string highlightActivationTag =
                "<color=#" + ColorUtility.ToHtmlStringRGBA(highlightColor) + ">";
            string highlightEndTag = "</color>";

            return highlightActivationTag + text + highlightEndTag;
        }
    }
}
