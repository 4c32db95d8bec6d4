using HandPunchServiceManager.Model;
using System;
using System.Collections.Generic;

/// <summary>
/// Extentions uses the <see cref="System.Data"/> namespace to provide readable
/// Extensions for <see cref="Object"/>
/// </summary>
/// <remarks>Extentions are implemented to read SQLDataReaders without having to
/// explicity specify an object type.</remarks>

namespace HandPunchServiceManager.Data
{
    /// <summary>
    /// Conversions go through ToString and TryParse, so a failed parse returns the default and
    /// never throws.
    /// </summary>
    public static class Extentions
    {
        /// <summary>
        /// Converts the specified item to a <see cref="Integer"/>
        /// </summary>
        /// <param name="item">The Integer, should be readed from a datareader</param>
        /// <param name="defaultInt">If the Integer is not found, this return value is used</param>
        public static int AsInt(this object item, int defaultInt = 0)
        {
            // if there is a null value, return the default value
            if (item == null)
                return defaultInt;

            // DBNull gives an empty string, which fails the parse and returns the default.
            int result;    // we need to check if the string can be converted to an Integer
            if (!int.TryParse(item.ToString(), out result))
                return defaultInt;

            return result;
        }
        /// <summary>
        /// Converts the specified item to a <see cref="Integer"/>
        /// Returns Nullable Int
        /// </summary>
        /// <param name="item">The Integer, should be readed from a datareader</param>
        /// <param name="defaultInt">If the Integer is not found, this return value is used</param>
        public static int? AsIntNullable(this object item, int? defaultInt = null)
        {
            // if there is a null value, return the default value
            if (item == null)
                return defaultInt;

            int result;    // we need to check if the string can be converted to an Integer
            if (!int.TryParse(item.ToString(), out result))
                return defaultInt;

            return new int? (result);
        }
        /// <summary>
        /// Converts the specified item to a <see cref="UShort"/>
        /// </summary>
        /// <param name="item">The Integer, should be readed from a datareader</param>
        /// <param name="defaultUShort">If the UShort is not found, this return value is used</param>
        public static ushort AsUShort(this object item, ushort defaultUShort = 0)
        {
            // if there is a null value, return the default value
            if (item == null)
                return defaultUShort;

            // Values outside 0 to 65535 fail to parse and return the default.
            ushort result;    // we need to check if the string can be converted to an UShort
            if (!ushort.TryParse(item.ToString(), out result))
                return defaultUShort;

            return result;
        }
   
        /// <summary>
        /// Converts the specified item to a <see cref="Byte"/>
        /// </summary>
        /// <param name="item">The Integer, should be readed from a datareader</param>
        /// <param name="defaultByte">If the Byte is not found, this return value is used</param>
        public static byte AsByte(this object item, byte defaultByte = 0)
        {
            // if there is a null value, return the default value
            if (item == null)
                return defaultByte;

            // Values outside 0 to 255 fail to parse and return the default.
            byte result;    // we need to check if the string can be converted to an Byte
            if (!byte.TryParse(item.ToString(), out result))
                return defaultByte;

            return result;
        }

        /// <summary>
        /// Converts the specified item to a <see cref="Int64"/>
        /// </summary>
        /// <param name="item">The Integer, should be readed from a datareader</param>
        /// <param name="defaultLong">If the Integer is not found, this return value is used</param>
        public static long AsLong(this object item, long defaultLong = 0)
        {
            // if there is a null value, return the default value
            if (item == null)
                return defaultLong;

            long result;    // we need to check if the string can be converted to an Integer
            if (!long.TryParse(item.ToString(), out result))
                return defaultLong;

            return result;
        }
        /// <summary>
        /// Converts the specified item to a <see cref="Guid"/>
        /// </summary>
        /// <param name="item">The Guid, should be readed from a datareader</param>
        /// <param name="defaultGuid">If the string is not found, this return value is used</param>
        /// <remarks>This extention is made because many objects will be accessed through
        /// a Guid value.</remarks>
        public static Guid AsGuid(this object item, Guid defaultGuid = new Guid())
        {
            // get around a strange problem with
            // Convert.ToString(), if the value is
            // NULL in the table, it will return
            // a NULL reference so we need to check
            // that first.
            if (item == null || item.Equals(DBNull.Value))
                return defaultGuid;

            // convert the string value to a Guid and return it
            Guid result;
            if (!Guid.TryParse(item.ToString().Trim(), out result))
                return defaultGuid;

            return result;
        }
        /// <summary>
        /// Converts the specified item to a <see cref="String"/>
        /// </summary>
        /// <param name="item">The string, should be readed from a datareader</param>
        /// <param name="defaultString">If the string is not found, this return value is used</param>
        public static string AsString(this object item, string defaultString = null)
        {
            // get around a strange problem with
            // Convert.ToString(), if the value is
            // NULL in the table, it will return
            // a NULL reference so we need to check
            // that first.
            if (item == null || item.Equals(DBNull.Value))
                return defaultString;

            // return the cleaned string
            return item.ToString().Trim();
        }

