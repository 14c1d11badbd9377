using System;
using System.Collections.Generic;

namespace Gallelio.InspectR.Models.Api
{
	/// <summary>
	/// Order as exchanged with the API, including contact details, photo labels, existing photos
	/// and lookup metadata.
	/// </summary>
	public class OrderApiModel
	{
        /// <summary>
        /// Gets or sets the confirmation number
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the policy number
        /// </summary>
        public string PolicyNumber { get; set; }

        /// <summary>
        /// Gets or sets the policy number formatted for display.
        /// </summary>
        public string PolicyNumberDisplay { get; set; }

        /// <summary>
        /// Gets or sets the insured name. On normal orders, this is a reference to the first name on the
        /// policy. On an order which is an Additional Insured, this is a string such as "2nd Named Insured".
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the insured last name. On an order which is an Additional Insured, this is 
        /// <c>null</c> or <c>""</c>. If not <c>null</c>, <c>InsuredName</c> is the person's full name
        /// instead of the actual title of the additional insured order.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the insured full name. If <c>InsuredName</c> is not null and not the empty string,
        /// it is the full name of the person. If it is <c>null</c> or <c>""</c>. It has the same value as
        /// <c>InsuredRank</c>.
        /// </summary>
        public string InsuredName { get; set; }

        /// <summary>
        /// No description is given for the insured title.
        /// </summary>
        public string InsuredTitle { get; set; }

        public string InsuredRank { get; set; }

        public string InsuredSuffix { get; set; }

        public string InsuredPresentationName { get; set; }

        /// <summary>
        /// Gets or sets the phone number to call at the earliest opportunity.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets another phone number to try.
        /// </summary>
        public string PhoneNumber2 { get; set; }

        /// <summary>
        /// Gets or sets the first phone number obtained by the system.
        /// </summary>
        public string PhoneNumberObtained1 { get; set; }

        /// <summary>
        /// Gets or sets the second phone number obtained by the system.
        /// </summary>
        public string PhoneNumberObtained2 { get; set; }

        /// <summary>
        /// Gets or sets the instructions for contacting the insured, if present.
        /// </summary>
        public string AccountInstructions { get; set; }

        /// <summary>
        /// Gets or sets the selected address
        /// </summary>
        public AddressApiModel Address { get; set; }

        /// <summary>
        /// Gets or sets this order's agent.
        /// </summary>
        public AgentApiModel Agent { get; set; }

        /// <summary>
        /// Gets or sets the time something needed to be happen.
        /// </summary>
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Gets or sets the required photos for this order.
        /// </summary>
        public IEnumerable<PhotoLabelApiModel> PhotoLabels { get; set; }

        /// <summary>
        /// Photos already stored remotely for this order.
        /// </summary>
        public IEnumerable<OrderPhotoApiModel> ExistingPhotos { get; set; }

        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        public FlagsApiModel Flags { get; set; }

        /// <summary>
        /// Gets or sets the order's daily queue ID.
        /// </summary>
        public int? DailyQueueId { get; set; }

        /// <summary>
        /// Gets or sets the order's daily queue sequence.
        /// </summary>
        public int? DailyQueueSequence { get; set; }

        /// <summary>
        /// Gets or sets addtional metadata.
        /// </summary>
        public MetadataApiModel Metadata { get; set; }

        /// <summary>
        /// Gets or sets the number of photos already present on the API server.
        /// </summary>
        public int RemotePhotoCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this order needs a full sync.
        /// </summary>
        public bool IsStub { get; set; }

        /// <summary>
        /// Gets or sets the notes that the inspector has added to their order.
        /// </summary>
        public string InspectorNotes { get; set; }

        /// <summary>
        /// Special instructions for the order, as sent by the API.
        /// </summary>
        public string SpecialInstructions { get; set; }
    }

    /// <summary>
    /// Postal address; coordinates are null when unknown.
    /// </summary>
    public class AddressApiModel
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string County { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    /// <summary>
    /// Agent attached to an order.
    /// </summary>
    public class AgentApiModel
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public AddressApiModel Address { get; set; }
    }

    /// <summary>
    /// Things that the API needs to track about the order.
    /// </summary>
    public class FlagsApiModel
    {
        /// <summary>
        /// Gets or sets the type of the order, e.g. "Routine".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not an appointment is needed to complete this order.
        /// </summary>
        public bool AppointmentNeeded { get; set; }

        /// <summary>
        /// Gets or sets whether the order ticket has been printed by the inspector for this order.
        /// </summary>
        public bool OrderTicketPrinted { get; set; }

        /// <summary>
        /// Gets or sets the appointment date and time.
        /// </summary>
        public DateTime? AppointmentDateTime { get; set; }

        /// <summary>
        /// Gets or sets whether this order has been rejected by the inspector.
        /// </summary>
        public bool Rejected { get; set; }

        /// <summary>
        /// Gets or sets the minimum version of the Inspector raised required to view this order.
        /// </summary>
        public int SystemVersion { get; set; }

        /// <summary>
        /// Supplements ordered for this order, as ID and name pairs.
        /// </summary>
        public IEnumerable<LookupModel> SupplementsOrdered { get; set; }
    }

    /// <summary>
    /// Lookup lists offered when recording a contact attempt.
    /// </summary>
    public class MetadataApiModel
    {
        /// <summary>
        /// Gets or sets the list of available attempt types.
        /// </summary>
        public List<LookupModel> AvailableAttemptTypes { get; set; }

        /// <summary>
        /// Gets or sets the list of available attempt actions.
        /// </summary>
        public List<LookupModel> AvailableAttemptActions { get; set; }

        /// <summary>
        /// Gets or sets the list of available attempt results.
        /// </summary>
        public List<LookupModel> AvailableAttemptResults { get; set; }

        /// <summary>
        /// Gets or sets the list of available attempt phone numbers.
        /// </summary>
        public List<LookupModel> AvailableAttemptPhoneNumbers { get; set; }
    }

    /// <summary>
    /// ID and display name pair used by the lookup lists.
    /// </summary>
    public class LookupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class PhotoLabelApiModel
    {
        /// <summary>
        /// Gets or sets the label's ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the label's sequence within its group.
        /// </summary>
        public short Sequence { get; set; }

        /// <summary>
        /// Gets or sets the label's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ID of the group in which this label exists.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Gets or sets the name of the group in which this label exists.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the number of required images for this label.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Whether photos for this label are required.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Whether the label is shown even when not required.
        /// </summary>
        public bool AlwaysShow { get; set; }
    }

    /// <summary>
    /// Photo already held remotely for an order.
    /// </summary>
    public class OrderPhotoApiModel
    {
        /// <summary>
        /// Gets or sets the photo's label ID, if any.
        /// </summary>
        public int? LabelId { get; set; }

        /// <summary>
        /// Gets or sets the BFILE identifier in the remote repository.
        /// </summary>
        public string BfileId { get; set; }

        /// <summary>
        /// Gets or sets the sequence in which the phote was taken.
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets whether the photo was a lien form photo captured by the system.
        /// </summary>
        public bool IsSystemImage { get; set; }
    }
}
