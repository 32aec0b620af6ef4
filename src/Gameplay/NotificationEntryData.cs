/*
 * Holds one notification as a type, a localisation message id and tag parameters, and provides
 * cached string forms of NotificationType. UpdateToColorStyle turns every parameter into a style
 * tag limited to color. The extension class builds name and number strings for the enum values
 * once, when the class is first used, and looks them up by the enum's integer value.
 */
using System;
using System.Collections.Generic;
using TerraScape.Loca;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class NotificationEntryData
    {
        public NotificationType notificationType = NotificationType.NONE;

        public string messageLocaID = string.Empty;

        public LocaTag[] locaParams;

        public NotificationEntryData()
        {

        }

        public NotificationEntryData(NotificationType notificationType, string messageLocaID)
        {
            this.notificationType = notificationType;
            this.messageLocaID = messageLocaID;
        }

        public void Update(NotificationType notificationType, string messageLocaID, LocaTag[] locaParams)
        {
            this.notificationType = notificationType;
            this.messageLocaID = messageLocaID;
            this.locaParams = locaParams;
        }

        /// <summary>
        /// locaParams must not be null. Each entry is replaced by a new LocaTagStyle built from it,
        /// and all of them share the one list holding only Color, so changing that list changes
        /// every parameter.
        /// </summary>
        public void UpdateToColorStyle()
        {
            List<LocaStyleType> colorStyleOnly = new List<LocaStyleType>() { LocaStyleType.Color };
            for (int i = 0; i < locaParams.Length; i++)
            {
                LocaTagStyle originStyle = new LocaTagStyle(locaParams[i]);
                originStyle.locaStyles = colorStyleOnly;
                locaParams[i] = originStyle;
            }
        }
    }

    public static class NotificationTypeExtension
    {
        /// <summary>
        /// Builds an array as long as the enum's value list and fills it with value names in
        /// Enum.GetValues order.
        /// </summary>
        private static string[] GetEnumStrings()
        {
            var array = Enum.GetValues(typeof(NotificationType));
            var values = new string[array.Length];
            for (int i = 0; i < array.Length - 1; i++)
            {
                values[i] = array.GetValue(i).ToString();
            }
            return values;
        }

        /// <summary>
        /// Same as GetEnumStrings, but it stores each value's integer as text, for example "3"
        /// instead of a name.
        /// </summary>
        private static string[] GetEnumValueStrings()
        {
            var array = Enum.GetValues(typeof(NotificationType));
            var values = new string[array.Length];
            for (int i = 0; i < array.Length - 1; i++)
            {
                values[i] = ((int)array.GetValue(i)).ToString();
            }
            return values;
        }

        /// <summary>
        /// Set once by the static initializer; both lookup methods use (int)notificationType as the
        /// index into these arrays.
        /// </summary>
        private static readonly string[] cachedNotificationsStrings = GetEnumStrings();
        private static readonly string[] cachedNotificationsValuesString = GetEnumValueStrings();

        public static string ToStringCached(this NotificationType notificationType)
        {
            // NONE bypasses the cache and is converted directly.
            if (notificationType == NotificationType.NONE)
                return notificationType.ToString();
            return cachedNotificationsStrings[(int)notificationType];
        }
        public static string ToValueStringCached(this NotificationType notificationType)
        {
            // NONE bypasses the cache, and its integer is formatted directly.
            if (notificationType == NotificationType.NONE)
                return ((int)notificationType).ToString();
            return cachedNotificationsValuesString[(int)notificationType];
        }
    }
}
