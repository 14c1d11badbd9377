/*
 * Holds one attempt: type, action and result ids with free-text alternatives, the called and
 * obtained numbers, an optional appointment and duration, a position and comments.
 */
using System;

namespace Gallelio.InspectR.Models.Api
{
    public class Attempt
    {
        public DateTime DateTime { get; set; }
        public int TypeId { get; set; }
        public int ActionId { get; set; }
        public string ActionOther { get; set; }
        public int? NumberCalledId { get; set; }
        public string NumberCalledOther { get; set; }
        public int ResultId { get; set; }
        public string NumberObtained { get; set; }
        public DateTime? AppointmentDateTime { get; set; }
        public decimal? Duration { get; set; }
        /// <summary>
        /// Latitude and Longitude are not nullable, so an unset position reads as zero.
        /// </summary>
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string Comments { get; set; }
    }
}
