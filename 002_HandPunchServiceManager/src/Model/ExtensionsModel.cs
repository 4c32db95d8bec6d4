/*
 * Holds extension helpers: four predicates classify a license KeyResponse by its Acknowledge and
 * Message, and AsListToEnum lists the members of an enum type.
 */
using System;
using System.Collections.Generic;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.ServiceLicenseKey;

namespace HandPunchServiceManager.Model
{
    public static class ExtensionsModel
    {
        public static bool IsValidKey(this KeyResponse keyResponse)
        {
            return keyResponse.Acknowledge == AcknowledgeType.Success &&
                   keyResponse.Message == MessagesApp.ValidKey;
        }

        /// <summary>
        /// True for Success with any message other than ValidKey, so a corrupted key also counts as
        /// not valid.
        /// </summary>
        public static bool IsNotValidKey(this KeyResponse keyResponse)
        {
            return keyResponse.Acknowledge == AcknowledgeType.Success &&
                   keyResponse.Message != MessagesApp.ValidKey;
        }

        /// <summary>
        /// True for any acknowledgement other than Success, whatever the Message.
        /// </summary>
        public static bool IsServerError(this KeyResponse keyResponse)
        {
            return keyResponse.Acknowledge != AcknowledgeType.Success;
        }

        public static bool KeyIsCorrupted(this KeyResponse keyResponse)
        {
            return keyResponse.Acknowledge == AcknowledgeType.Success && 
                   keyResponse.Message == MessagesApp.KeyIsCorrupted;
        }

        /// <summary>
        /// Both T and the type argument must be enums, otherwise ArgumentException is thrown.
        /// Values are listed in the order Enum.GetValues returns them.
        /// </summary>
        public static IEnumerable<T> AsListToEnum<T>(this Type type) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            if (!type.IsEnum)
            {
                throw new ArgumentException("Parametr type must be an enumerated type");
            }
            var values = new List<T>();
            foreach (var v in Enum.GetValues(type))
            {
                values.Add((T)v);
            }
            return values;
        }
    }
}
