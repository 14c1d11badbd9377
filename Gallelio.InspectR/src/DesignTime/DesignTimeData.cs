/*
 * Provides two fixed sample orders for design-time previews. Both share the same property address,
 * agent, confirmation code and insured details. They differ in due date, flags and policy number
 * display, so one shows an upcoming order and the other an overdue one. Each due date is computed
 * from DateTime.Now once, when the static fields are first initialized, so it stays fixed for the
 * rest of the process.
 */
using System;
using Gallelio.InspectR.Models.Realm;

namespace Gallelio.InspectR.DesignTime
{
    public static class DesignTimeData
    {
        /// <summary>
        /// Due seven days after static initialization, with AppointmentNeeded set, so it previews
        /// the upcoming case that still needs an appointment.
        /// </summary>
        public static readonly Order FutureDueOrder = new Order
        {
            Address = new Address
            {
                Address1 = "742 SAMPLE AVE",
                City = "SPRINGFIELD",
                State = "IL",
                Zip = "60000",
            },
            Agent = new Agent
            {
                Name = "A000 Test Agent",
                Address = new Address
                {
                    Address1 = "123 STATE ST",
                    City = "CHICAGO",
                    State = "IL",
                    Zip = "60606",
                },
            },
            ConfirmationCode = "C-1234ABCD",
            DueDate = DateTime.Now.AddDays(7),
            Flags = new OrderFlags
            {
                AppointmentNeeded = true,
            },
            InsuredName = "John Smith",
            InsuredPresentationName = "John Smith",
            InsuredPhoneNumber = "630-555-1212",
            PolicyNumberDisplay = "...1234"
        };

        /// <summary>
        /// Due two days before static initialization and given no Flags, so it previews the overdue
        /// case; Flags keeps whatever default Order gives it.
        /// </summary>
        public static readonly Order PastDueOrder = new Order
        {
            Address = new Address
            {
                Address1 = "742 SAMPLE AVE",
                City = "SPRINGFIELD",
                State = "IL",
                Zip = "60000",
            },
            Agent = new Agent
            {
                Name = "A000 Test Agent",
                Address = new Address
                {
                    Address1 = "123 STATE ST",
                    City = "CHICAGO",
                    State = "IL",
                    Zip = "60606",
                },
            },
            ConfirmationCode = "C-1234ABCD",
            DueDate = DateTime.Now.AddDays(-2),
            InsuredName = "John Smith",
            InsuredPresentationName = "John Smith",
            InsuredPhoneNumber = "630-555-1212",
            PolicyNumberDisplay = "...5678"
        };
    }
}
