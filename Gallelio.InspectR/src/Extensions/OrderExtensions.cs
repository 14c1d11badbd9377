/*
 * Works out which of an order's phone numbers a given number matches, comparing digits only. It
 * returns the matching AttemptPhoneNumber entry from the order's metadata.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gallelio.InspectR.Models.Realm;

namespace Gallelio.InspectR.Extensions {
    public static class OrderExtensions {
        /// <summary>
        /// Keeps digits only, so "(555) 123-4567" and "555.123.4567" both become "5551234567"; null
        /// stays null.
        /// </summary>
        private static string SanitizePhoneNumber(string phoneNumber) =>
            phoneNumber != null
                ? Regex.Replace(phoneNumber, "[^0-9]", "", RegexOptions.Compiled)
                : null;

        public static AttemptPhoneNumber GetPhoneNumberType(this Order order, string phoneNumber) {
            if (phoneNumber == null) {
                throw new ArgumentNullException(nameof(phoneNumber));
            }

            int phoneNumberType;
            var sanitizedPhoneNumber = SanitizePhoneNumber(phoneNumber);
            // The first match wins, checked in this order: insured, second insured, agent, then
            // the two obtained numbers. A number that matches none of them falls through to id 6.
            if (sanitizedPhoneNumber == SanitizePhoneNumber(order.InsuredPhoneNumber)) {
                phoneNumberType = 2;
            } else if (sanitizedPhoneNumber == SanitizePhoneNumber(order.InsuredPhoneNumber2)) {
                phoneNumberType = 3;
            } else if (sanitizedPhoneNumber == SanitizePhoneNumber(order.AgentPhoneNumber)) {
                phoneNumberType = 1;
            } else if (sanitizedPhoneNumber == SanitizePhoneNumber(order.PhoneNumberObtained1)) {
                phoneNumberType = 4;
            } else if (sanitizedPhoneNumber == SanitizePhoneNumber(order.PhoneNumberObtained2)) {
                phoneNumberType = 5;
            } else {
                phoneNumberType = 6;
            }

            // SingleOrDefault returns null when the metadata lacks that id and throws if the id
            // appears more than once.
            return order.Metadata.AvailableAttemptPhoneNumbers.SingleOrDefault(pn => pn.Id == phoneNumberType);
        }
    }
}
