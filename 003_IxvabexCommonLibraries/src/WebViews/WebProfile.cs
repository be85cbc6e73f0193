using Newtonsoft.Json;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.WebViews
{
    /// <summary>
    /// This represents the profile class from the Torso Ixvabex web application
    /// </summary>
    public class WebProfile
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; }

        /// <summary>
        /// Gets the first name (available when name is not)
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get;  }

        /// <summary>
        /// Gets the last name (available when name is not)
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get;  }

        /// <summary>
        /// Gets the baseline start date.
        /// </summary>
        /// <value>The baseline start date.</value>
        public System.DateTime BaselineStartDate { get; }

        /// <summary>
        /// Gets the birth date.
        /// </summary>
        /// <value>The birth date.</value>
        public System.DateTime BirthDate { get; }

        /// <summary>
        /// Gets the gender.
        /// </summary>
        /// <value>The gender.</value>
        public string Gender { get; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public float? Height { get; }

        /// <summary>
        /// Gets the weight.
        /// </summary>
        /// <value>The weight.</value>
        public float? Weight { get; }

        /// <summary>
        /// Gets the additional data.
        /// </summary>
        /// <value>The additional data.</value>
        public ProfileAdditionalDataModel AdditionalData { get;  }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebProfile"/> class.
        /// </summary>
        /// <param name="builder">The builder.</param>
        internal WebProfile(WebProfileBuilder builder)
        {
            // A null builder or profile leaves every property at its default, with a null Name and
            // AdditionalData.
            if (builder == null)
                return;


            var profile = builder.Profile;
            if (profile == null)
                return;

            Id = profile.Id;
            FirstName = profile.FirstName;
            LastName = profile.LastName;

            // Name always contains a space between the parts, even when either part is empty.
            Name = profile.FirstName + " " + profile.LastName;

            // With no baseline start date this becomes DateTime.MinValue.
            BaselineStartDate = profile.BaselineStartDate.GetValueOrDefault().UtcDateTime;

            // With no birth date this becomes DateTime.MinValue.
            BirthDate = profile.BirthDate.GetValueOrDefault().UtcDateTime;
            Gender = profile.Gender;

            // Invalid additional-data JSON is swallowed and leaves AdditionalData null, while
            // empty data gives an empty model.
            try
            {

                ProfileAdditionalDataModel model = new ProfileAdditionalDataModel();
                if (!string.IsNullOrEmpty(profile.AdditionalData))
                {
                    model = JsonConvert
                        .DeserializeObject<ProfileAdditionalDataModel>(profile.AdditionalData);
                }

                AdditionalData = model;
            }
            catch (System.Exception)
            {

            }
            // Height and weight are set after the try block, so a JSON error does not skip them.
            Height = profile.Height;
            Weight = profile.Weight;
        }
    }
}
