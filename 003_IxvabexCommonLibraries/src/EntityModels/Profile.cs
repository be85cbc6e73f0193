/*
 * Holds a person's profile: name, birth date, gender, optional body measurements, a snooze window
 * for test demands, a baseline start date and free-form AdditionalData.
 */
using System;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class Profile
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTimeOffset? BirthDate { get; set; }

        public string Gender { get; set; }

        public float? Height { get; set; }

        public float? Weight { get; set; }

        /// <summary>
        /// Snooze start and end are separate nullable values; either one may be set without the
        /// other.
        /// </summary>
        public DateTimeOffset? TestDemandSnoozeStartDate { get; set; }

        public DateTimeOffset? TestDemandSnoozeEndDate { get; set; }

        public string AdditionalData { get; set; }

        public DateTimeOffset? BaselineStartDate { get; set; }
    }
}
