using System.Linq;

namespace AlignmentViewer
{
    /// <summary>
    /// Holds one named set of conversion parameters; all fields are public and unchecked, so
    /// callers must fill every value.
    /// </summary>
    public class transformationSettings
    {
        public string name;

        public double WGS84_A;
        public double WGS84_B;

        public double P_A;
        public double P_B;
        public double P_FO;

        public double P_EO;
        public double P_NO;
        public double PHIO;
        public double LAMO;

        public double  p_translation_parallel_to_X;
        public double  p_translation_parallel_to_Y;
        /// <summary>
        /// Stored signs are reversed, so each z_ method negates them again to give the shift in the
        /// other direction.
        /// </summary>
        public double  p_translation_parallel_to_Z; //shifts in metres (negative due to reversing)

        public double  p_scale_change; //(ppm)   (negative due to reversing)

        public double  p_rotation_about_X;
        public double  p_rotation_about_Y;
        public double  p_rotation_about_Z; //(seconds of arc) (negative due to reversing)

        public double siteShiftE;
        public double siteShiftN; //(metres)

        /// <summary>
        /// A fraction rather than ppm, unlike p_scale_change.
        /// </summary>
        public double siteScale; //(fraction from 0.999 to 1.001)

        /// <summary>
        /// Example: a stored value of -446.448 returns 446.448.
        /// </summary>
        public double z_translation_parallel_to_X()
        {
            return -1 * p_translation_parallel_to_X;
        }

        public double z_translation_parallel_to_Y()
        {
            return -1 * p_translation_parallel_to_Y;
        }

        public double z_translation_parallel_to_Z()
        {
            return -1 * p_translation_parallel_to_Z; //shifts in metres (negative due to reversing)
        }

        public double z_scale_change()
        {
            return -1 * p_scale_change; //(ppm)   (negative due to reversing)
        }

        public double z_rotation_about_X()
        {
            return -1 * p_rotation_about_X;
        }

        public double z_rotation_about_Y()
        {
            return -1 * p_rotation_about_Y;
        }

        public double z_rotation_about_Z()
        {
            return -1 * p_rotation_about_Z;
		}
	}
}