        /// <summary>
        /// Converts the specified item to a <see cref="DateTime"/>
        /// </summary>
        /// <param name="item">The DateTime, should be readed from a datareader</param>
        /// <param name="defaultDateTime">If the DateTime is not found, this return value is used</param>
        public static DateTime AsDateTime(this object item, DateTime defaultDateTime = new DateTime())
        {
            // if there is a null value, return the default value
            if (item == null || string.IsNullOrEmpty(item.ToString()))
                return defaultDateTime;

            // Parsing uses the current culture, so day and month order depends on the machine.
            DateTime result;    // we need to check if the dateTime can be converted to an DateTime
            if (!DateTime.TryParse(item.ToString(), out result))
                return defaultDateTime;

            return result;
        }
        /// <summary>
        /// Converts the specified item to a <see cref="DateTime"/>
        /// </summary>
        /// <param name="item">The DateTime, should be readed from a datareader</param>
        /// <param name="defaultDateTime">If the DateTime cannot be parsed, this return value is used</param>
        public static DateTime? AsDateTimeNullable(this object item, DateTime? defaultDateTime = null)
        {
            // if there is a null value, return null
            if (item == null || string.IsNullOrEmpty(item.ToString()))
                return null;

            // Null or empty always gives null, but unparseable text gives defaultDateTime.
            DateTime result;    // we need to check if the dateTime can be converted to an DateTime
            if (!DateTime.TryParse(item.ToString(), out result))
                return defaultDateTime;

            return result;
        }
        

        /// <summary>
        /// Converts the specified item to a <see cref="TimeSpan"/>
        /// </summary>
        /// <param name="item">The TimeSpan, should be readed from a datareader</param>
        /// <param name="defaultTimeSpan">If the TimeSpan is not found, this return value is used</param>
        public static TimeSpan AsTimeSpan(this object item, TimeSpan defaultTimeSpan = new TimeSpan())
        {
            // if there is a null value, return the default value
            if (item == null || string.IsNullOrEmpty(item.ToString()))
                return defaultTimeSpan;

            // Accepts forms such as "08:30:00" or "1.02:00:00" as parsed by TimeSpan.TryParse.
            TimeSpan result;    // we need to check if the item can be converted to a TimeSpan
            if (!TimeSpan.TryParse(item.ToString(), out result))
                return defaultTimeSpan;

            return result;
        }
        /// <summary>
        /// Converts the specified item to a <see cref="Bool"/>
        /// </summary>
        /// <param name="item">The Bool, should be readed from a datareader</param>
        /// <param name="defaultBool">If the Bool is not found, this return value is used</param>
        public static bool AsBool(this object item, bool defaultBool = false)
        {
            // if there is a null value, return the default value
            if (item == null || item.Equals(DBNull.Value))
                return defaultBool;
            
            // Matching is case-insensitive after ToLower; any other text, including "0" and "no",
            // is false.
            var yes = new List<string> { "yes", "y", "true", "1" };  // These are all true values, then return true
            return yes.Contains(item.ToString().ToLower());
        }

        /// <summary>
        /// A null item throws NullReferenceException, as does DBNull-free null in AsEnum and
        /// AsEnumNullable.
        /// </summary>
        public static Model.SyncOperations AsSyncOperations(this object item, Model.SyncOperations defaultSyncOperations = SyncOperations.None)
        {
            Model.SyncOperations result;
            if (!Enum.TryParse<SyncOperations>(item.ToString(), out result))
                return defaultSyncOperations;

            return result;
        }

        /// <summary>
        /// Converts the specified item to a <see cref="Enum"/>
        /// </summary>
        /// <param name="item">The Enum value, should be readed from a datareader</param>
        /// <param name="defaultEnum">If the Enum value cannot be parsed, this return value is used</param>
        public static T AsEnum<T>(this object item, T defaultEnum = default(T)) where T : struct
        {
            // The struct constraint cannot restrict T to enums, so this is checked at run time.
            if (!typeof(T).IsEnum) 
                throw new ArgumentException("T must be an enumerated type");

            T result;    // we need to check if the item can be converted to an T
            // Enum.TryParse also accepts numeric text, even for numbers with no named member.
            if (!Enum.TryParse<T>(item.ToString(), out result))
                return defaultEnum;

            return result;
        }

        /// <summary>
        /// Converts the specified item to a <see cref="Enum"/>
        /// </summary>
        /// <param name="item">The Enum value, should be readed from a datareader</param>
        /// <param name="defaultEnum">If the Enum value cannot be parsed, this return value is used</param>
        public static T? AsEnumNullable<T>(this object item, T? defaultEnum = null) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            T result;    // we need to check if the item can be converted to an T
            if (!Enum.TryParse<T>(item.ToString(), out result))
                return defaultEnum;

            return result;
        }
    }
}
